/*
 * Holds the progress of one parent-view creation. The operation keeps its source views, the new
 * parent view's id (null until known) and a completion flag. Each source view records its plan
 * data and its view, sheet and viewport ids as strings, the flags for copying and sheet placement,
 * the new view's id, and the viewport label's offset and line length.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace GaltaTo.Toolbar.Models
{
    public class CreateParentViewOperation
    {
        public List<CreateParentViewSourceView> SourceViews { get; set; }
        public long? NewParentViewElementId { get; set; }
        public bool OperationComplete { get; set; }
    }

    public class CreateParentViewSourceView
    {
        public SourceViewPlan SourceViewPlanData { get; set; }
        public string SourceViewPlanElementId { get; set; }
        public string SourceViewSheetElementId { get; set; }
        public string SourceViewportId { get; set; }

        public bool SourceDataCopyComplete { get; set; }
        public string NewViewElementId { get; set; }
        public bool NewViewPlacedOnSheet { get; set; }
        public XYZ LabelOffset { get; set; }
        public double LabelLineLength { get; set; }
    }
}
