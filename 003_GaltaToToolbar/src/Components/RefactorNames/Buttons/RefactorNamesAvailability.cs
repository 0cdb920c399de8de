/*
 * Decides whether the Refactor Names button is enabled. Three conditions must all hold: a license
 * entry authorizes a component with exactly this ComponentName, the inherited ActiveProjectSetup
 * check reports no active setup, and Revit has an open UI document.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GaltaTo.Shared.Models;
using GaltaTo.Toolbar.Helpers;
using GaltaTo.Toolbar.Interfaces;
using System.Linq;


namespace GaltaTo.Toolbar.Components.RefactorNames.Buttons;

public class RefactorNamesAvailability : AvailabilityBase, IExternalCommandAvailability, IComponentIsAuthorized
{
    public string ComponentName { get; set; } = "Refactor Names";

    public bool ComponentIsAuthorized()
    {
        // The match is on exact name text, so changing ComponentName disables the button unless
        // the license entry's name changes with it.
        return Toolbar.LicenseService.AuthorizedComponents
            .Any(x => x.ComponentName == ComponentName && x.Authorized);
    }

    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
        if (!ComponentIsAuthorized())
        {
            return false;
        }

        if (ActiveProjectSetup())
        {
            return false;
        }

        // This null check comes after the license and setup checks, so those two run even when no
        // document is open.
        if (applicationData.ActiveUIDocument == null)
            return false;

        return true;
    }
}
