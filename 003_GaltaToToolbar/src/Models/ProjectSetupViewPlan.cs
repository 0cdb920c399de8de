using System.Linq;
using Autodesk.Revit.DB;
using GaltaTo.Toolbar.Helpers;

namespace GaltaTo.Toolbar.Models
{
    /// <summary>
    /// One plan to make from a source plan: its view family type, its kind, the detail number of
    /// its viewport and whether that viewport hides its title.
    /// </summary>
    public class ProjectSetupViewPlan
    {
        public string PlanTypeId { get; set; }
        public ViewPlanTypes ViewPlanType { get; set; }
        public string DetailNumber { get; set; }
        public bool HideViweportTitle { get; set; }

        /// <summary>
        /// Makes the plan in targetDoc and places it on the sheet's new sheet where the source
        /// viewport stood relative to its titleblock. It needs an open transaction, the sheet
        /// created, and the level and viewport type maps of the instance loaded.
        /// </summary>
        public string Create(SourceViewPlan sourceViewPlan, ProjectSetupSheet sheet, Document targetDoc, bool copyFromLinkedModel, ProjectSetupInstance instance)
        {
            // A dependent source view becomes a dependent of the trade's parent plan, which takes
            // the level, type, template and scale; any other source view gets a plan of its own.
            var viewPlan = sourceViewPlan.ParentView == null
                ? CreatePlan(sourceViewPlan, sheet, targetDoc, instance)
                : targetDoc.GetElement(GetParentPlan(sourceViewPlan.ParentView.ParentViewPlan, sheet, targetDoc, copyFromLinkedModel, instance).Duplicate(ViewDuplicateOption.AsDependent)) as ViewPlan;
            viewPlan.Name = PlanName(sourceViewPlan, sheet, copyFromLinkedModel);

            if (sourceViewPlan.CropBoxIsSet)
            {
                // The crop box was captured in its own coordinates, as the new plan takes it.
                viewPlan.CropBox = new BoundingBoxXYZ
                {
                    Max = sourceViewPlan.CropBoxMax,
                    Min = sourceViewPlan.CropBoxMin,
                };
                viewPlan.CropBoxActive = true;
                // A rotated source's crop element is turned about a vertical axis through the crop
                // centre by the source's rotation, then moved by the source crop transform's origin.
                if (sourceViewPlan.IsRotated)
                {
                    var center = 0.5 * (viewPlan.CropBox.Max + viewPlan.CropBox.Min);
                    var cropBoxId = GetCropBoxId(viewPlan, targetDoc);
                    ElementTransformUtils.RotateElement(targetDoc, cropBoxId, Line.CreateBound(center, center + XYZ.BasisZ), sourceViewPlan.GetViewRotation());
                    ElementTransformUtils.MoveElement(targetDoc, cropBoxId, sourceViewPlan.TransformOrigin);
                }
                if (sourceViewPlan.CropRegionShapeIsSet)
                {
                    viewPlan.GetCropRegionShapeManager().SetCropShape(sourceViewPlan.CropShape());
                }
            }
            else
            {
                // Without an active source crop, the crop takes the source's unbound extents, and
                // whether it crops follows the source below.
                viewPlan.CropBox = new BoundingBoxXYZ
                {
                    Max = sourceViewPlan.UnboundCropBoxMax(),
                    Min = sourceViewPlan.UnboundCropBoxMin(),
                };
                viewPlan.CropBoxActive = true;
            }
            viewPlan.CropBoxActive = sourceViewPlan.CropBoxEnabled;
            viewPlan.CropBoxVisible = sourceViewPlan.CropBoxVisible;
            viewPlan.get_Parameter(BuiltInParameter.VIEW_DESCRIPTION).Set(sourceViewPlan.TitleOnSheet);

            // The new sheet's titleblock sits at the origin, so SheetShift, the negated source
            // titleblock location, moves the source centre onto it.
            var viewport = Viewport.Create(targetDoc, ElementId.Parse(sheet.ViewSheetId), viewPlan.Id, sourceViewPlan.ViewportCenter + sourceViewPlan.SheetShift);
            var viewportTypeId = HideViweportTitle
                ? instance.GetBlankViewportTitleElementType()
                : ElementId.Parse(instance.ViewportTitleFamilyMaps.First(m => m.SourceFamilyId == sourceViewPlan.ViewportTypeId).TargetFamilyId);
            viewport.ChangeTypeId(viewportTypeId);
            viewport.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER).Set(DetailNumber);

