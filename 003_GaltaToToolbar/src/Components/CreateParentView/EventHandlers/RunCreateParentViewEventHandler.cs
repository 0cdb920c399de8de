/*
 * Handles the RunCreateParentView route on Revit's API thread. It reads a request listing child
 * plan views and records each view's crop, level, viewport and label data. It then creates one
 * parent plan whose crop box covers all children with a margin. Each child is recreated as a
 * detailed duplicate of the parent, taking the source's name and crop, and placed viewports are
 * pointed at the new child. A JSON response listing the parent and children goes to Output before
 * Ready is set.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Text.Json;
using GaltaTo.Toolbar.Components.Router;
using GaltaTo.Toolbar.Helpers;
using GaltaTo.Toolbar.Models;
using GaltaTo.Shared.Models.ParentViews;


namespace GaltaTo.Toolbar.Components.CreateParentView.EventHandlers;

[Transaction(TransactionMode.Manual)]
public class  RunCreateParentViewEventHandler : IWrappedExternalEvent, IExternalEventHandler
{
    public string RouteName { get; set; } = "RunCreateParentView";

    public string Output { get; set; } = string.Empty;

    public string Input { get; set; } = string.Empty;


    public RunCreateParentViewEventHandler()
    {
        // The event is created with this instance as its handler, so raising ExternalEventInstance
        // later runs Execute on this same object and reads its Input.
        ExternalEventInstance = ExternalEvent.Create(this);
    }

    /// <summary>
    /// Runs on the Revit API thread when the external event is raised. Input must already hold the
    /// request JSON; Ready is set after Output is written, so a poller sees a complete response,
    /// or nothing when the run throws.
    /// </summary>
    public void Execute(UIApplication app)
    {
        try
        {
            // active document
            var doc = app.ActiveUIDocument.Document;
            // Malformed Input throws here, before any document change, and Output keeps its
            // previous value.
            var request = JsonSerializer.Deserialize<CreateParentViewRequest>(Input);
            UsageLogEntry.SendCreateParentViewLog(request, doc.PathName);

            var response = RunCreateParentView(doc, request);

            Output = JsonSerializer.Serialize(response);
        }
        finally
        {
            Ready = true;
        }
    }


    private CreateParentViewResponse RunCreateParentView(Document doc, CreateParentViewRequest request)
    {
        // op holds one snapshot per child id, in request order; the child-creation loop walks
        // op.SourceViews, so new children are made in that same order.
        var op = new CreateParentViewOperation()
        {
            SourceViews = new List<CreateParentViewSourceView>(),
            NewParentViewElementId = null,
            OperationComplete = false
        };


        // pull data
        foreach (var childId in request.GetChildIds())
        {
            var sourceView = new CreateParentViewSourceView()
            {
                SourceViewPlanElementId = childId,
                SourceDataCopyComplete = false
            };

            // get revit view
            var viewId = ElementId.Parse(childId);
            // The cast requires each child id to name a ViewPlan, otherwise InvalidCastException
            // ends the run. In the snapshot below, crop box corners pass through
            // CropBox.Transform.OfPoint into model coordinates, so children with different
            // rotations can share one range. IsRotated is true when RightDirection differs from
            // +X.
            var revitView = (ViewPlan)doc.GetElement(viewId);

            // Create SourceViewPlan
            var sourceViewPlan = new SourceViewPlan()
            {
                ElementId = revitView.Id.ToString(),
                LevelId = revitView.GenLevel.Id.ToString(),
                LevelName = revitView.GenLevel.Name,
                Scale = revitView.Scale,
                CropBoxIsSet = revitView.CropBoxActive,
                Name = revitView.Name,
                DetailNumber = revitView.get_Parameter(BuiltInParameter.VIEWER_DETAIL_NUMBER).AsString(),
                CropBoxEnabled = revitView.CropBox.Enabled,
                CropBoxVisible = revitView.CropBoxVisible,
                TitleOnSheet = revitView.get_Parameter(BuiltInParameter.VIEW_DESCRIPTION).AsString(),
                RightDirection = revitView.RightDirection,
                OutlineMax = revitView.Outline.Max,
                OutlineMin = revitView.Outline.Min,
                CropBoxMax = revitView.CropBox.Transform.OfPoint(revitView.CropBox.Max),
                CropBoxMin = revitView.CropBox.Transform.OfPoint(revitView.CropBox.Min),
                TransformOrigin = revitView.CropBox.Transform.Origin,
                CropShapeLines = new List<SourceCropShapeCurveLine>(),
                CorrectForShiftedDoc = false,
                IsRotated = !revitView.RightDirection.IsAlmostEqualTo(new XYZ(1, 0, 0)),
                ViewType = revitView.ViewType,
                ViewTypeFamilyId = revitView.GetTypeId().ToString()
            };

            // get viewport extents
            var vport = new FilteredElementCollector(doc)
                .OfClass(typeof(Viewport))
                .Cast<Viewport>()
                .Where(v => v.ViewId.ToString() == childId)
                .DefaultIfEmpty(null)
                .First();

            // DefaultIfEmpty makes the query above yield null for a view that is not on any sheet.
            // Only placed views get viewport, sheet, type, center and label data; otherwise
            // SourceViewSheetElementId is left unassigned here, and that later decides whether a
            // swap happens.
            if (vport != null)
            {
                sourceView.SourceViewportId = vport.Id.ToString();
                sourceView.SourceViewSheetElementId = vport.SheetId.ToString();

                var viewportType = doc.GetElement(vport.GetTypeId());
                sourceViewPlan.ViewportTypeName = viewportType.Name;
                sourceViewPlan.ViewportTypeId = viewportType.Id.ToString();

                var vPoint = vport.GetBoxCenter();
                sourceViewPlan.ViewportCenter = vPoint;

                var vOutline = vport.GetBoxOutline();
                sourceViewPlan.ViewportOutlineMax = vOutline.MaximumPoint;
                sourceViewPlan.ViewportOutlineMin = vOutline.MinimumPoint;

                
                // Kept so the label can be restored after the viewport is pointed at the new
                // child.
                sourceView.LabelOffset = vport.LabelOffset;
                sourceView.LabelLineLength = vport.LabelLineLength;

                try
                {
                    // Defaults are set first, so an empty outline and a thrown InternalException
                    // both end in the same empty-label state.
                    sourceViewPlan.ViewportLabelIsEmpty = true;
                    sourceViewPlan.ViewportLabelOutlineMax = null;
                    sourceViewPlan.ViewportLabelOutlineMin = null;

                    var vpLabelOutline = vport.GetLabelOutline();
                    if (!vpLabelOutline.IsEmpty)
                    {
                        sourceViewPlan.ViewportLabelIsEmpty = false;
                        sourceViewPlan.ViewportLabelOutlineMax = vpLabelOutline.MaximumPoint;
                        sourceViewPlan.ViewportLabelOutlineMin = vpLabelOutline.MinimumPoint;
                    }
                }
                catch ( Autodesk.Revit.Exceptions.InternalException)
                { 
                    sourceViewPlan.ViewportLabelIsEmpty = true;
                    sourceViewPlan.ViewportLabelOutlineMax = null;
                    sourceViewPlan.ViewportLabelOutlineMin = null;
                }
            }

            // get level
            sourceViewPlan.LevelName = revitView.GenLevel.Name;

            // get crop shape
            if (revitView.GetCropRegionShapeManager().GetCropShape().Count == 0)
            {
                sourceViewPlan.CropRegionShapeIsSet = false;
            }
            else
            {
                sourceViewPlan.CropRegionShapeIsSet = true;

                // Only the first curve loop of the crop shape is recorded, each curve by its two
                // end points, with Order giving its position in the loop from 0.
                int i = 0;
                foreach (var crv in revitView.GetCropRegionShapeManager().GetCropShape()[0])
                {
                    var p1 = crv.GetEndPoint(0);
                    var p2 = crv.GetEndPoint(1);
                    var lineObj = new SourceCropShapeCurveLine()
                    {
                        StartPoint = p1,
                        EndPoint = p2,
                        Order = i
                    };

                    sourceViewPlan.CropShapeLines.Add(lineObj);
                    i++;
                }
            }
            
            // The snapshot is added only after every read above succeeded; any exception leaves
            // the loop first.
            sourceViewPlan.DownloadComplete = true;
            sourceView.SourceViewPlanData = sourceViewPlan;
            sourceView.SourceDataCopyComplete = true;
            op.SourceViews.Add(sourceView);
        }

        // calculate range
        var maxX = op.SourceViews.Select(v => v.SourceViewPlanData).Select(sv => sv.CropBoxMax).Max(xyz => xyz.X);
        var maxY = op.SourceViews.Select(v => v.SourceViewPlanData).Select(sv => sv.CropBoxMax).Max(xyz => xyz.Y);

        var minX = op.SourceViews.Select(v => v.SourceViewPlanData).Select(sv => sv.CropBoxMin).Min(xyz => xyz.X);
        var minY = op.SourceViews.Select(v => v.SourceViewPlanData).Select(sv => sv.CropBoxMin).Min(xyz => xyz.Y);

        // x1 and y1 take the larger value and x2 and y2 the smaller one, keeping x1 >= x2 and y1
        // >= y2 whatever the order. For example, maxX = 10 and minX = 40 give x1 = 40 and x2 = 10.
        var x1 = maxX > minX ? maxX : minX;
        var y1 = maxY > minY ? maxY : minY;
        var x2 = maxX < minX ? maxX : minX;
        var y2 = maxY < minY ? maxY : minY;

        // add breathing room
        var ySpan = y1 - y2;
        // Each side grows by 5% of its own axis span, e.g. a 100 ft X span becomes 110 ft.
        var xSpan = x1 - x2;

        y1 = y1 + ySpan * 0.05;
        y2 = y2 - ySpan * 0.05;
        x1 = x1 + xSpan * 0.05;
        x2 = x2 - xSpan * 0.05;


        // create parent view
        var firstViewId = ElementId.Parse(request.FirstItem.Id);
        var originalView = (ViewPlan)doc.GetElement(firstViewId);

        using var createParentTxn = new Transaction(doc);
        createParentTxn.Start("Create parent view");
        var duplicatedParent = originalView.Duplicate(ViewDuplicateOption.Duplicate);
        var parentViewPlan = (ViewPlan)doc.GetElement(duplicatedParent);
        parentViewPlan.Scale = originalView.Scale;
        // Revit rejects duplicate view names, so an existing view with this name throws here, and
        // disposing the uncommitted transaction rolls back the duplicate.
        parentViewPlan.Name = $"{originalView.Name} - Parent";

        var newCropBox = new BoundingBoxXYZ();
        newCropBox.Max = new XYZ(x1, y1, originalView.CropBox.Max.Z);
        newCropBox.Min = new XYZ(x2, y2, originalView.CropBox.Min.Z);
        newCropBox.Enabled = true;
        parentViewPlan.CropBox = newCropBox;
        createParentTxn.Commit();

        var parentViewResponseObj = new ViewDataLite()
        {
            ViewName = parentViewPlan.Name,
            ViewType = parentViewPlan.ViewType.ToString(),
            PlacedOnSheet = false,
            AssociatedLevelName = parentViewPlan.GenLevel.Name
        };

        var viewDataCollection = new List<ViewDataLite>();
        // create child views
        foreach (var viewProps in op.SourceViews)
        {
            // The parent is already committed, since each child is duplicated from it. Each child
            // gets its own transaction, so a later failure leaves the parent and earlier children
            // in place.
            using var createChildTxn = new Transaction(doc);
            createChildTxn.Start("Create Dependent View");

            var duplicatedChild = CreateView(doc, viewProps, parentViewPlan);
            createChildTxn.Commit();

            var viewDataObj = new ViewDataLite()
            {
                ViewName = duplicatedChild.Name,
                ViewType = duplicatedChild.ViewType.ToString(),
                PlacedOnSheet = false,
                AssociatedLevelName = duplicatedChild.GenLevel.Name
            };

            //swap if needed
            if (viewProps.SourceViewSheetElementId != null)
            {
                // A placed source keeps its sheet position because its existing viewport is
                // retargeted to the new child. The box's minimum point is read before the swap so
                // the shift can be measured.
                using var swapViewTxn = new Transaction(doc);
                swapViewTxn.Start("Swap placed view");
                var vpIdParsed = ElementId.Parse(viewProps.SourceViewportId);
                var viewPort = (Viewport)doc.GetElement(vpIdParsed);
                var oldBoundOutline = viewPort.GetBoxOutline().MinimumPoint;
                viewPort.ViewId = duplicatedChild.Id;
                swapViewTxn.Commit();

                using var labelTxn = new Transaction(doc);
                labelTxn.Start("Alter Label Position");
                // The outline is read after the swap commits. The offset is the old minimum minus
                // the new one: an old point (1,2,0) and a new point (0.5,2,0) give (0.5,0,0),
                // which is added to the saved label offset.
                var newBoundOutline = viewPort.GetBoxOutline().MinimumPoint;
                var offset = oldBoundOutline - newBoundOutline;
                viewPort.LabelLineLength = viewProps.LabelLineLength;
                viewPort.LabelOffset = viewProps.LabelOffset + offset;
                labelTxn.Commit();

                viewDataObj.PlacedOnSheet = true;

            }
            viewDataCollection.Add(viewDataObj);
        }

        // return new ParentView 
        return new CreateParentViewResponse()
        {
            Success = true,
            ParentView = parentViewResponseObj,
            ViewData = viewDataCollection
        }; 
    }

    /// <summary>
    /// Must run inside an open transaction. It returns a detailed duplicate of the parent that
    /// takes the source view's name and crop settings, while the source view itself is renamed.
    /// </summary>
    private ViewPlan CreateView(Document doc, CreateParentViewSourceView viewProps, ViewPlan parentViewPlan)
    {
        var sourceProps = viewProps.SourceViewPlanData;

        var newViewName = sourceProps.Name;
        var viewIdParsed = ElementId.Parse(sourceProps.ElementId);
        var originalViewPlan = (ViewPlan) doc.GetElement(viewIdParsed);

        var utcTime = DateTime.UtcNow.ToString("yyyyMMddHHmmss");
        // View names must be unique, so the source gets a UTC yyyyMMddHHmmss suffix before the
        // duplicate takes its original name below.
        originalViewPlan.Name = $"{newViewName}_{utcTime}";

        var dup = parentViewPlan.Duplicate(ViewDuplicateOption.WithDetailing);
        var dupViewPlan = (ViewPlan) doc.GetElement(dup);
        
        var rightDirection = sourceProps.RightDirection;
        var transformOrigin = sourceProps.TransformOrigin;


        dupViewPlan.Name = newViewName;

        if (sourceProps.CropBoxIsSet)
        {
            // set cropbox to original extents
            dupViewPlan.CropBox = originalViewPlan.CropBox;
            dupViewPlan.CropBoxActive = true;

            
            // set rotation
            if (!rightDirection.IsAlmostEqualTo(new XYZ(1, 0, 0)))
            {
                // The rotation axis is vertical through the crop box midpoint. The crop region
                // element from GetCropBox is rotated by GetViewRotation, then moved by the
                // source's TransformOrigin vector.
                var midpoint = 0.5 * (dupViewPlan.CropBox.Max + dupViewPlan.CropBox.Min);
                var rotateAxis = Line.CreateBound(midpoint, midpoint + XYZ.BasisZ);
                var cropBox = GetCropBox(dupViewPlan, doc);

                var rotation = sourceProps.GetViewRotation();

                ElementTransformUtils.RotateElement(doc, cropBox.Id, rotateAxis, rotation);
                ElementTransformUtils.MoveElement(doc, cropBox.Id, transformOrigin);
            }

            if (sourceProps.CropRegionShapeIsSet)
            {
                dupViewPlan.GetCropRegionShapeManager().SetCropShape(sourceProps.CropShape());
            }
        }
        else
        {
            // set cropbox to not crop
            var unBoundBox = new BoundingBoxXYZ();
            unBoundBox.Max = sourceProps.UnboundCropBoxMax();
            unBoundBox.Min = sourceProps.UnboundCropBoxMin();

            dupViewPlan.CropBox = unBoundBox;
            dupViewPlan.CropBox.Enabled = sourceProps.CropBoxEnabled;
            dupViewPlan.CropBoxActive = true;
        }

        // These assignments override the CropBoxActive = true set in both branches, so the child
        // ends with the source's CropBoxEnabled value as its active flag.
        dupViewPlan.CropBoxActive = sourceProps.CropBoxEnabled;
        dupViewPlan.CropBoxVisible = sourceProps.CropBoxVisible;

        return dupViewPlan;
    }


    /// <summary>
    /// Finds the crop region element by matching its ID_PARAM value to the view id,
    /// excluding the view itself. If nothing matches, cropBoxId is null.
    /// </summary>
    private Element GetCropBox(ViewPlan viewPlan, Document targetDoc)
    {
        var eParamFilter = new ElementParameterFilter(
            new FilterElementIdRule(
                new ParameterValueProvider(new ElementId(BuiltInParameter.ID_PARAM)),
                new FilterNumericEquals(),
                viewPlan.Id
            ));

        var cropBoxId = new FilteredElementCollector(targetDoc)
            .WherePasses(eParamFilter)
            .ToElementIds()
            .FirstOrDefault(eid => eid.ToString() != viewPlan.Id.ToString());

        return targetDoc.GetElement(cropBoxId);
    }


    public string GetName()
    {
        return RouteName;
    }

    public ExternalEvent ExternalEventInstance { get; set; }
    /// <summary>
    /// Ready starts false and is set true only in Execute's finally block; nothing in this class
    /// resets it.
    /// </summary>
    public bool Ready { get; set; } = false;

    public string ResourceId { get; set; }
}
