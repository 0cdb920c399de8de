/*
 * Reports the license command as always available, even with no document open or no authorized
 * components.
 */
using GaltaTo.Shared.Models;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace GaltaTo.Toolbar.Components.License.Buttons;

public class LicenseAvailability : IExternalCommandAvailability
{
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
        return true;
    }
}
