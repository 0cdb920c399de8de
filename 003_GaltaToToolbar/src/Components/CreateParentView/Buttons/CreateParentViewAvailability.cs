/*
 * Decides whether the Create Parent View button is enabled. It requires an active document and a
 * license entry marked authorized for this component's name.
 */
using GaltaTo.Toolbar.Interfaces;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GaltaTo.Toolbar.Components.Router;

namespace GaltaTo.Toolbar.Components.CreateParentView.Buttons;

public class CreateParentViewAvailability : AvailabilityBase, IExternalCommandAvailability, IComponentIsAuthorized
{

    public string ComponentName { get; set; } = "Create Parent View";

    public bool ComponentIsAuthorized()
    {
        // A match needs both the name and the Authorized flag, so a name absent from the license
        // list reads as unauthorized.
        return Toolbar.LicenseService.AuthorizedComponents.Any(x => x.ComponentName == ComponentName && x.Authorized);
    }

    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
        // need an active doc
        if (!ActiveDocument(applicationData))
        {
            return false;
        }

        // need to be an authorized user
        if (!ComponentIsAuthorized())
        {
            return false;
        }

        return true;
    }
}
