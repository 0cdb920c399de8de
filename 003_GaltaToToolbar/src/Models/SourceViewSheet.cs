/*
 * Reads a sheet from a source Revit document and copies its titleblock family into a target
 * document. LoadSourceData finds the sheet by SheetNumber, which must be set first, and
 * LoadViewPlanData then records every floor, area and ceiling plan placed on it, along with its
 * viewport box, label outline and crop shape. CopySourceTitleblock stores source and target
 * titleblock type ids and TranslationCompensation. LoadViewPlanData copies that value into each
 * plan's SheetShift, so CopySourceTitleblock must run first if SheetShift is to hold a value.
 */
using GaltaTo.Toolbar.Helpers;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace GaltaTo.Toolbar.Models
{
    public class SourceViewSheet
    {
        #region Properties

        public string Name { get; set; }
        public string SheetNumber { get; set; }
        public string ElementId { get; set; }
        /// <summary>
        /// Negated titleblock insertion point set by CopySourceTitleblock, used to shift sheet
        /// positions as if the titleblock sat at the origin.
        /// </summary>
        public XYZ TranslationCompensation { get; set; }
        public string SourceTitleblockFamilySymbolId { get; set; }
        public string TargetTitleblockFamilySymbolId { get; set; }
        /// <summary>
        /// Becomes true once at least one plan on the sheet has been captured.
        /// </summary>
        public bool DownloadComplete { get; set; }
        public List<SourceViewPlan> SourceViewPlans { get; set; }
        #endregion

        /// <summary>
        /// First throws when no sheet in doc has this SheetNumber. Name and SheetNumber are then
        /// refreshed from the sheet that was found.
        /// </summary>
        public void LoadSourceData(Document doc, ProjectSetupInstance projectSetupInstance)
        {
            ViewSheet revit_view_sheet = new FilteredElementCollector(doc)
                    .OfClass(typeof(ViewSheet))
                    .Cast<ViewSheet>()
                    .First(vs => vs.SheetNumber == SheetNumber);

            Name = revit_view_sheet.Name;
            SheetNumber = revit_view_sheet.SheetNumber;

            LoadViewPlanData(revit_view_sheet, doc, projectSetupInstance);
        }
        #region Private methods

        private void LoadViewPlanData(ViewSheet viewSheet, Document sourceDoc, ProjectSetupInstance projectSetupInstance)
        {
            ICollection<ElementId> placed_view_ids = viewSheet.GetAllPlacedViews();

            // Keeps only views placed on this sheet whose type is floor, area or ceiling plan;
            // placed views of every other type are skipped.
            var view_plans = new FilteredElementCollector(sourceDoc)
                .OfClass(typeof(ViewPlan))
                .Cast<ViewPlan>()
                .Where(vp => placed_view_ids.Contains(vp.Id))
                .Where(vp => vp.ViewType == ViewType.FloorPlan
                    || vp.ViewType == ViewType.AreaPlan
                    || vp.ViewType == ViewType.CeilingPlan)
                .ToList();

            SourceViewPlans = new List<SourceViewPlan>();

            foreach (var viewPlan in view_plans)
            {
                // Unlike SourceViewPlan(View), this stores the crop box corners untransformed, in
                // the crop box's own coordinates, and fills SheetShift and CorrectForShiftedDoc
                // from this sheet and the project setup.
                var sourceViewPlan = new SourceViewPlan
                {
                    // View plan data
                    ElementId = viewPlan.Id.ToString(),
                    LevelId = viewPlan.GenLevel.Id.ToString(),
                    LevelName = viewPlan.GenLevel.Name,
                    Scale = viewPlan.Scale,
                    CropBoxIsSet = viewPlan.CropBoxActive,
                    Name = viewPlan.Name,
                    DetailNumber = viewPlan.get_Parameter(BuiltInParameter.VIEWER_DETAIL_NUMBER).AsString(),
                    CropBoxEnabled = viewPlan.CropBox.Enabled,
                    CropBoxVisible = viewPlan.CropBoxVisible,
                    TitleOnSheet = viewPlan.get_Parameter(BuiltInParameter.VIEW_DESCRIPTION).AsString(),
                    RightDirection = viewPlan.RightDirection,
                    OutlineMax = viewPlan.Outline.Max,
                    OutlineMin = viewPlan.Outline.Min,
                    CropBoxMax = viewPlan.CropBox.Max,
                    CropBoxMin = viewPlan.CropBox.Min,
                    SheetShift = TranslationCompensation,
                    TransformOrigin = viewPlan.CropBox.Transform.Origin,
                    CropShapeLines = new List<SourceCropShapeCurveLine>(),
                    CorrectForShiftedDoc = projectSetupInstance.LinkedModelIsTranslated,
                    IsRotated = !viewPlan.RightDirection.IsAlmostEqualTo(new XYZ(1, 0, 0)),
                    ViewType = viewPlan.ViewType,
                    ViewTypeFamilyId = viewPlan.GetTypeId().ToString(),
                };

                // A dependent view also captures its parent through the View constructor, which
                // reads only view data, so the parent's viewport and label fields stay unset.
                if (viewPlan.HasParentView())
                {
                    sourceViewPlan.ParentView = new SourceParentView
                    {
                        ParentViewPlan = new SourceViewPlan(viewPlan.GetParentView(sourceDoc))
                    };
                }

                // First throws when the plan has no viewport. Every viewport in the document is
                // scanned again for each plan.
                Viewport viewport = new FilteredElementCollector(sourceDoc)
                    .OfClass(typeof(Viewport))
                    .Cast<Viewport>()
                    .First(v => v.ViewId == viewPlan.Id);

                // get the source viewport type matching the viewport
                Element sourceViewportType = sourceDoc.GetElement(viewport.GetTypeId());

                sourceViewPlan.ViewportTypeName = sourceViewportType.Name;
                sourceViewPlan.ViewportTypeId = sourceViewportType.Id.ToString();

                // The box center and outline are in sheet coordinates and are used later by
                // GetTranslationVector and TranslatedCenter.
                XYZ viewportXYZ = viewport.GetBoxCenter();

                sourceViewPlan.ViewportCenter = viewportXYZ;

                Outline viewportOutline = viewport.GetBoxOutline();

                sourceViewPlan.ViewportOutlineMax = viewportOutline.MaximumPoint;
                sourceViewPlan.ViewportOutlineMin = viewportOutline.MinimumPoint;

                // Both paths start from an empty label with null outlines. Only a readable,
                // non-empty outline fills them, and GetLabelOutline throwing Revit's
                // InternalException falls back to the empty state.
                try
                {
                    sourceViewPlan.ViewportLabelIsEmpty = true;
                    sourceViewPlan.ViewportLabelOutlineMax = null;
                    sourceViewPlan.ViewportLabelOutlineMin = null;

                    Outline labelOutline = viewport.GetLabelOutline();

                    if (!labelOutline.IsEmpty)
                    {
                        sourceViewPlan.ViewportLabelIsEmpty = false;
                        sourceViewPlan.ViewportLabelOutlineMax = labelOutline.MaximumPoint;
                        sourceViewPlan.ViewportLabelOutlineMin = labelOutline.MinimumPoint;
                    }
                }
                catch (Autodesk.Revit.Exceptions.InternalException)
                {
                    sourceViewPlan.ViewportLabelIsEmpty = true;
                    sourceViewPlan.ViewportLabelOutlineMax = null;
                    sourceViewPlan.ViewportLabelOutlineMin = null;
                }

                sourceViewPlan.LevelName = viewPlan.GenLevel.Name;

                // As in SourceViewPlan(View), only the first crop loop is stored, as ordered
                // endpoint pairs.
                if (viewPlan.GetCropRegionShapeManager().GetCropShape().Count == 0)
                {
                    sourceViewPlan.CropRegionShapeIsSet = false;
                }
                else
                {
                    sourceViewPlan.CropRegionShapeIsSet = true;
                    var i = 0;
                    foreach (Curve curve in viewPlan.GetCropRegionShapeManager().GetCropShape()[0])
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
                        sourceViewPlan.CropShapeLines.Add(sourceCropShapeCurveLineItem);

                        i++;
                    }
                }

                // Marks this plan as fully read before it is added to the list.
                sourceViewPlan.DownloadComplete = true;

                SourceViewPlans.Add(sourceViewPlan);
                // Set on every captured plan; a sheet with no matching plans keeps its previous
                // value.
                DownloadComplete = true;
            }
        }
        #endregion

        /// <summary>
        /// Finds the titleblock instance owned by revitViewSheet in sourceDoc, where First throws
        /// if there is none. It loads that family into targetDoc when the documents differ, then
        /// records the source and target symbol ids and the negated insertion point.
        /// </summary>
        public void CopySourceTitleblock(Document sourceDoc, Document targetDoc, ViewSheet revitViewSheet)
        {
            XYZ titleblockXYZ = new XYZ();
            // get source titleblock
            FamilyInstance viewSheetTitleblock = new FilteredElementCollector(sourceDoc)
                .OfClass(typeof(FamilyInstance))
                .OfCategory(BuiltInCategory.OST_TitleBlocks)
                .Cast<FamilyInstance>()
                .First(fi => fi.OwnerViewId == revitViewSheet.Id);
            FamilySymbol titleblockSymbol = viewSheetTitleblock.Symbol;

            // move it to 0,0 and reverse it so we can put it back in the same place later on
            try
            {
                // Negating the insertion point gives the shift that moves the titleblock to the
                // origin; for example, (1, 0.5, 0) becomes (-1, -0.5, 0).
                titleblockXYZ = (viewSheetTitleblock.Location as LocationPoint).Point * -1;

                Family titleblockFamily = titleblockSymbol.Family;

                // The same document needs no family load.
                if (!sourceDoc.Equals(targetDoc))
                {
                    // copy it to target document as active tab is overwritten causing a transaction failure
                    Document familyDoc = sourceDoc.EditFamily(titleblockFamily);
                    // The options object answers Revit's question about what to do when the family
                    // already exists in targetDoc.
                    familyDoc.LoadFamily(targetDoc, new FamilyLoadOptions());
                    // Closing with false discards the family document without saving it.
                    familyDoc.Close(false);
                }
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
            {

            }
            finally
            {
                // Reference titleblock
                ElementId targetTitleblockType = new FilteredElementCollector(targetDoc)
                    .OfClass(typeof(FamilySymbol))
                    .OfCategory(BuiltInCategory.OST_TitleBlocks)
                    .Cast<FamilySymbol>()
                    .Where((FamilySymbol f) => f.FamilyName == titleblockSymbol.FamilyName && f.Name == titleblockSymbol.Name)
                    .First().Id;

                // The target type is matched by family and symbol name. This also runs when the
                // load threw, so such a type must already exist, or First throws.
                SourceTitleblockFamilySymbolId = titleblockSymbol.Id.ToString();
                TargetTitleblockFamilySymbolId = targetTitleblockType.ToString();

                // If EditFamily or LoadFamily threw InvalidOperationException, the shift was
                // already computed and is still stored here.
                TranslationCompensation = titleblockXYZ;
            }
        }
    }
}
