/*
 * Revit command that only starts the external client app for the CopyFromLinkedModel window. It
 * records the started process in Toolbar.ClientProcess and reports success without changing the
 * Revit document itself.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GaltaTo.Toolbar.Helpers;
using GaltaTo.Toolbar.Interfaces;

namespace GaltaTo.Toolbar.Components.CopyFromLinkedModel.Buttons;

[Transaction(TransactionMode.Manual)]
public class CopyFromLinkedModelCommand : IExternalCommand, IClientWindow
{
    public string WindowRootComponentName { get; } = "CopyFromLinkedModel";

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        LaunchClientApp();
        return Result.Succeeded;
    }

    public void LaunchClientApp()
    {
        // Each launch overwrites the stored ClientProcess reference, so only the latest process
        // stays reachable from it.
        Toolbar.ClientProcess = RevitHelpers.LaunchClientApp(WindowRootComponentName, Toolbar.AppFilePath);
    }
}
