/*
 * License button: opens the external client window rooted at the LicenseMain component and keeps
 * its process in the shared Toolbar.ClientProcess. No Revit document is read or changed.
 */
using System.Windows;
using GaltaTo.Toolbar.Helpers;
using GaltaTo.Toolbar.Interfaces;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace GaltaTo.Toolbar.Components.License.Buttons;

[Transaction(TransactionMode.Manual)]
public class LicenseCommand : IExternalCommand, IClientWindow
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        LaunchClientApp();
        
        return Result.Succeeded;
    }

    public string WindowRootComponentName { get; } = "LicenseMain";
    public void LaunchClientApp()
    {
        // Replaces any process reference held from an earlier launch.
        Toolbar.ClientProcess = RevitHelpers.LaunchClientApp(WindowRootComponentName, Toolbar.AppFilePath);
    }
}
