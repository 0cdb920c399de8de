/*
 * Enables the Copy Titleblocks button only when a document is active and the license lists this
 * component as authorized.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GaltaTo.Shared.Models;

namespace GaltaTo.Toolbar.Components.ImportTitleblocks.Buttons
{
    public class ImportTitleblocksAvailability : AvailabilityBase, IExternalCommandAvailability
    {
        public string ComponentName { get; set; } = "Copy Titleblocks";

        public bool ComponentIsAuthorized()
        {
            // Matches the exact name "Copy Titleblocks" with Authorized true; an empty or unloaded
            // component list gives false.
            return Toolbar.LicenseService.AuthorizedComponents.Any(x => x.ComponentName == ComponentName && x.Authorized);
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
             // The document check runs before the license lookup.
             if (!ActiveDocument(applicationData)) { return false; }
             if (!ComponentIsAuthorized()) {  return false; }
            return true;
        }
    }
}
