/*
 * Holds one source plan with its target-side plan and viewport and whether it is placed, together
 * with the source plan, sheet and viewport ids kept as strings, a label offset and a line length.
 */
using Autodesk.Revit.DB;

namespace GaltaTo.Toolbar.Models
{
    public class ToggleViewPlanOperation
    {
        public SourceViewPlan SourceViewPlan { get; set; }
        public bool IsViewPlanPlaced { get; set; }
        public Viewport Viewport { get; set; }
        public ViewPlan TargetViewPlan { get; set; }
        public string SourceViewPlanElementId { get; set; }
        public string SourceViewSheetElementId { get; set; }
        public string SourceViewportId { get; set; }
        public XYZ LabelOffset { get; set; }
        public double LabelLineLength { get; set; }
    }
}
