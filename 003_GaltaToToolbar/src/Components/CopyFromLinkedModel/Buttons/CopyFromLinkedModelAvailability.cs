/*
 * Decides whether the Copy From Linked Model button is enabled. Checks run from cheapest to
 * costliest: the license entry first, then ActiveProjectSetup from the base class, then an open
 * document, and finally loading the document's linked Revit models.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GaltaTo.Shared.Models;
using GaltaTo.Toolbar.Helpers;
using GaltaTo.Toolbar.Interfaces;
using System.Linq;

namespace GaltaTo.Toolbar.Components.CopyFromLinkedModel.Buttons;

public class CopyFromLinkedModelAvailability : AvailabilityBase, IExternalCommandAvailability, IComponentIsAuthorized
{
    /// <summary>
    /// License entries are matched by exact, case-sensitive string equality, so this text must
    /// equal the licensed component name character for character.
    /// </summary>
    public string ComponentName { get; set; } = "Copy From Linked Model";

    public bool ComponentIsAuthorized()
    {
        return Toolbar.LicenseService.AuthorizedComponents
            .Any(x => x.ComponentName == ComponentName && x.Authorized);
    }

    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
        if (!ComponentIsAuthorized()) return false; 
        
        if (ActiveProjectSetup()) return false;

        if (applicationData.ActiveUIDocument == null) return false;
        
        // At least one linked model is needed, since there is nothing to copy from otherwise.
        return RevitHelpers.LoadLinkedRevitModels(applicationData.ActiveUIDocument.Document).Any();
    }
}
