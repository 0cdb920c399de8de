/*
 * Toggles the active Revit plan between floor plan and ceiling plan, either switching to a partner
 * view made by an earlier run or building a new one with the same level, scale and crop. Partner
 * views are linked only through names: the view being left gets "__" plus its partner's id, and a
 * "__NEW" suffix keeps the new name apart from an existing plan of the target type. If a sheet
 * viewport shows the active view, it is pointed at the other view and its label is moved back by
 * however far the viewport box shifted. Execute drives the work and commits each stage in its own
 * transaction. CreateView, with GetCropBox, builds the view, and CopyTagsAndAnnotations then
 * copies the view-owned annotation into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GaltaTo.Toolbar.Helpers;
using GaltaTo.Toolbar.Models;

namespace GaltaTo.Toolbar.Components.ToggleViewPlanType.Buttons
{
    /// <summary>
    /// Manual mode lets Execute open and commit several transactions in turn, so the command does
    /// not run inside a single transaction.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ToggleViewPlanTypeCommand : IExternalCommand
    {
        /// <summary>
        /// Raw parameter values, read from the active view as strings into the snapshot taken
        /// before a new view is created.
        /// </summary>
        private const BuiltInParameter DetailNumberParameter = (BuiltInParameter)(-1005201);
        private const BuiltInParameter TitleOnSheetParameter = (BuiltInParameter)(-1005114);

        // Annotation and tag categories whose view-owned elements are copied to the toggled view.
        private static readonly int[] AnnotationCategoryIds =
        {
            -2005029, -2000150, -2000300, -2000260, -2006060, -2009064, -2009063, -2009061,
            -2009059, -2009058, -2009057, -2009056, -2009055, -2009040, -2009023, -2009022,
            -2009021, -2009020, -2009011, -2008236, -2008235, -2008233, -2008229, -2008213,
            -2008209, -2008204, -2008194, -2008155, -2008154, -2008153, -2008133, -2008131,
            -2008129, -2008127, -2008115, -2008100, -2008088, -2008086, -2008084, -2008082,
            -2008080, -2008078, -2008076, -2008061, -2008060, -2008056, -2008048, -2008047,
            -2008017, -2008014, -2008004, -2008003, -2006282, -2006281, -2006279, -2006278,
            -2006276, -2006273, -2006266, -2006264, -2006243, -2006230, -2006226, -2006222,
            -2006220, -2006211, -2006210, -2006209, -2006208, -2006178, -2006177, -2006176,
            -2006175, -2006174, -2006173, -2006172, -2006171, -2006170, -2006080, -2005255,
            -2005254, -2005253, -2005252, -2005251, -2005250, -2005130, -2005032, -2005031,
            -2005030, -2005028, -2005027, -2005026, -2005025, -2005024, -2005023, -2005022,
            -2005021, -2005020, -2005019, -2005018, -2005017, -2005016, -2005015, -2005014,
            -2005013, -2005012, -2005011, -2005010, -2005009, -2005008, -2005007, -2005006,
            -2005004, -2005003, -2005002, -2005001, -2003410, -2003405, -2001355, -2001269,
            -2001267, -2001221, -2001094, -2001078, -2001074, -2001073, -2001072, -2001071,
            -2001070, -2001069, -2001068, -2001067, -2001066, -2001065, -2001064, -2001063,
            -2001062, -2001061, -2001057, -2001054, -2001051, -2001048, -2001045, -2001042,
            -2001038, -2001015, -2001007, -2000986, -2000943, -2000942, -2000941, -2000940,
            -2000917, -2000834, -2000485, -2000480, -2000460, -2000450, -2000270, -2000268,
            -2000266, -2000133
        };

        /// <summary>
        /// Runs the toggle. Worked example: floor plan "L1" (id 100) creates ceiling plan "L1" (id
        /// 200) and is renamed "L1__200". Running on 200 finds floor plans ending "__200" (id 100),
        /// names it "L1", and renames 200 to "L1__100".
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            View activeView = commandData.Application.ActiveUIDocument.ActiveView;
            // Any other view type returns Cancelled before anything is logged or changed.
            if (activeView.ViewType != ViewType.FloorPlan && activeView.ViewType != ViewType.CeilingPlan)
            {
                return Result.Cancelled;
            }

            ViewType targetViewPlanType = activeView.ViewType == ViewType.FloorPlan ? ViewType.CeilingPlan : ViewType.FloorPlan;
            string activeViewName = activeView.Name;
            // The log is sent before any model change, so it is sent even if a later step throws.
            UsageLogEntry.SendToggleViewPlanTypeLog(activeView, targetViewPlanType, doc.PathName);

            // Only the first "__NEW" is removed, five characters at its index, so "L1__NEW"
            // becomes "L1" and serves as the base name for the name checks below.
            if (activeViewName.Contains("__NEW"))
            {
                int suffixIndex = activeViewName.IndexOf("__NEW");
                activeViewName = activeViewName.Remove(suffixIndex, 5);
            }

            // Only plans of the target type are checked, so a floor plan and a ceiling plan can
            // both hold the base name.
            List<ViewPlan> sameNamedViews = new FilteredElementCollector(doc)
                .OfClass(typeof(ViewPlan))
                .Cast<ViewPlan>()
                .Where(vp => vp.ViewType == targetViewPlanType && vp.Name == activeViewName)
                .ToList();

            string newViewName = activeViewName;
            if (sameNamedViews.Count > 0)
            {
                newViewName += "__NEW";
            }
            string renamedActiveViewName = activeViewName;

            // A view made by an earlier toggle is found by its name ending in "__" and this view's
            // id, because both branches below append "__" plus the partner view's id to the view
            // being left.
            List<ViewPlan> toggledViews = new FilteredElementCollector(doc)
                .OfClass(typeof(ViewPlan))
                .Cast<ViewPlan>()
                .Where(vp => vp.ViewType == targetViewPlanType && vp.Name.EndsWith($"__{activeView.Id}"))
                .ToList();

            // Ids are compared as strings, and FirstOrDefault leaves viewport null when the view
            // is not placed on a sheet.
            Viewport viewport = new FilteredElementCollector(doc)
                .OfClass(typeof(Viewport))
                .Cast<Viewport>()
                .Where(v => v.ViewId.ToString() == activeView.Id.ToString())
                .FirstOrDefault();

            // Exactly one match swaps to it. Zero matches, or more than one, fall through and
            // create a fresh view.
            if (toggledViews.Count == 1)
            {
                Transaction swapBackTransaction = new Transaction(doc);
                ViewPlan existingView = toggledViews.First();
                // The base name without "__NEW" is used here, not the active view's current name.
                renamedActiveViewName += $"__{existingView.Id}";
                swapBackTransaction.Start("Swap back");
                existingView.Name = newViewName;
                if (viewport != null)
                {
                    viewport.ViewId = existingView.Id;
                }
                activeView.Name = renamedActiveViewName;
                swapBackTransaction.Commit();
                // The active view is switched only after the commit, with no transaction open.
                commandData.Application.ActiveUIDocument.ActiveView = existingView;
                return Result.Succeeded;
            }

            // Type family names are compared without spaces, so "Ceiling Plan" matches
            // ViewType.CeilingPlan's text "CeilingPlan". First throws if no type matches.
            ElementType viewPlanType = new FilteredElementCollector(doc)
                .OfClass(typeof(ElementType))
                .Cast<ElementType>()
                .Where(vt => vt.FamilyName.Replace(" ", "") == targetViewPlanType.ToString())
                .ToList()
                .First();

            // The level is looked up by the name in the view's "Associated Level" parameter, and
            // First throws if no level has that name.
            string levelName = activeView.ParametersMap["Associated Level"].AsString();
            ElementId levelId = new FilteredElementCollector(doc)
                .OfClass(typeof(Level))
                .Cast<Level>()
                .First(l => l.Name == levelName)
                .Id;

            // The snapshot stores crop box corners passed through the crop box transform, and
            // treats any right direction other than +X as rotated.
            SourceViewPlan sourceViewPlan = new SourceViewPlan
            {
                ElementId = activeView.Id.ToString(),
                LevelId = activeView.GenLevel.Id.ToString(),
                LevelName = activeView.GenLevel.Name,
                Scale = activeView.Scale,
                CropBoxIsSet = activeView.CropBoxActive,
                Name = newViewName,
                DetailNumber = activeView.get_Parameter(DetailNumberParameter).AsString(),
                CropBoxEnabled = activeView.CropBox.Enabled,
                CropBoxVisible = activeView.CropBoxVisible,
                TitleOnSheet = activeView.get_Parameter(TitleOnSheetParameter).AsString(),
                RightDirection = activeView.RightDirection,
                OutlineMax = activeView.Outline.Max,
                OutlineMin = activeView.Outline.Min,
                CropBoxMax = activeView.CropBox.Transform.OfPoint(activeView.CropBox.Max),
                CropBoxMin = activeView.CropBox.Transform.OfPoint(activeView.CropBox.Min),
                TransformOrigin = activeView.CropBox.Transform.Origin,
                CropShapeLines = new List<SourceCropShapeCurveLine>(),
                CorrectForShiftedDoc = false,
                IsRotated = !activeView.RightDirection.IsAlmostEqualTo(new XYZ(1d, 0d, 0d)),
                ViewType = activeView.ViewType,
                ViewTypeFamilyId = activeView.GetTypeId().ToString()
            };

            // Only the first loop of the crop shape is recorded, one entry per curve with its two
            // end points and a running Order index from 0.
            if (activeView.GetCropRegionShapeManager().GetCropShape().Count == 0)
            {
                sourceViewPlan.CropRegionShapeIsSet = false;
            }
            else
            {
                sourceViewPlan.CropRegionShapeIsSet = true;
                int order = 0;
                foreach (Curve curve in activeView.GetCropRegionShapeManager().GetCropShape()[0])
                {
                    XYZ startPoint = curve.GetEndPoint(0);
                    XYZ endPoint = curve.GetEndPoint(1);
                    SourceCropShapeCurveLine line = new SourceCropShapeCurveLine
                    {
                        StartPoint = startPoint,
                        EndPoint = endPoint,
                        Order = order
                    };
                    sourceViewPlan.CropShapeLines.Add(line);
                    order++;
                }
            }

            ToggleViewPlanOperation operation = new ToggleViewPlanOperation { SourceViewPlan = sourceViewPlan };

            Transaction createTransaction = new Transaction(doc);
            createTransaction.Start("Create Toggled View");
            // Creating the view needs an open transaction, and this one is committed before
            // annotation is copied, because the copy opens a transaction of its own.
            ViewPlan newView = CreateView(doc, operation, levelId, viewPlanType.Id);
            createTransaction.Commit();

            CopyTagsAndAnnotations(newView, doc, activeView);

            Transaction renameTransaction = new Transaction(doc);
            renameTransaction.Start("Rename initial view");
            // Unlike the swap-back branch, the view's current full name is kept and the new id is
            // appended to it. This suffix is what lets the next run on the new view find this one.
            activeView.Name = string.Concat(activeView.Name, $"__{newView.Id}");
            renameTransaction.Commit();

            if (viewport != null)
            {
                operation.LabelLineLength = viewport.LabelLineLength;
                operation.LabelOffset = viewport.LabelOffset;
                // The viewport box minimum is taken before the view is swapped so that the
                // movement can be measured afterwards.
                XYZ previousMinimum = viewport.GetBoxOutline().MinimumPoint;

                Transaction swapTransaction = new Transaction(doc);
                swapTransaction.Start("Swap placed views");
                // Viewport positioning is set to ViewOrigin before the swap, and it is set again
                // on every run.
                viewport.ViewportPositioning = ViewportPositioning.ViewOrigin;
                viewport.ViewId = newView.Id;
                swapTransaction.Commit();

                Transaction labelTransaction = new Transaction(doc);
                labelTransaction.Start("Adjust Label Position");
                // The new minimum is read in a later transaction, after the swap is committed.
                // Example: a previous minimum of (1,1,0) and a current one of (0.8,1,0) give a
                // shift of (0.2,0,0), which is added to the stored label offset.
                XYZ currentMinimum = viewport.GetBoxOutline().MinimumPoint;
                XYZ shift = previousMinimum - currentMinimum;
                viewport.LabelLineLength = operation.LabelLineLength;
                viewport.LabelOffset = operation.LabelOffset + shift;
                labelTransaction.Commit();
            }

            // Reached only on the creation path, this opens the new view once all the transactions
            // have been committed.
            commandData.Application.ActiveUIDocument.ActiveView = newView;
            return Result.Succeeded;
        }

        /// <summary>
        /// Must run inside an open transaction. It returns the new plan with its name, scale and
        /// crop copied from the snapshot.
        /// </summary>
        private ViewPlan CreateView(Document doc, ToggleViewPlanOperation viewProps, ElementId levelElementId, ElementId viewPlanTypeId)
        {
            SourceViewPlan source = viewProps.SourceViewPlan;
            XYZ rightDirection = source.RightDirection;
            XYZ transformOrigin = source.TransformOrigin;

            ViewPlan viewPlan = ViewPlan.Create(doc, viewPlanTypeId, levelElementId);
            viewPlan.Name = source.Name;
            viewPlan.Scale = source.Scale;

            if (source.CropBoxIsSet)
            {
                // A default bounding box replaces the crop before it is rotated, so the rotation
                // axis passes through the centre of that default box.
                viewPlan.CropBox = new BoundingBoxXYZ();
                viewPlan.CropBoxActive = true;
                if (!rightDirection.IsAlmostEqualTo(new XYZ(1d, 0d, 0d)))
                {
                    XYZ center = 0.5 * (viewPlan.CropBox.Max + viewPlan.CropBox.Min);
                    Line axis = Line.CreateBound(center, center + XYZ.BasisZ);
                    Element cropBox = GetCropBox(viewPlan, doc);
                    double angle = source.GetViewRotation();
                    // The crop box element is rotated by the snapshot's angle about a vertical
                    // line and then moved by the stored origin, which is used as a translation
                    // vector.
                    ElementTransformUtils.RotateElement(doc, cropBox.Id, axis, angle);
                    ElementTransformUtils.MoveElement(doc, cropBox.Id, transformOrigin);
                }
                if (source.CropRegionShapeIsSet)
                {
                    // The recorded shape is applied after the rotation, so it lands on the crop
                    // box that has already been turned.
                    viewPlan.GetCropRegionShapeManager().SetCropShape(source.CropShape());
                }
            }
            else
            {
                // With the crop switched off in the source, the box comes from the snapshot's
                // unbound extents instead.
                BoundingBoxXYZ cropBox = new BoundingBoxXYZ();
                cropBox.Max = source.UnboundCropBoxMax();
                cropBox.Min = source.UnboundCropBoxMin();
                viewPlan.CropBox = cropBox;
                viewPlan.CropBox.Enabled = source.CropBoxEnabled;
                viewPlan.CropBoxActive = true;
            }

            // This line overrides the CropBoxActive = true set in both branches, leaving cropping
            // on only if the source had it enabled.
            viewPlan.CropBoxActive = source.CropBoxEnabled;
            viewPlan.CropBoxVisible = source.CropBoxVisible;
            viewPlan.AreAnalyticalModelCategoriesHidden = false;
            return viewPlan;
        }

        /// <summary>
        /// Finds the elements whose ID_PARAM value equals the view's id, then takes the first one
        /// that is not the view itself.
        /// </summary>
        private Element GetCropBox(ViewPlan viewPlan, Document targetDoc)
        {
            ElementParameterFilter filter = new ElementParameterFilter(
                new FilterElementIdRule(
                    new ParameterValueProvider(new ElementId(BuiltInParameter.ID_PARAM)),
                    new FilterNumericEquals(),
                    viewPlan.Id));

            ElementId cropBoxId = new FilteredElementCollector(targetDoc)
                .WherePasses(filter)
                .ToElementIds()
                .FirstOrDefault(eid => eid.ToString() != viewPlan.Id.ToString());

            return targetDoc.GetElement(cropBoxId);
        }

        /// <summary>
        /// Copies the elements owned by sourceView in the listed categories into newView in one
        /// transaction, and opens no transaction when nothing matches.
        /// </summary>
        private void CopyTagsAndAnnotations(ViewPlan newView, Document doc, View sourceView)
        {
            List<BuiltInCategory> categories = AnnotationCategoryIds.Select(id => (BuiltInCategory)id).ToList();

            Console.WriteLine($"Checking for tags in {categories.Count} categories");

            List<Element> tags = new List<Element>();
            foreach (BuiltInCategory category in categories)
            {
                // Each category runs its own collector over the whole document, and OwnerViewId
                // keeps only the elements that belong to the source view.
                List<Element> categoryElements = new FilteredElementCollector(doc)
                    .OfCategory(category)
                    .Cast<Element>()
                    .Where(e => e.OwnerViewId == sourceView.Id)
                    .ToList();
                tags.AddRange(categoryElements);
            }

            Console.WriteLine($"Found {tags.Count} tags to attempt to copy.");
            if (tags.Count == 0)
            {
                return;
            }

            List<ElementId> tagIds = tags.Select(e => e.Id).ToList();

            Transaction copyTransaction = new Transaction(doc);
            copyTransaction.Start("Copy Tags and Annotations");
            // The copy is made view to view with no extra transform and default paste options.
            ElementTransformUtils.CopyElements(sourceView, tagIds, newView, null, new CopyPasteOptions());
            copyTransaction.Commit();
        }
    }
}
