/*
 * Computes where to place a new viewport's box center so that its sheet bounding-box midpoint sits
 * where the original viewport's midpoint was. The constructor records the original's box center
 * and bounding box on its owning sheet. SetNewViewport records the replacement's bounding box, and
 * GetNewCenter then returns the shifted center. Calling GetNewCenter before SetNewViewport throws
 * InvalidOperationException.
 */
using System;
using Autodesk.Revit.DB;

namespace GaltaTo.Toolbar.Helpers;

public class ViewportOffsetHelper
{
    readonly bool _oldViewportIsSet;
    bool _newViewportIsSet;

    private XYZ OriginalCenter { get; }
    private BoundingBoxXYZ OriginalBoundingBox { get; }
    private BoundingBoxXYZ NewBoundingBox { get; set; }

    private double OriginalMinX => OriginalBoundingBox.Min.X;
    private double OriginalMaxX => OriginalBoundingBox.Max.X;
    private double OriginalMinY => OriginalBoundingBox.Min.Y;
    private double OriginalMaxY => OriginalBoundingBox.Max.Y;

    private double NewMinX => NewBoundingBox.Min.X;
    private double NewMaxX => NewBoundingBox.Max.X;
    private double NewMinY => NewBoundingBox.Min.Y;
    private double NewMaxY => NewBoundingBox.Max.Y;

    public ViewportOffsetHelper(Document doc, Viewport originalViewport)
    {
        // The as-cast yields null when the owner is not a ViewSheet; the bounding box is then
        // requested with that null view.
        var originalOwnerView = doc.GetElement(originalViewport.OwnerViewId) as ViewSheet;
        var originalBoundingBox = originalViewport.get_BoundingBox(originalOwnerView);

        // The box center is the anchor that the translation is added to; the bounding box only
        // supplies midpoints.
        OriginalCenter = originalViewport.GetBoxCenter();
        OriginalBoundingBox = originalBoundingBox;
        _oldViewportIsSet = true;
    }

    public void SetNewViewport(Document doc, Viewport newViewport)
    {
        var newOwnerView = doc.GetElement(newViewport.OwnerViewId) as ViewSheet;
        var newBoundingBox = newViewport.get_BoundingBox(newOwnerView);

        NewBoundingBox = newBoundingBox;
        _newViewportIsSet = true;
    }

    public XYZ GetNewCenter()
    {
        if (!_oldViewportIsSet || !_newViewportIsSet)
        {
            throw new InvalidOperationException(
                "Both the original and new viewports must be set before calling GetNewCenter.");
        }

        var originalCenterX = (OriginalMaxX - OriginalMinX) / 2 + OriginalMinX;
        var originalCenterY = (OriginalMaxY - OriginalMinY) / 2 + OriginalMinY;
        // Each midpoint is the half-width added to the minimum, so it equals (min + max) / 2.
        var newCenterX = (NewMaxX - NewMinX) / 2 + NewMinX;
        var newCenterY = (NewMaxY - NewMinY) / 2 + NewMinY;
        // Example: an original box with X from 0 to 10 has midpoint 5, and a new box with X from 4
        // to 10 has midpoint 7. That gives xTranslation = -2, so the returned X is
        // OriginalCenter.X - 2.
        var xTranslation = originalCenterX - newCenterX;
        var yTranslation = originalCenterY - newCenterY;
        // Z is fixed at 0 regardless of the inputs, since only the sheet X and Y offsets are
        // computed.
        return new XYZ(OriginalCenter.X + xTranslation, OriginalCenter.Y + yTranslation, 0);
    }
}
