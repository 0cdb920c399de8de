/*
 * Decides whether the Change Associated Level button is enabled. All three checks must pass, in
 * order: the base class's ActiveDocument check, a license entry for ComponentName marked
 * authorized, and an active view whose type is a floor, ceiling or engineering plan. Any exception
 * while reading the active view counts as unavailable.
 */
using GaltaTo.Toolbar.Interfaces;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Linq;

namespace GaltaTo.Toolbar.Components.ChangeAssociatedLevel.Buttons;
public class ChangeAssociatedLevelAvailability : AvailabilityBase, IExternalCommandAvailability, IComponentIsAuthorized
{
    public string ComponentName { get; set; } = "Change Associated Level";

    public bool ComponentIsAuthorized()
    {
        // One entry with a matching name and Authorized true is enough; no entry, or only entries
        // with Authorized false, gives false.
        return Toolbar.LicenseService.AuthorizedComponents.Any(x => x.ComponentName == ComponentName && x.Authorized);
    }

    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
        // Check if active document
        if (!ActiveDocument(applicationData))
        {
            return false;
        }

        if (!ComponentIsAuthorized())
        {
            return false;
        }

        // Check if active view is a floor plan, ceiling plan, or structural plan
        try
        {
            // Other view types, such as area plans, sections or 3D views, disable the button.
            if (applicationData.ActiveUIDocument.ActiveView.ViewType is not (ViewType.FloorPlan or ViewType.CeilingPlan or ViewType.EngineeringPlan))
            {
                return false;
            }
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }
}
