namespace GaltaTo.Toolbar.Models
{
    public class GardeniaViewTemplate
    {
        public string Name { get; set; }
        public string ElementId { get; set; }
        /// <summary>
        /// Revit's ViewType name, e.g. "FloorPlan" or "CeilingPlan".
        /// </summary>
        public string ViewType { get; set; }
    }
}
