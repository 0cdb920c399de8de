using System.Collections.Generic;

namespace GaltaTo.Shared.Models.RefactorNames
{
    /// <summary>
    /// Crosses the wire as a number, so both sides share this order.
    /// </summary>
    public enum RefactorType
    {
        /// <summary>
        /// Append new kinds at the end, since inserting one renumbers those after it.
        /// </summary>
        SheetName,
        SheetNumber,
        ViewName,
        ViewTitleOnSheet
    }

    public class RefactorableItem
    {
        public RefactorType ItemType { get; set; }
        public string PropertyName { get; set; }
        public string HoverText { get; set; } = "";
        public string ElementId { get; set; }
        public bool IsSelected { get; set; }
        public string ViewFamilyTypeId { get; set; }
        public string HighlightText { get; set; }
        public string FutureHighlightText { get; set; }
        public string FutureValue { get; set; }
    }

    public class RefactorDataResponse
    {
        /// <summary>
        /// Starts empty, so a response that omits the list reads as empty rather than null.
        /// </summary>
        public List<RefactorableItem> RefactorableItems { get; set; } = new List<RefactorableItem>();
    }

    public class RefactorRequest
    {
        public List<RefactorableItem> RefactorItems { get; set; }
    }
}
