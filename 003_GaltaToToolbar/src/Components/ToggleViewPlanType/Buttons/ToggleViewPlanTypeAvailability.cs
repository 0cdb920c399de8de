/*
 * Decides whether the Toggle View Plan Type command is enabled. It requires an open document and
 * an authorized license entry for this component. The active view must be a floor or ceiling plan,
 * and its name must not end in __RC or __FL. The checks run in that order, and the first failure
 * returns false.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using GaltaTo.Shared.Models;
using GaltaTo.Toolbar.Interfaces;
using Autodesk.Revit.DB;

using Autodesk.Revit.UI;
using static GaltaTo.Toolbar.Toolbar;

namespace GaltaTo.Toolbar.Components.ToggleViewPlanType.Buttons;

public class ToggleViewPlanTypeAvailability : AvailabilityBase, IExternalCommandAvailability, IComponentIsAuthorized
{
    public string ComponentName { get; set; } = "Toggle View Plan Type";

    public bool ComponentIsAuthorized()
    {
        // True only if some license entry has exactly this component name and is marked
        // authorized; an empty list of entries gives false.
        return LicenseService.AuthorizedComponents.Any(
            x => x.ComponentName == ComponentName && x.Authorized
        );
    }

    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
        if (!ActiveDocument(applicationData))
        {
            return false;
        }

        if (!ComponentIsAuthorized())
        {
            return false;
        }

        // Reading the active view and its type can throw; any exception disables the command
        // instead of propagating to Revit.
        try
        {
            if (applicationData.ActiveUIDocument.ActiveView.ViewType != ViewType.FloorPlan &&
                applicationData.ActiveUIDocument.ActiveView.ViewType != ViewType.CeilingPlan)
            {
                return false;
            }
        }
        catch (Exception)
        {
            return false;
        }

        // Check if the view name is mangled or not
        var activeViewName = applicationData.ActiveUIDocument.ActiveView.Name;

        bool NameIsMangled()
        {
            // The $ anchors each alternative to the end of the name, so only a trailing suffix
            // counts: "Level 1__RC" matches, "Level__RC 1" does not.
            return Regex.Match(activeViewName, @"(__RC$|__FL$)")
                .Success;
        }

        if (NameIsMangled())
        {
            return false;
        }

        return true;
    }
}
