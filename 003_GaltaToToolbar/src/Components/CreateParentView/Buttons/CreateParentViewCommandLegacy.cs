using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using GaltaTo.Toolbar.Models;
using Document = Autodesk.Revit.DB.Document;
using Element = Autodesk.Revit.DB.Element;

namespace GaltaTo.Toolbar.Components.CreateParentView.Buttons;

/// <summary>
/// Every step opens and commits its own transaction, so a failure midway leaves the earlier steps
/// committed in the model.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class CreateParentViewCommandLegacy : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        Document doc = commandData.Application.ActiveUIDocument.Document;
        ICollection<ElementId> selectedElements = commandData.Application.ActiveUIDocument.Selection.GetElementIds();
        
        CreateParentViewOperation thisOperation = new ()
        {
            SourceViews = new List<CreateParentViewSourceView>(),
            NewParentViewElementId = null,
            OperationComplete = false
        };
        foreach (ElementId selectedElement in selectedElements )
        {
            CreateParentViewSourceView thisView = new ()
            {
                SourceViewPlanElementId = selectedElement.ToString(),
                SourceDataCopyComplete = false
            };
            
            // Any selected element that is not a plan view ends the command here, before any view
            // is created.
            if (doc.GetElement(selectedElement) is not ViewPlan selectedViewPlan)
            {
                message = "Select plan views only.";
                return Result.Failed;
            }
            SourceViewPlan sourceViewPlan = new ()
            {
                LevelId = selectedViewPlan.GenLevel.Id.ToString(),
                LevelName = selectedViewPlan.GenLevel.Name,
                Scale = selectedViewPlan.Scale,
                CropBoxIsSet = selectedViewPlan.CropBoxActive,
                Name = selectedViewPlan.Name,
                DetailNumber = selectedViewPlan.get_Parameter(BuiltInParameter.VIEWER_DETAIL_NUMBER).AsString(),
                CropBoxEnabled = selectedViewPlan.CropBox.Enabled,
                CropBoxVisible = selectedViewPlan.CropBoxVisible,
                TitleOnSheet = selectedViewPlan.get_Parameter(BuiltInParameter.VIEW_DESCRIPTION).AsString(),
                RightDirection = selectedViewPlan.RightDirection,
                OutlineMax = selectedViewPlan.Outline.Max,
                OutlineMin = selectedViewPlan.Outline.Min,
                CropBoxMax = selectedViewPlan.CropBox.Transform.OfPoint(selectedViewPlan.CropBox.Max),
                CropBoxMin = selectedViewPlan.CropBox.Transform.OfPoint(selectedViewPlan.CropBox.Min),
                TransformOrigin = selectedViewPlan.CropBox.Transform.Origin,
                CropShapeLines = new List<SourceCropShapeCurveLine>(),
                CorrectForShiftedDoc = false,
                IsRotated = !selectedViewPlan.RightDirection.IsAlmostEqualTo(new XYZ(1, 0, 0)),
                ViewType = selectedViewPlan.ViewType,
                ViewTypeFamilyId = selectedViewPlan.GetTypeId().ToString()
            };
            
            // Finds the viewport that places this view on a sheet, matching on the id's string
            // form; a view with no viewport gives null, and it is then not swapped on any sheet.
            Viewport viewport = new FilteredElementCollector(doc)
                .OfClass(typeof(Viewport))
                .Cast<Viewport>()
                .Where(v => v.ViewId.ToString() == selectedElement.ToString())
                .DefaultIfEmpty(null)
                .First();
            if (viewport != null)
            {
                thisView.SourceViewportId = viewport.Id.ToString();
                thisView.SourceViewSheetElementId = viewport.SheetId.ToString();
                Element viewportType = doc.GetElement(viewport.GetTypeId());
                sourceViewPlan.ViewportTypeName = viewportType.Name;
                sourceViewPlan.ViewportTypeId = viewportType.Id.ToString();
                XYZ vpCenter = viewport.GetBoxCenter();
                sourceViewPlan.ViewportCenter = vpCenter;
                Outline vpOutline = viewport.GetBoxOutline();
                sourceViewPlan.ViewportOutlineMax = vpOutline.MaximumPoint;
                sourceViewPlan.ViewportOutlineMin = vpOutline.MinimumPoint;
                thisView.LabelOffset = viewport.LabelOffset;
                thisView.LabelLineLength = viewport.LabelLineLength;
                
                // Need to handle the weird case where the viewports are
                // made very small.  The label is then removed, but since the
                // Label Line Length is set to 0, making a massive viewport can
                // lead to the label being a significant distance away from the
                // Viewport on the far side.
                try
                {
                    sourceViewPlan.ViewportLabelIsEmpty = true;
                    sourceViewPlan.ViewportLabelOutlineMax = null;
                    sourceViewPlan.ViewportLabelOutlineMin = null;
                    
                    // Outline goes left to right, top to bottom
                    Outline vpLabelOutline = viewport.GetLabelOutline(); // InternalException throws when label does not exist.
                    // An empty outline is kept as "label empty", the same as when the label does
                    // not exist at all.
                    if (vpLabelOutline.IsEmpty) 
                    {
                        // Do Nothing.
                    }
                    else
                    {
                        sourceViewPlan.ViewportLabelIsEmpty = false;
                        sourceViewPlan.ViewportLabelOutlineMax = vpLabelOutline.MaximumPoint;
                        sourceViewPlan.ViewportLabelOutlineMin = vpLabelOutline.MinimumPoint;
                    }
                }
                catch (InternalException)
                {
                    sourceViewPlan.ViewportLabelIsEmpty = true;
                    sourceViewPlan.ViewportLabelOutlineMax = null;
                    sourceViewPlan.ViewportLabelOutlineMin = null;
                }
            }
            sourceViewPlan.LevelName = selectedViewPlan.GenLevel.Name;
            // Only the first loop of a split crop region is copied, and each edge keeps its index
            // in Order so the shape can be rebuilt in sequence.
            if (selectedViewPlan.GetCropRegionShapeManager().GetCropShape().Count == 0)
            {
                sourceViewPlan.CropRegionShapeIsSet = false;
            }
            else
            {
                sourceViewPlan.CropRegionShapeIsSet = true;
                
                // The list of x items is a list of the shape curve loops, in the event of a split region.  
                // We take the first of the curve loops to be the View Crop Region.
                // Then we enumerate all the edges of the loop.
                // Each edge is a curve, whose line end points are what we want to establish the crop shape.
                int count = 0;
                foreach (Curve curve in selectedViewPlan.GetCropRegionShapeManager().GetCropShape()[0])
                {
                    
                    XYZ startPt = curve.GetEndPoint(0);
                    XYZ endPt = curve.GetEndPoint(1);
                    SourceCropShapeCurveLine cscl = new ()
                    {
                        StartPoint = startPt,
                        EndPoint = endPt,
                        Order = count
                    };
                    sourceViewPlan.CropShapeLines.Add(cscl);
                    count += 1;
                }
            }
            
            sourceViewPlan.DownloadComplete = true;
            thisView.SourceViewPlanData = sourceViewPlan;
            thisView.SourceDataCopyComplete = true;
            thisOperation.SourceViews.Add(thisView);
        }

        if (thisOperation.SourceViews.Count == 0)
        {
            message = "Select one or more plan views.";
            return Result.Failed;
        }

        // Determine the 'parent' viewplan view bounding box.
        // The Max/Min value in X/Y we assign to this boundingbox will
        // inherit the biggest value in X/Y of all the viewplan Source Crop Box
        // Max/Min regions.  
        double allMaxX = thisOperation
            .SourceViews.Select(v => v.SourceViewPlanData)
            .Select(sv => sv.CropBoxMax)
            .Select(xyz => xyz.X)
            .Max();
        double allMaxY = thisOperation
            .SourceViews.Select(v => v.SourceViewPlanData)
            .Select(sv => sv.CropBoxMax)
            .Select(xyz => xyz.Y)
            .Max();
        double allMinX = thisOperation
            .SourceViews.Select(v => v.SourceViewPlanData)
            .Select(sv => sv.CropBoxMin)
            .Select(xyz => xyz.X)
            .Min();
        double allMinY = thisOperation
            .SourceViews.Select(v => v.SourceViewPlanData)
            .Select(sv => sv.CropBoxMin)
            .Select(xyz => xyz.Y)
            .Min();

        // The comparisons guard against a crop box whose transformed Max lies below its Min, as a
        // rotated view's can, so common Max is always at least common Min.
        double commonMaxX = allMaxX > allMinX ? allMaxX : allMinX;
        double commonMaxY = allMaxY > allMinY ? allMaxY : allMinY;
        double commonMinX = allMaxX < allMinX ? allMaxX : allMinX;
        double commonMinY = allMaxY < allMinY ? allMaxY : allMinY;
        double diffY = commonMaxY - commonMinY;
        double diffX = commonMaxX - commonMinX;
        
        // Adds a 5% margin on each side. For example, X from 0 to 100 becomes -5 to 105.
        commonMaxY += diffY * 0.05;
        commonMinY -= diffY * 0.05;
        commonMaxX += diffX * 0.05;
        commonMinX -= diffX * 0.05;
        
        // Create the parent ViewPlan Object.
        // This will have the same properties as a source ViewPlan.
        ViewPlan firstViewPlan = (ViewPlan)doc.GetElement(selectedElements.First());
        // A second run on the same views would repeat these names, which Revit refuses.
        List<string> newViewNames = thisOperation.SourceViews.Select(v => v.SourceViewPlanData.Name + " - Child").Append(firstViewPlan.Name + " - Parent").ToList();
        if (new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).Cast<ViewPlan>().Any(v => v.ViewType == firstViewPlan.ViewType && newViewNames.Contains(v.Name)))
        {
            message = "A parent or child view of these views already exists.";
            return Result.Failed;
        }
        using Transaction commonParentViewTxn = new (doc);
        commonParentViewTxn.Start("Create parent view");
        // The parent copies type, level and scale from the first selected view only, so views on
        // other levels or at other scales still get children of this parent.
        ViewPlan parentViewPlan = ViewPlan.Create(doc, firstViewPlan.GetTypeId(), firstViewPlan.GenLevel.Id);
        parentViewPlan.Scale = firstViewPlan.Scale;
        parentViewPlan.Name = firstViewPlan.Name + " - Parent";
        
        // Create the parent Bounding Box.
        // The max X/Y and min X/Y are determined by all other child viewplans.
        // However, the Max Z and Min Z are inherited from child crop boxes
        BoundingBoxXYZ parentCropBox = new ();
        // Z limits come from the first view's untransformed crop box, while X and Y are in model
        // coordinates.
        parentCropBox.Max = new XYZ(commonMaxX, commonMaxY, firstViewPlan.CropBox.Max.Z);
        parentCropBox.Min = new XYZ(commonMinX, commonMinY, firstViewPlan.CropBox.Min.Z);
        parentCropBox.Enabled = true;
        parentViewPlan.CropBox = parentCropBox;
        commonParentViewTxn.Commit();

        foreach (CreateParentViewSourceView thisView in thisOperation.SourceViews)
        {
            using Transaction childTxn = new (doc);
            childTxn.Start("Create Dependent View");
            // Each child is committed before the swap, because the viewport has to point at a view
            // that already exists.
            ViewPlan thisChildView = CreateView(doc, thisView, parentViewPlan);
            childTxn.Commit();
            if (thisView.SourceViewSheetElementId != null)
            {
                // SWAP VIEW
                using Transaction swapView = new (doc);
                swapView.Start("Swap placed view");
                ElementId viewportId = ElementId.Parse(thisView.SourceViewportId);
                Viewport viewport = (Viewport)doc.GetElement(viewportId);
                // The box minimum is saved before the swap, because a viewport resizes to fit its
                // new view.
                XYZ originalOutlineMin = viewport.GetBoxOutline().MinimumPoint;
                viewport.ViewId = thisChildView.Id;
                swapView.Commit();

                // REPOSITION
                using Transaction reposition = new(doc);
                reposition.Start("Alter Label Position");
                XYZ newOutlineMin = viewport.GetBoxOutline().MinimumPoint;
                // The label is moved by the same amount the viewport's lower-left corner moved, so
                // it stays where it was relative to the sheet. For example, a corner moving from
                // (1,1) to (0.8,1) shifts the label by (+0.2,0).
                XYZ shiftVector = originalOutlineMin - newOutlineMin;
                viewport.LabelLineLength = thisView.LabelLineLength;
                viewport.LabelOffset = thisView.LabelOffset + shiftVector;
                reposition.Commit();
            }
        }
        
        return Result.Succeeded;
    }
    
    private ViewPlan CreateView(
        Document doc,
        CreateParentViewSourceView viewProps,
        ViewPlan parentViewPlan
    ) {
        SourceViewPlan sourceViewPlan = viewProps.SourceViewPlanData;
        // A dependent view shares the parent's annotations, and its crop is then narrowed to the
        // source view's region.
        ElementId duplicatedViewId = parentViewPlan.Duplicate(ViewDuplicateOption.AsDependent);
        ViewPlan duplicatedViewPlan = (ViewPlan)doc.GetElement(duplicatedViewId);
        XYZ direction = sourceViewPlan.RightDirection;
        XYZ transformOrigin = sourceViewPlan.TransformOrigin;
        duplicatedViewPlan.Name = sourceViewPlan.Name + " - Child";

        if (sourceViewPlan.CropBoxIsSet)
        {
            duplicatedViewPlan.CropBox = new BoundingBoxXYZ();
            duplicatedViewPlan.CropBoxActive = true;
            // A rotated source view is rebuilt by turning the crop box element about a vertical
            // axis through its centre and then moving it by the source transform origin.
            if (!direction.IsAlmostEqualTo(new XYZ(1, 0, 0)))
            {
                // Rotate the View Plan
                
                // Find the central axis of the view crop region box
                // Specifying an element of the box will be hugely problematic.
                // Rotating the crop region via the view box element is a severe pain in the ass
                // To many different unknowns about how Revit determines the reference frame for the view
                // box, which itself doesn't have a reference frame in the model (it seems) but *might*
                // have one relative to the default reference frame of the viewplan (not it's dynamic reference
                // frame...)
                // https://thebuildingcoder.typepad.com/blog/2012/06/create-a-crop-view-from-the-revit-api.html
                // Confusing as shit, to say the least. 

                XYZ cropBoxCentroid = 0.5 * (duplicatedViewPlan.CropBox.Max + duplicatedViewPlan.CropBox.Min);
                // Create a z-axis passing through the centroid.
                const double length = 1;
                Line rotAxis = Line.CreateBound(cropBoxCentroid, cropBoxCentroid + XYZ.BasisZ * length);
                // Get the view crop box
                Element cropBoxElement = GetCropBox(duplicatedViewPlan, doc);
                // get the View Rotation;
                double theta = sourceViewPlan.GetViewRotation();
                // Rotate the crop box
                ElementTransformUtils.RotateElement(doc, cropBoxElement.Id, rotAxis, theta);
                // Translate the crop box
                ElementTransformUtils.MoveElement(doc, cropBoxElement.Id, transformOrigin);
                
                // END ROTATE VIEW PLAN

            }
            if (sourceViewPlan.CropRegionShapeIsSet)
            {
                duplicatedViewPlan.GetCropRegionShapeManager().SetCropShape(sourceViewPlan.CropShape()); 
            }
        }
        else
        {
            // Without an active crop, the crop box bounds come from the source data; the crop is
            // turned on here and takes the source's flag below.
            BoundingBoxXYZ unboundbox = new ();
            unboundbox.Max = sourceViewPlan.UnboundCropBoxMax();
            unboundbox.Min = sourceViewPlan.UnboundCropBoxMin();
            duplicatedViewPlan.CropBox = unboundbox;
            duplicatedViewPlan.CropBox.Enabled = sourceViewPlan.CropBoxEnabled;
            duplicatedViewPlan.CropBoxActive = true;
        }
        
        // This runs after both branches, so the child always ends with the source's Enabled and
        // Visible flags.
        duplicatedViewPlan.CropBoxActive = sourceViewPlan.CropBoxEnabled;
        duplicatedViewPlan.CropBoxVisible = sourceViewPlan.CropBoxVisible;

        return duplicatedViewPlan;
    }

    private Element GetCropBox(ViewPlan viewPlan, Document targetDoc)
    {
        // Matches elements whose ID_PARAM equals the view id; other than the view itself, the
        // match is the view's crop box element.
        ElementParameterFilter elementFilter = new (
            new FilterElementIdRule(
                new ParameterValueProvider(new ElementId(BuiltInParameter.ID_PARAM)),
                new FilterNumericEquals(), viewPlan.Id));

        ElementId cropBoxId = new FilteredElementCollector(targetDoc)
            .WherePasses(elementFilter).ToElementIds()
            .FirstOrDefault(eid => eid.ToString() != viewPlan.Id.ToString());

        // When nothing but the view matches, the id is null and the rotation above fails.
        return targetDoc.GetElement(cropBoxId);
    }
}
