namespace GaltaTo.Shared.Models
{
    public class SelectableViewSheet
    {
        public string Name { get; set; }
        public string SheetNumber { get; set; }
        public string ElementId { get; set; }
        public bool IsSelected { get; set; }
    }
}
