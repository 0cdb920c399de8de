/*
 * One straight segment of a view's crop outline, with its position in the loop.
 */
using Autodesk.Revit.DB;

namespace GaltaTo.Toolbar.Models
{
    public class SourceCropShapeCurveLine
    {
        public XYZ StartPoint { get; set; }
        public XYZ EndPoint { get; set; }
        public int Order { get; set; }
    }
}
