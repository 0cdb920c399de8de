/*
 * Lists the active Revit document's floor, ceiling and area plan views that have a level and are
 * neither dependents nor parents of dependents, and serializes them to JSON with each view's sheet
 * placement. The handler creates its own ExternalEvent when constructed. When Revit runs Execute,
 * the JSON goes to Output and Ready is raised, so a caller raises the event, waits for Ready, then
 * reads Output.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Text.Json;
using GaltaTo.Toolbar.Components.Router;
using GaltaTo.Shared.Models.ParentViews;

namespace GaltaTo.Toolbar.Components.CreateParentView.EventHandlers
{
    public class GetAvailableChildSheetsEventHandler : IWrappedExternalEvent, IExternalEventHandler
    {
        public string RouteName { get; set; } = "GetAvailableChildSheets";

        public string Output { get; set; } = string.Empty;

        public GetAvailableChildSheetsEventHandler()
        {
            // Passing this registers the handler, so raising ExternalEventInstance makes Revit
            // call Execute in a valid API context.
            ExternalEventInstance = ExternalEvent.Create(this);
        }
        public void Execute(UIApplication app)
        {
            try
            {
                Document doc = app.ActiveUIDocument.Document;
                List<ViewType> validViewTypes = new(){
                    ViewType.FloorPlan, // view type plan
                    ViewType.CeilingPlan, // ceiling plan
                    ViewType.AreaPlan, // area plan
                };
                // Requiring GenLevel lets the item builder read GenLevel.Name and Id without null
                // checks. The last two filters drop views that are dependents and views that
                // already have dependents.
                List<ViewPlan> possibleParentViews = new FilteredElementCollector(doc)
                    .OfClass(typeof(ViewPlan))
                    .Cast<ViewPlan>()
                    .Where(v => v.GenLevel != null)
                    .Where(v => validViewTypes.Contains(v.ViewType))
                    .Where(v => v.GetPrimaryViewId() == ElementId.InvalidElementId) // Only main/primary views
                    .Where(v => v.GetDependentViewIds().Count == 0) // Only main/primary views
                    .ToList();
                List<ViewSheet> sheetCollection = new FilteredElementCollector(doc)
                    .OfClass(typeof(ViewSheet))
                    .Cast<ViewSheet>()
                    .ToList();
                List<SearchResultItem> response = [];
                foreach (ViewPlan view in possibleParentViews)
                {
                    // DefaultIfEmpty().First() yields null when no sheet holds the view, and
                    // otherwise the first matching sheet. Every view scans every sheet, so the
                    // cost grows as views times sheets.
                    ViewSheet? viewSheet = sheetCollection.Where(s => s.GetAllPlacedViews().Contains(view.Id)).DefaultIfEmpty().First();
                    // PlacedOnSheet starts false, and the sheet fields stay unset until a sheet is
                    // found below.
                    SearchResultItem resultItem = new()
                    {
                        ViewName = view.Name,
                        AssociatedLevelName = view.GenLevel.Name,
                        PlacedOnSheet = false,
                        ViewType = view.ViewType.ToString(),
                        ViewScale = view.Scale,
                        LevelId = view.GenLevel.Id.ToString(),
                        Id = view.Id.ToString()
                    };
                    if (viewSheet != null)
                    {
                        resultItem.PlacedOnSheet = true;
                        resultItem.SheetNumber = viewSheet.SheetNumber;
                        resultItem.SheetName = viewSheet.Name;
                    }
                    response.Add(resultItem);
                }
                SearchResultResponse searchResultResponse = new SearchResultResponse
                {
                    Items = response
                };
                // Output is replaced only when the whole run succeeds. A throw leaves the previous
                // value in place.
                Output = JsonSerializer.Serialize(searchResultResponse);
            }
            finally
            {
                // Ready is set after Output holds the full JSON, so a reader checking Ready never sees
                // a partial result; a run that throws is answered with nothing.
                Ready = true;
            }
        }

        /// <summary>
        /// Revit asks for this name through IExternalEventHandler, and it answers with RouteName.
        /// </summary>
        public string GetName()
        {
            return RouteName;
        }

        public ExternalEvent ExternalEventInstance { get; set; }
        public bool Ready { get; set; }
        public string ResourceId { get; set; }
        public string Input { get; set; }
    }
}
