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
            // An internal run keeps the source level; a linked run uses the level copied by name.
            var levelId = instance.IsInternal
                ? sourceViewPlan.LevelId
                : instance.LevelMaps.First(lm => lm.SourceLevelId == sourceViewPlan.LevelId).TargetLevelId;

            var viewPlan = ViewPlan.Create(targetDoc, ElementId.Parse(PlanTypeId), ElementId.Parse(levelId));
            // A copy keeps the source name; a trade plan takes the trade name in front.
            viewPlan.Name = copyFromLinkedModel
                ? sourceViewPlan.Name
                : RevitHelpers.RenameSheetOrView(sourceViewPlan.Name, sheet.TradeName);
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

            if (sourceViewPlan.CropBoxIsSet)
            {
                // The crop box was captured in its own coordinates, as the new plan takes it.
                viewPlan.CropBox = new BoundingBoxXYZ
                {
                    Max = sourceViewPlan.CropBoxMax,
                    Min = sourceViewPlan.CropBoxMin,
                };
                viewPlan.CropBoxActive = true;
                if (sourceViewPlan.CropRegionShapeIsSet)
                {
                    viewPlan.GetCropRegionShapeManager().SetCropShape(sourceViewPlan.CropShape());
                }
            }
            viewPlan.CropBox.Enabled = sourceViewPlan.CropBoxEnabled;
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
    }
}
