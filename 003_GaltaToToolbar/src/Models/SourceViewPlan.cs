/*
 * Copies a Revit plan view's geometry and sheet placement into a plain object, then works out crop
 * boxes, centers and crop loops from that data. The View constructor reads the level, scale, crop
 * box, outline and first crop shape loop. The viewport, label and sheet-shift fields are filled by
 * the caller, as SourceViewSheet does. GetTranslationVector feeds TranslatedCenter and
 * GetTempCropBoxForViewportLabelPlacement, so ViewportOutlineMax, ViewportCenter, SheetShift and
 * the label outlines must be set before those methods are called.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaltaTo.Toolbar.Models
{
    public class SourceViewPlan
    {
        /// <summary>
        /// Leaves every property at its default, for callers that fill the fields through object
        /// initializers.
        /// </summary>
        public SourceViewPlan()
        {
        }

        public SourceViewPlan(View view)
        {
            var crop_shape_mgr = view.GetCropRegionShapeManager();

            ElementId = view.Id.ToString();
            LevelId = view.GenLevel.Id.ToString();
            LevelName = view.GenLevel.Name;
            Scale = view.Scale;
            CropBoxIsSet = view.CropBoxActive;
            Name = view.Name;
            DetailNumber = view.get_Parameter(BuiltInParameter.VIEWER_DETAIL_NUMBER).AsString();
            CropBoxEnabled = view.CropBox.Enabled;
            CropBoxVisible = view.CropBoxVisible;
            TitleOnSheet = view.get_Parameter(BuiltInParameter.VIEW_DESCRIPTION).AsString();
            RightDirection = view.RightDirection;
            OutlineMax = view.Outline.Max;
            OutlineMin = view.Outline.Min;
            // These corners are mapped through the crop box transform into model coordinates,
            // whereas SourceViewSheet stores CropBox.Max and Min untransformed.
            CropBoxMax = view.CropBox.Transform.OfPoint(view.CropBox.Max);
            CropBoxMin = view.CropBox.Transform.OfPoint(view.CropBox.Min);
            TransformOrigin = view.CropBox.Transform.Origin;
            CropShapeLines = new List<SourceCropShapeCurveLine>();
            CorrectForShiftedDoc = false;
            // Any right direction other than +X, within Revit's tolerance, counts as rotated.
            IsRotated = !view.RightDirection.IsAlmostEqualTo(new XYZ(1, 0, 0));
            ViewType = view.ViewType;
            ViewTypeFamilyId = view.GetTypeId().ToString();

            // With no crop shape only the rectangular crop box applies, and CropShapeLines stays
            // empty.
            if (crop_shape_mgr.GetCropShape().Count == 0)
            {
                CropRegionShapeIsSet = false;
                return;
            }

            CropRegionShapeIsSet = true;
            var i = 0;
            // Only the first loop is kept. Each curve is stored as its two endpoints with a rising
            // Order, so CropShape later rebuilds every curve as a straight line between those
            // endpoints.
            foreach (Curve curve in crop_shape_mgr.GetCropShape()[0])
            {
                // Start and end points for cropping and rendering

                XYZ startPoint = curve.GetEndPoint(0);
                XYZ endPoint = curve.GetEndPoint(1);

                SourceCropShapeCurveLine sourceCropShapeCurveLineItem = new SourceCropShapeCurveLine
                {
                    StartPoint = startPoint,
                    EndPoint = endPoint,
                    Order = i
                };
                CropShapeLines.Add(sourceCropShapeCurveLineItem);

                i++;
            }
        }

        // Source properties from the Revit model
        public string ElementId { get; set; }
        public bool CropRegionShapeIsSet { get; set; }
        public string LevelName { get; set; }
        public string DetailNumber { get; set; }
        public string LevelId { get; set; }
        public int Scale { get; set; }
        public bool CropBoxIsSet { get; set; }
        public bool IsRotated { get; set; }
        public string Name { get; set; }
        public string TitleOnSheet { get; set; }
        public XYZ CropBoxMax { get; set; }
        public XYZ CropBoxMin { get; set; }
        public bool CropBoxEnabled { get; set; }
        public bool CropBoxVisible { get; set; }
        public XYZ TransformOrigin { get; set; }
        public XYZ RightDirection { get; set; }
        public UV OutlineMax { get; set; }
        public UV OutlineMin { get; set; }
        /// <summary>
        /// The viewport and label fields below are sheet-space values taken from the placed
        /// viewport by SourceViewSheet, not by the View constructor.
        /// </summary>
        public XYZ ViewportCenter { get; set; }
        public XYZ ViewportOutlineMax { get; set; }
        public XYZ ViewportOutlineMin { get; set; }
        public bool ViewportLabelIsEmpty { get; set; }
        public XYZ ViewportLabelOutlineMax { get; set; }
        public XYZ ViewportLabelOutlineMin { get; set; }
        /// <summary>
        /// Copied from SourceViewSheet.TranslationCompensation, the negated titleblock location; it
        /// is multiplied by the scale when the label crop box is built.
        /// </summary>
        public XYZ SheetShift { get; set; }
        public string ViewportTypeName { get; set; }
        public string ViewportTypeId { get; set; }
        /// <summary>
        /// Set true by SourceViewSheet once this plan's viewport and crop data have been read.
        /// </summary>
        public bool DownloadComplete { get; set; }
        /// <summary>
        /// False from the View constructor; SourceViewSheet copies it from the project setup's
        /// LinkedModelIsTranslated.
        /// </summary>
        public bool CorrectForShiftedDoc { get; set; }
        public string ViewTypeFamilyId { get; set; }

        // There could be a nested view plan
        public SourceParentView ParentView { get; set; }

        // Helper properties
        public ViewType ViewType { get; set; }

        public List<SourceCropShapeCurveLine> CropShapeLines { get; set; }
        public List<ProjectSetupViewPlan> ProjectSetupViewPlans { get; set; }

        /// <summary>
        /// Finds the offset that moves the view's outline max corner onto the viewport box max
        /// corner, both scaled to model units, less the crop transform origin for unrotated views.
        /// For example, scale 100, ViewportOutlineMax.X 0.5, OutlineMax.U 0.3 and origin X 10 give
        /// 50 - 30 - 10 = 10. The scale is returned as a double so that callers can divide by it.
        /// </summary>
        public (XYZ translationVector, double scale) GetTranslationVector()
        {
            XYZ firstTranslation = new XYZ();

            // For rotated views the first translation stays the zero vector, so the origin is not
            // subtracted.
            if (!IsRotated)
            {
                firstTranslation = TransformOrigin;
            }

            double scale = Convert.ToDouble(Scale);
            double translationX = ViewportOutlineMax.X * scale - OutlineMax.U * scale - firstTranslation.X;
            double translationY = ViewportOutlineMax.Y * scale - OutlineMax.V * scale - firstTranslation.Y;

            XYZ translationVector = new XYZ(translationX, translationY, 0);

            return (translationVector, scale);
        }

        /// <summary>
        /// Shifts both crop box corners by the translation vector, takes their midpoint and divides
        /// it by the scale to get sheet units, keeping ViewportCenter's Z. For example, corners at
        /// X 10 and 30 with a translation of 10 at scale 100 give ((40 - 20) / 2 + 20) / 100 = 0.3.
        /// </summary>
        public XYZ TranslatedCenter()
        {
            var (translationVector, scale) = GetTranslationVector();

            XYZ newMax = CropBoxMax + translationVector;
            XYZ newMin = CropBoxMin + translationVector;

            double centerX = ((newMax.X - newMin.X) / 2 + newMin.X) / scale;
            double centerY = ((newMax.Y - newMin.Y) / 2 + newMin.Y) / scale;

            return new XYZ(centerX, centerY, ViewportCenter.Z);
        }

        /// <summary>
        /// Works in sheet units from the label outline, widened by the two adjustments. The label
        /// outlines are non-null only when ViewportLabelIsEmpty is false.
        /// </summary>
        public XYZ GetTempViewportCenter(XYZ maxAdjustment, XYZ minAdjustment)
        {
            double yDiff = maxAdjustment.Y - minAdjustment.Y;
            // The margin is the label height plus the vertical span of the adjustments, and it is
            // counted twice above the adjusted label top.
            double margin = ViewportLabelOutlineMax.Y - ViewportLabelOutlineMin.Y + yDiff;
            double labelHeightAdjustment = margin * 2 + ViewportLabelOutlineMax.Y + maxAdjustment.Y;

            double centerX = ((ViewportLabelOutlineMax.X + maxAdjustment.X) - ViewportLabelOutlineMin.X + minAdjustment.X) / 2 + ViewportLabelOutlineMin.X;
            double centerY = (labelHeightAdjustment - ViewportLabelOutlineMax.Y + maxAdjustment.Y) / 2 + ViewportLabelOutlineMax.Y;

            return new XYZ(centerX, centerY, ViewportLabelOutlineMax.Z);
        }

        /// <summary>
        /// Maps the label outline into model units: it is scaled, the translation vector and the
        /// scaled sheet shift are subtracted, and the scaled adjustments and the unscaled nudge are
        /// added. The returned box reaches half a label width past each side in X and runs from
        /// tempMax.Y up one label height in Y.
        /// </summary>
        public BoundingBoxXYZ GetTempCropBoxForViewportLabelPlacement(XYZ maxAdjustment, XYZ minAdjustment, XYZ viewportNudge)
        {
            var (translationVector, scale) = GetTranslationVector();
            // This offset is the zero vector, so subtracting it changes neither corner.
            XYZ offset = new XYZ();
            XYZ sheetShiftOffset = SheetShift * scale;

            var labelHeight = (ViewportLabelOutlineMax.Y - ViewportLabelOutlineMin.Y) * scale;
            var labelWidth = (ViewportLabelOutlineMax.X - ViewportLabelOutlineMin.X) * scale;

            XYZ tempMax = ViewportLabelOutlineMax * scale - translationVector + maxAdjustment * scale + viewportNudge - sheetShiftOffset - offset;
            XYZ tempMin = ViewportLabelOutlineMin * scale - translationVector + minAdjustment * scale + viewportNudge - sheetShiftOffset - offset;

            XYZ tempXMax = new XYZ(tempMax.X + labelWidth / 2, (tempMax.Y + (labelHeight)), tempMax.Z);
            // The minimum Y uses tempMax.Y, so the box is exactly one scaled label height tall.
            XYZ tempXMin = new XYZ(tempMin.X - labelWidth / 2, (tempMax.Y), tempMin.Z);

            return new BoundingBoxXYZ
            {
                Max = tempXMax,
                Min = tempXMin,
                Enabled = true
            };
        }

        /// <summary>
        /// Rebuilds a loop from the stored segments sorted by Order; CurveLoop.Append throws when a
        /// segment does not join the previous one, and an empty list gives an empty loop.
        /// </summary>
        public CurveLoop CropShape()
        {
            var lines = CropShapeLines.OrderBy(x => x.Order);
            CurveLoop cropShape = new CurveLoop();

            foreach (var l in lines)
            {
                // Line.CreateBound throws for a segment shorter than Revit's minimum curve length.
                Line line = Line.CreateBound(l.StartPoint, l.EndPoint);
                cropShape.Append(line);
            }

            return cropShape;
        }

        public XYZ UnboundCropBoxMax()
        {
            // Outline coordinates in sheet units times the scale give model extents; for example,
            // U 0.5 at scale 50 gives 25. Z is fixed at 100 here and at -100 in the minimum,
            // making the box 200 deep.
            return new XYZ(OutlineMax.U * Scale, OutlineMax.V * Scale, 100);
        }

        public XYZ UnboundCropBoxMin()
        {
            return new XYZ(OutlineMin.U * Scale, OutlineMin.V * Scale, -100);
        }

        /// <summary>
        /// Calculate correct angle for counter-clockwise rotation
        /// </summary>
        /// <returns></returns>
        public double GetViewRotation()
        {
            // AngleTo returns an unsigned value from 0 to π, so a negative Y component turns it
            // into 2π minus the angle. For example, a right direction of (0,-1,0) gives π/2, which
            // becomes 3π/2.
            var view_dir = RightDirection;
            var angle = view_dir.AngleTo(new XYZ(1, 0, 0));

            if (view_dir.Y < 0)
            {
                angle = (Math.PI * 2) - angle;
            }
            return angle;
        }
    }
}
