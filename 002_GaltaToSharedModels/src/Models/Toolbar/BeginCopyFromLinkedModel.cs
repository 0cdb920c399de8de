using GaltaTo.Shared.Models;
using System.Collections.Generic;

namespace GaltaTo.Toolbar.Models
{
    public class BeginCopyFromLinkedModel
    {
        public List<SelectableViewSheet> SelectedSheets { get; set; }
        public LinkedModel LinkedModel { get; set; }
    }

    public class BeginCopyFromLinkedModelResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
