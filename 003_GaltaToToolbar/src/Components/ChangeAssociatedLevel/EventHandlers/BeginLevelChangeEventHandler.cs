/*
 * Handles a Revit external event that moves a plan view to another level. It reads a JSON request
 * from Input, creates a new plan on the target level that copies the source view's crop, scale and
 * template, and renames the views so the new one takes the original name. If the source view sits
 * on a sheet, it swaps the new view into the same viewport and keeps the label where it was. It
 * then copies view-owned annotations, activates the new view and writes a JSON response to Output.
 * The private fields are filled in sequence by Execute, so the loading steps must run before view
 * creation and renaming.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using GaltaTo.Shared.Models.ChangeAssociatedLevel;
using GaltaTo.Toolbar.Components.Router;
using GaltaTo.Toolbar.Helpers;
using GaltaTo.Toolbar.Models;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Document = Autodesk.Revit.DB.Document;

namespace GaltaTo.Toolbar.Components.ChangeAssociatedLevel.EventHandlers
{
    /// <summary>
    /// Revit calls Execute on its API thread when ExternalEventInstance is raised. Input, Output
    /// and Ready are how a caller passes the request in and picks the result up.
    /// </summary>
    public class BeginLevelChangeEventHandler : IWrappedExternalEvent, IExternalEventHandler
    {
        /// <summary>
        /// Reassigned from the active UI document at the start of every Execute, and every
        /// collector and transaction in this class uses it.
        /// </summary>
        private Document _doc { get; set; }

        /// <summary>
        /// Built from the source view in LoadSourceView. CreateView reads the crop box, rotation,
        /// right direction, scale and name from it rather than from the live view.
        /// </summary>
        private SourceViewPlan _sourceViewPlan { get; set; }
        private View _sourceView { get; set; }
        private Level _targetLevel { get; set; }

        /// <summary>
        /// Set by LoadTargetNames. The new view gets the source view's original name, and the
        /// source view gets a suffixed name.
        /// </summary>
        private string _targetNewViewName { get; set; }
        private string _targetSourceViewName { get; set; }

        /// <summary>
        /// Label line length and offset are read from the source viewport before the swap, because
        /// afterwards the viewport shows the new view. They are written back once the viewport has
        /// moved.
        /// </summary>
        private double _labelLineLength { get; set; }

        private XYZ _labelOffset { get; set; }
        /// <summary>
        /// Returned by GetName.
        /// </summary>
        public string RouteName { get; set; } = "BeginChangeAssociatedLevel";
        public string Output { get; set; } = string.Empty;
        public string Input { get; set; } = string.Empty;
        private BeginChangeLevel _beginChangeLevel { get; set; }

        /// <summary>
        /// The handler owns its ExternalEvent, so raising ExternalEventInstance always runs this
        /// instance's Execute.
        /// </summary>
        public BeginLevelChangeEventHandler()
        {
            ExternalEventInstance = ExternalEvent.Create(this);
        }

        /// <summary>
        /// Input must hold JSON for BeginChangeLevel. An empty Input is not valid JSON, so
        /// JsonSerializer throws and Execute stops before any model change.
        /// </summary>
        private void DeserializeInput()
        {
            Console.WriteLine("Deserializing BeginLevelChange input");
            _beginChangeLevel = JsonSerializer.Deserialize<BeginChangeLevel>(Input);
        }


        /// <summary>
        /// The order matters. Deserialize, then load the view, the level and the names, then log,
        /// then create and rename in one transaction, then swap the viewport, then copy
        /// annotations. Each later step reads fields set by an earlier one.
        /// </summary>
        public void Execute(UIApplication app)
        {
            try
            {
                Console.WriteLine("Beginning level change");
                _doc = app.ActiveUIDocument.Document;
                DeserializeInput();
                LoadSourceView();
                LoadTargetLevel();
                LoadTargetNames();
                // Logged before any transaction starts, so the entry is sent even if a later step
                // throws.
                UsageLogEntry.SendLevelChangeLog(_targetLevel, _sourceView.GenLevel, _sourceView.Name, _doc.PathName);
                using Transaction createView = new Transaction(_doc);
                createView.Start("Create View on New Level");
                ViewPlan newSourceView = CreateView(_doc);

                // update names
                _sourceView.Name = _targetSourceViewName;
                newSourceView.Name = _targetNewViewName;
                createView.Commit();
                // Sheets are rescanned here. The view being checked is still the source view, and
                // it stays placed until its viewport is pointed at the new view below.
                if (IsViewPlacedOnSheet())
                {
                    var viewport = GetViewport();
                    var viewportOffsetHelper = new ViewportOffsetHelper(_doc, viewport);

                    // capture the original viewport top left corner location
                    var originalViewportTopLeft = viewport.GetBoxOutline().MinimumPoint;
                    using var swapViewOnSheetTransaction = new Transaction(_doc);
                    swapViewOnSheetTransaction.Start("Swap view on sheet");
                    // Positioning mode and the new ViewId are set in the same transaction, so the
                    // viewport is switched to the new view in one committed step.
                    viewport.ViewportPositioning = ViewportPositioning.DefinedPositions;
                    viewport.ViewId = newSourceView.Id;
                    swapViewOnSheetTransaction.Commit();
                    // Runs after the swap transaction is committed, so it works with the viewport
                    // already showing the new view.
                    viewportOffsetHelper.SetNewViewport(_doc, viewport);

                    // capture the new viewport top left corner location
                    using var moveViewportTransaction = new Transaction(_doc);
                    moveViewportTransaction.Start("Move Viewport");
                    var newViewportTopLeft = viewport.GetBoxOutline().MinimumPoint;

                    // determine the offset between the two
                    var displacement = originalViewportTopLeft - newViewportTopLeft;

                    // Restores the length captured in LoadSourceView, since the swap may have
                    // replaced it.
                    viewport.LabelLineLength = _labelLineLength;
                    viewport.LabelOffset = _labelOffset + displacement;
                    moveViewportTransaction.Commit();
                }
                // Runs after the view and sheet transactions are committed, and opens its own
                // transaction to copy annotations owned by the source view.
                CopyTagsAndAnnotations(newSourceView);
                // Switched only after all transactions are committed, because the active view
                // should not be changed while a transaction is open.
                app.ActiveUIDocument.ActiveView = newSourceView;
                var response = new ChangeLevelResponse
                {
                    Success = true,
                    Message = "Success"
                };
                // Output is assigned only on this success path.
                Output = JsonSerializer.Serialize(response);
            }
            finally
            {
                // Ready is set last, after Output is written, so a caller that polls Ready sees the
                // finished response, or nothing when a step throws.
                Ready = true;
            }
        }

        /// <summary>
        /// Must be called inside an open transaction. It creates a plan of the source view's type
        /// on the target level, then copies the scale, crop box, crop shape, crop flags and
        /// template from the snapshot and the source view.
        /// </summary>
        private ViewPlan CreateView(Document doc)
        {
            var sourceViewPlan = _sourceViewPlan;
            XYZ rightDirection = sourceViewPlan.RightDirection;
            var transformOrigin = sourceViewPlan.TransformOrigin;
            var newSourceView = ViewPlan.Create(_doc, _sourceView.GetTypeId(), _targetLevel.Id);
            // The temporary name keeps the new view from clashing with the source view's name
            // until Execute renames both.
            newSourceView.Name = sourceViewPlan.Name + "_temp";
            newSourceView.Scale = sourceViewPlan.Scale;
            if (sourceViewPlan.CropBoxIsSet)
            {
                newSourceView.CropBox = _sourceView.CropBox;
                newSourceView.CropBoxActive = true;

                // Rotate crop box if needed (taking into account right direction)
                if (!rightDirection.IsAlmostEqualTo(new XYZ(1, 0, 0)))
                {
                    // The rotation axis is vertical through the crop box midpoint. For example,
                    // Min (0, 0, 0) and Max (10, 4, 0) give a center of (5, 2, 0).
                    XYZ center = 0.5 * (newSourceView.CropBox.Max + newSourceView.CropBox.Min);
                    Line rotationAxis = Line.CreateBound(
                        center,
                        center + XYZ.BasisZ);

                    // The crop region is a separate element, so it is found by GetCropBox and then
                    // rotated and moved with ElementTransformUtils.
                    Element cropBox = GetCropBox(newSourceView, doc);
                    double radians = sourceViewPlan.GetViewRotation();
                    ElementTransformUtils.RotateElement(doc, cropBox.Id, rotationAxis, radians);
                    // MoveElement treats transformOrigin as a translation vector applied after the
                    // rotation.
                    ElementTransformUtils.MoveElement(doc, cropBox.Id, transformOrigin);
                }

                if (sourceViewPlan.CropRegionShapeIsSet)
                {
                    // A non-rectangular crop outline is applied after the rotation and move, so
                    // the shape replaces the rotated rectangle.
                    newSourceView.GetCropRegionShapeManager().SetCropShape(sourceViewPlan.CropShape());
                }
            }
            else
            {
                // When no crop box is set, the box is built from the snapshot's unbound extents so
                // the new view covers the same area.
                var bb = new BoundingBoxXYZ();
                bb.Max = sourceViewPlan.UnboundCropBoxMax();
                bb.Min = sourceViewPlan.UnboundCropBoxMin();
                newSourceView.CropBox = bb;
                newSourceView.CropBox.Enabled = sourceViewPlan.CropBoxEnabled;
                newSourceView.CropBoxActive = true;
            }

            // Whether the crop is on is set here so it applies after either branch has replaced the
            // crop box.
            newSourceView.CropBoxActive = sourceViewPlan.CropBoxEnabled;
            newSourceView.CropBoxVisible = sourceViewPlan.CropBoxVisible;
            newSourceView.AreAnalyticalModelCategoriesHidden = false;
            // The template is cleared first so ApplyViewTemplateParameters can copy the source
            // view's settings onto the new view. The source's template is then reassigned.
            newSourceView.ViewTemplateId = ElementId.InvalidElementId;
            newSourceView.ApplyViewTemplateParameters(_sourceView);
            newSourceView.ViewTemplateId = _sourceView.ViewTemplateId;
            return newSourceView;
        }
        
        /// <summary>
        /// Collects every element whose ID_PARAM equals the view's id. It returns the first one
        /// whose id differs from the view's own id, which is the element CreateView rotates as the
        /// crop box. The ids are compared through ToString.
        /// </summary>
        private Element GetCropBox(ViewPlan viewPlan, Document targetDoc)
        {
            // element parameter filter of element table with id = view id
            var filter = new ElementParameterFilter(
                new FilterElementIdRule(new ParameterValueProvider(
                        new ElementId(BuiltInParameter.ID_PARAM)),

                    new FilterNumericEquals(),
                    viewPlan.Id
                ));

            // find the crop box in the target level not with view id
            ElementId cropBoxId = new FilteredElementCollector(targetDoc)
                .WherePasses(filter)
                .ToElementIds().FirstOrDefault(eid => eid.ToString() !=
                                                      viewPlan.Id
                                                          .ToString());

            return targetDoc.GetElement(cropBoxId);
        }

        /// <summary>
        /// True when any ViewPlan of the same view type as the source view already has this exact
        /// name.
        /// </summary>
        private bool IsViewNameTaken(string name)
        {
            // Check if the view is taken on the target level
            var existingView = new FilteredElementCollector(_doc).OfClass(typeof(ViewPlan))
                .Cast<ViewPlan>()
                .Where(vp => vp.ViewType == _sourceView.ViewType && vp.Name == name)
                .DefaultIfEmpty(null).First();

            return existingView != null;
        }

        /// <summary>
        /// Example: a source view "Plan A" whose level has id 311 becomes "Plan A __311", and the
        /// new view takes "Plan A". LoadSourceView must run first.
        /// </summary>
        private void LoadTargetNames()
        {
            _targetNewViewName = _sourceView.Name;
            _targetSourceViewName = $"{_sourceView.Name} __{_sourceView.GenLevel.Id}";
        }

        /// <summary>
        /// The request carries the level id as a string. Any element that is not a Level, or no
        /// element at all, throws before any transaction starts.
        /// </summary>
        private void LoadTargetLevel()
        {
            var targetLevelElementId = ElementId.Parse(_beginChangeLevel.TargetLevelElementId);
            if (_doc.GetElement(targetLevelElementId) is Level targetLevel)
            {
                _targetLevel = targetLevel;
            }
            else
            {
                throw new Exception("Target level not found");
            }
        }

        /// <summary>
        /// Besides loading the view, this reads the viewport's label settings up front. After the
        /// swap the viewport shows the new view, so they can't be read then.
        /// </summary>
        private void LoadSourceView()
        {
            var viewElementId = ElementId.Parse(_beginChangeLevel.ViewElementId);
            if (_doc.GetElement(viewElementId) is View sourceView)
            {
                _sourceView = sourceView;
                _sourceViewPlan = new SourceViewPlan(sourceView);
                if (IsViewPlacedOnSheet())
                {
                    var viewport = GetViewport();
                    _labelLineLength = viewport.LabelLineLength;
                    _labelOffset = viewport.LabelOffset;
                }
            }
            else
            {
                throw new Exception("Source view not found");
            }
        }

        /// <summary>
        /// True only for floor, ceiling and engineering plans.
        /// </summary>
        private bool IsValidViewType()
        {
            var view = _sourceView;
            return view.ViewType == ViewType.FloorPlan
                   || view.ViewType == ViewType.CeilingPlan
                   || view.ViewType == ViewType.EngineeringPlan;
        }

        /// <summary>
        /// Scans every sheet and checks its placed views for the source view.
        /// </summary>
        private bool IsViewPlacedOnSheet()
        {
            return new FilteredElementCollector(_doc)
                .OfClass(typeof(ViewSheet))
                .Cast<ViewSheet>()
                .Any(vs => vs.GetAllPlacedViews().Contains(_sourceView.Id));
        }

        /// <summary>
        /// Uses First, so it throws when no sheet contains the source view.
        /// </summary>
        private ViewSheet GetViewSheet()
        {
            return new FilteredElementCollector(_doc)
                .OfClass(typeof(ViewSheet))
                .Cast<ViewSheet>()
                .First(vs => vs.GetAllPlacedViews().Contains(_sourceView.Id));
        }

        /// <summary>
        /// Uses First, so it throws when the source view has no viewport. Both callers check
        /// IsViewPlacedOnSheet before calling it.
        /// </summary>
        private Viewport GetViewport()
        {
            return new FilteredElementCollector(_doc)
                .OfClass(typeof(Viewport))
                .Cast<Viewport>()
                .First(vs => vs.ViewId == _sourceView.Id);
        }


        private void CopyTagsAndAnnotations(ViewPlan newView)
        {
            // Named categories are mixed with numeric casts, and each one gets its own collector
            // query.
            var categoriesEnabled = new List<BuiltInCategory>()
            {
                (BuiltInCategory)(-2005029),
                BuiltInCategory.OST_GenericAnnotation,
                BuiltInCategory.OST_TextNotes,
                BuiltInCategory.OST_Dimensions,
                BuiltInCategory.OST_RevisionClouds,
                (BuiltInCategory)(-2009064),
                (BuiltInCategory)(-2009063),
                (BuiltInCategory)(-2009061),
                (BuiltInCategory)(-2009059),
                (BuiltInCategory)(-2009058),
                (BuiltInCategory)(-2009057),
                (BuiltInCategory)(-2009056),
                (BuiltInCategory)(-2009055),
                (BuiltInCategory)(-2009040),
                (BuiltInCategory)(-2009023),
                (BuiltInCategory)(-2009022),
                (BuiltInCategory)(-2009021),
                (BuiltInCategory)(-2009020),
                (BuiltInCategory)(-2009011),
                (BuiltInCategory)(-2008236),
                (BuiltInCategory)(-2008235),
                (BuiltInCategory)(-2008233),
                (BuiltInCategory)(-2008229),
                (BuiltInCategory)(-2008213),
                (BuiltInCategory)(-2008209),
                (BuiltInCategory)(-2008204),
                (BuiltInCategory)(-2008194),
                (BuiltInCategory)(-2008155),
                (BuiltInCategory)(-2008154),
                (BuiltInCategory)(-2008153),
                (BuiltInCategory)(-2008133),
                (BuiltInCategory)(-2008131),
                (BuiltInCategory)(-2008129),
                (BuiltInCategory)(-2008127),
                (BuiltInCategory)(-2008115),
                (BuiltInCategory)(-2008100),
                (BuiltInCategory)(-2008088),
                (BuiltInCategory)(-2008086),
                (BuiltInCategory)(-2008084),
                (BuiltInCategory)(-2008082),
                (BuiltInCategory)(-2008080),
                (BuiltInCategory)(-2008078),
                (BuiltInCategory)(-2008076),
                (BuiltInCategory)(-2008061),
                (BuiltInCategory)(-2008060),
                (BuiltInCategory)(-2008056),
                (BuiltInCategory)(-2008048),
                (BuiltInCategory)(-2008047),
                (BuiltInCategory)(-2008017),
                (BuiltInCategory)(-2008014),
                (BuiltInCategory)(-2008004),
                (BuiltInCategory)(-2008003),
                (BuiltInCategory)(-2006282),
                (BuiltInCategory)(-2006281),
                (BuiltInCategory)(-2006279),
                (BuiltInCategory)(-2006278),
                (BuiltInCategory)(-2006276),
                (BuiltInCategory)(-2006273),
                (BuiltInCategory)(-2006266),
                (BuiltInCategory)(-2006264),
                (BuiltInCategory)(-2006243),
                (BuiltInCategory)(-2006230),
                (BuiltInCategory)(-2006226),
                (BuiltInCategory)(-2006222),
                (BuiltInCategory)(-2006220),
                (BuiltInCategory)(-2006211),
                (BuiltInCategory)(-2006210),
                (BuiltInCategory)(-2006209),
                (BuiltInCategory)(-2006208),
                (BuiltInCategory)(-2006178),
                (BuiltInCategory)(-2006177),
                (BuiltInCategory)(-2006176),
                (BuiltInCategory)(-2006175),
                (BuiltInCategory)(-2006174),
                (BuiltInCategory)(-2006173),
                (BuiltInCategory)(-2006172),
                (BuiltInCategory)(-2006171),
                (BuiltInCategory)(-2006170),
                (BuiltInCategory)(-2006080),
                (BuiltInCategory)(-2005255),
                (BuiltInCategory)(-2005254),
                (BuiltInCategory)(-2005253),
                (BuiltInCategory)(-2005252),
                (BuiltInCategory)(-2005251),
                (BuiltInCategory)(-2005250),
                (BuiltInCategory)(-2005130),
                (BuiltInCategory)(-2005032),
                (BuiltInCategory)(-2005031),
                (BuiltInCategory)(-2005030),
                (BuiltInCategory)(-2005028),
                (BuiltInCategory)(-2005027),
                (BuiltInCategory)(-2005026),
                (BuiltInCategory)(-2005025),
                (BuiltInCategory)(-2005024),
                (BuiltInCategory)(-2005023),
                (BuiltInCategory)(-2005022),
                (BuiltInCategory)(-2005021),
                (BuiltInCategory)(-2005020),
                (BuiltInCategory)(-2005019),
                (BuiltInCategory)(-2005018),
                (BuiltInCategory)(-2005017),
                (BuiltInCategory)(-2005016),
                (BuiltInCategory)(-2005015),
                (BuiltInCategory)(-2005014),
                (BuiltInCategory)(-2005013),
                (BuiltInCategory)(-2005012),
                (BuiltInCategory)(-2005011),
                (BuiltInCategory)(-2005010),
                (BuiltInCategory)(-2005009),
                (BuiltInCategory)(-2005008),
                (BuiltInCategory)(-2005007),
                (BuiltInCategory)(-2005006),
                (BuiltInCategory)(-2005004),
                (BuiltInCategory)(-2005003),
                (BuiltInCategory)(-2005002),
                (BuiltInCategory)(-2005001),
                (BuiltInCategory)(-2003410),
                (BuiltInCategory)(-2003405),
                (BuiltInCategory)(-2001355),
                (BuiltInCategory)(-2001269),
                (BuiltInCategory)(-2001267),
                (BuiltInCategory)(-2001221),
                (BuiltInCategory)(-2001094),
                (BuiltInCategory)(-2001078),
                (BuiltInCategory)(-2001074),
                (BuiltInCategory)(-2001073),
                (BuiltInCategory)(-2001072),
                (BuiltInCategory)(-2001071),
                (BuiltInCategory)(-2001070),
                (BuiltInCategory)(-2001069),
                (BuiltInCategory)(-2001068),
                (BuiltInCategory)(-2001067),
                (BuiltInCategory)(-2001066),
                (BuiltInCategory)(-2001065),
                (BuiltInCategory)(-2001064),
                (BuiltInCategory)(-2001063),
                (BuiltInCategory)(-2001062),
                (BuiltInCategory)(-2001061),
                (BuiltInCategory)(-2001057),
                (BuiltInCategory)(-2001054),
                (BuiltInCategory)(-2001051),
                (BuiltInCategory)(-2001048),
                (BuiltInCategory)(-2001045),
                (BuiltInCategory)(-2001042),
                (BuiltInCategory)(-2001038),
                (BuiltInCategory)(-2001015),
                (BuiltInCategory)(-2001007),
                (BuiltInCategory)(-2000986),
                (BuiltInCategory)(-2000943),
                (BuiltInCategory)(-2000942),
                (BuiltInCategory)(-2000941),
                (BuiltInCategory)(-2000940),
                (BuiltInCategory)(-2000917),
                (BuiltInCategory)(-2000834),
                BuiltInCategory.OST_AreaTags,
                BuiltInCategory.OST_RoomTags,
                BuiltInCategory.OST_DoorTags,
                BuiltInCategory.OST_WindowTags,
                (BuiltInCategory)(-2000270),
                (BuiltInCategory)(-2000268),
                (BuiltInCategory)(-2000266),
                (BuiltInCategory)(-2000133)
            };
            Console.WriteLine($"Checking for tags in {categoriesEnabled.Count} categories");
            var elementsToCopy = new List<Element>();
            foreach (var category in categoriesEnabled)
            {
                // Keeps only elements whose owner view is the source view, so model elements and
                // annotations from other views are left out. A category with no matches adds
                // nothing.
                var elements = new FilteredElementCollector(_doc)
                    .OfCategory(category)
                    .Cast<Element>()
                    .Where(e => e.OwnerViewId == _sourceView.Id)
                    .ToList();
                elementsToCopy.AddRange(elements);
            }
            Console.WriteLine($"Found {elementsToCopy.Count} tags to attempt to copy.");
            // Returning here skips opening a transaction and calling CopyElements with an empty
            // list.
            if (elementsToCopy.Count == 0)
            {
                return;
            }

            // Copy the tags
            var elementIds = elementsToCopy.Select(e => e.Id).ToList();
                
            using var tagsTransaction = new Transaction(_doc);
            tagsTransaction.Start("Copy Tags and Annotations");
            // A null transform copies the elements view to view at the same model positions, using
            // default paste options.
            ElementTransformUtils.CopyElements(
                _sourceView,
                elementIds,
                newView,
                null,
                new CopyPasteOptions());
            tagsTransaction.Commit();
        }

        /// <summary>
        /// Returns RouteName as the handler's name.
        /// </summary>
        public string GetName()
        {
            return RouteName;
        }

        /// <summary>
        /// Assigned in the constructor.
        /// </summary>
        public ExternalEvent ExternalEventInstance { get; set; }
        /// <summary>
        /// Set in Execute's finally block, after Output on the success path.
        /// </summary>
        public bool Ready { get; set; }

        public string ResourceId { get; set; }
    }
}
