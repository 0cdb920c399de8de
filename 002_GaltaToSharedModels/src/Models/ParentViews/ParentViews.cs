using System.Collections.Generic;
using System.Linq;

namespace GaltaTo.Shared.Models.ParentViews
{
    public class SearchResultItem
    {
        public string Id { get; set; }
        public string ViewName { get; set; }
        public string AssociatedLevelName { get; set; }
        public bool PlacedOnSheet { get; set; }
        public string ViewType { get; set; }
        public int ViewScale { get; set; }
        public string LevelId { get; set; }
        /// <summary>
        /// Set only for placed views; empty otherwise, since the client searches both.
        /// </summary>
        public string SheetNumber { get; set; } = "";
        public string SheetName { get; set; } = "";
        public bool IsSelected { get; set; }

        public override string ToString()
        {
            // List controls show an item by its ToString, so they show the view name.
            return ViewName;
        }
    }

    public class SearchResultResponse
    {
        public List<SearchResultItem> Items { get; set; }
    }

    public class CreateParentViewRequest
    {
        public SearchResultItem FirstItem { get; set; }
        public bool IsSolo { get; set; }
        public List<SearchResultItem> AdditionalChildViews { get; set; }

        /// <summary>
        /// The base view first, then the views added to it.
        /// </summary>
        public IEnumerable<string> GetChildIds()
        {
            // FirstItem.Id is read at the call: a null FirstItem throws NullReferenceException,
            // and a null AdditionalChildViews throws ArgumentNullException. The added ids are read
            // on enumeration. Ids 5, then 7 and 9, give 5, 7, 9.
            return new[] { FirstItem.Id }.Concat(AdditionalChildViews.Select(x => x.Id));
        }
    }

    public class ViewDataLite
    {
        public string ViewName { get; set; }
        public string ViewType { get; set; }
        public bool PlacedOnSheet { get; set; }
        public string AssociatedLevelName { get; set; }
    }

    public class CreateParentViewResponse
    {
        public bool Success { get; set; }
        public ViewDataLite ParentView { get; set; }
        public List<ViewDataLite> ViewData { get; set; }
    }
}
