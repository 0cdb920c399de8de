using System.Collections.Generic;

namespace GaltaTo.Shared.Models
{
    public class LinkedModel
    {
        public string Name { get; set; }
        /// <summary>
        /// The link instance's id as a string, or "INTERNAL" for the active model.
        /// </summary>
        public string ElementId { get; set; }
        public string PathName { get; set; }
        public List<SelectableViewSheet> Sheets { get; set; }
    }
}