            return viewPlan.Name;
        }

        /// <summary>
        /// A copy keeps the source name; a trade plan takes the trade name in front.
        /// </summary>
        private static string PlanName(SourceViewPlan sourceViewPlan, ProjectSetupSheet sheet, bool copyFromLinkedModel)
        {
            return copyFromLinkedModel
                ? sourceViewPlan.Name
                : RevitHelpers.RenameSheetOrView(sourceViewPlan.Name, sheet.TradeName);
        }

        /// <summary>
        /// Makes the plan on the mapped level with this plan's type, the source scale and the
        /// sheet's template for this kind of plan.
        /// </summary>
        private ViewPlan CreatePlan(SourceViewPlan sourceViewPlan, ProjectSetupSheet sheet, Document targetDoc, ProjectSetupInstance instance)
        {
            // An internal run keeps the source level; a linked run uses the level copied by name.
            var levelId = instance.IsInternal
                ? sourceViewPlan.LevelId
                : instance.LevelMaps.First(lm => lm.SourceLevelId == sourceViewPlan.LevelId).TargetLevelId;

            var viewPlan = ViewPlan.Create(targetDoc, ElementId.Parse(PlanTypeId), ElementId.Parse(levelId));
            viewPlan.Scale = sourceViewPlan.Scale;

            // Templates are stored by name; a name with no template in targetDoc, such as
            // "<None>", leaves the plan without one.
            var templateName = ViewPlanType switch
            {
                ViewPlanTypes.FloorPlan => sheet.FloorPlanViewTemplate,
                ViewPlanTypes.ReflectedCeilingPlan => sheet.ReflectedCeilingPlanViewTemplate,
                ViewPlanTypes.StructuralPlan => sheet.StructuralPlanViewTemplate,
                _ => sheet.AreaPlanViewTemplate
            };
            var template = new FilteredElementCollector(targetDoc).OfClass(typeof(View)).Cast<View>()
                .FirstOrDefault(v => v.IsTemplate && v.Name == templateName);
            if (template != null)
            {
                viewPlan.ViewTemplateId = template.Id;
            }

            return viewPlan;
        }

        /// <summary>
        /// The trade's parent plan of a source parent view is made once per source parent, trade
        /// and plan type, cropped to the parent's crop box as captured (in model coordinates),
        /// and found again in MappedParentViews for the parent's other dependents.
        /// </summary>
        private ViewPlan GetParentPlan(SourceViewPlan sourceParent, ProjectSetupSheet sheet, Document targetDoc, bool copyFromLinkedModel, ProjectSetupInstance instance)
        {
            var map = instance.MappedParentViews.FirstOrDefault(m => m.IsCreated && m.SourceElementId == sourceParent.ElementId && m.TradeName == sheet.TradeName && m.ViewPlanType == ViewPlanType);
            if (map != null)
            {
                return targetDoc.GetElement(ElementId.Parse(map.TargetElementId)) as ViewPlan;
            }

            var parentPlan = CreatePlan(sourceParent, sheet, targetDoc, instance);
            parentPlan.Name = PlanName(sourceParent, sheet, copyFromLinkedModel);
            parentPlan.CropBox = new BoundingBoxXYZ
            {
                Max = sourceParent.CropBoxMax,
                Min = sourceParent.CropBoxMin,
            };
            parentPlan.CropBoxActive = sourceParent.CropBoxIsSet;
            instance.MappedParentViews.Add(new ParentViewMap
            {
                SourceElementId = sourceParent.ElementId,
                TargetElementId = parentPlan.Id.ToString(),
                TradeName = sheet.TradeName,
                Abbreviation = sheet.Abbreviation,
                ViewPlanType = ViewPlanType,
                LevelName = sourceParent.LevelName,
                ViewScale = parentPlan.Scale,
            });
            return parentPlan;
        }

        /// <summary>
        /// The view and its crop element both have the view's id as ID_PARAM; the other match is
        /// the crop element.
        /// </summary>
        private static ElementId GetCropBoxId(ViewPlan viewPlan, Document targetDoc)
        {
            var filter = new ElementParameterFilter(new FilterElementIdRule(
                new ParameterValueProvider(new ElementId(BuiltInParameter.ID_PARAM)), new FilterNumericEquals(), viewPlan.Id));
            return new FilteredElementCollector(targetDoc).WherePasses(filter).ToElementIds()
                .First(eid => eid.ToString() != viewPlan.Id.ToString());
        }
    }
}
