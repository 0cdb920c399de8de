namespace GaltaTo.Shared.Models
{
    public class GardeniaViewPlan
    {
        public string Name { get; set; }
        public string ElementId { get; set; }
    }
}
