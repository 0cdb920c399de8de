/*
 * Enables the Project Setup button only when the component is authorized, no setup is marked
 * active by the base class and a UI document is open.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GaltaTo.Shared.Models;
using GaltaTo.Toolbar.Interfaces;

namespace GaltaTo.Toolbar.Components.ProjectSetup.Buttons
{
    public class ProjectSetupAvailability : AvailabilityBase, IExternalCommandAvailability, IComponentIsAuthorized
    {
        public string ComponentName { get; set; } = "Project Setup";

        public bool ComponentIsAuthorized()
        {
            return ((Toolbar.LicenseService.AuthorizedComponents.Any(x => x.ComponentName == ComponentName && x.Authorized)));
        }
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
             // Checks run in order: license first, then ActiveProjectSetup(), which disables the
             // button while it returns true, then the open document; the first failing check
             // returns false.
             if (!ComponentIsAuthorized()) { return false; }
             if (ActiveProjectSetup()) { return false; }
             if (applicationData.ActiveUIDocument == null) { return false; }
            return true;
        }
    }
}
