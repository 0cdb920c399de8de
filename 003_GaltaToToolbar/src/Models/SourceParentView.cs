/*
 * Wraps the captured plan data of a dependent view's parent view.
 */
namespace GaltaTo.Toolbar.Models
{
    public class SourceParentView
    {
        public SourceViewPlan ParentViewPlan { get; set; }
    }
}
