/*
 * Runs as a manual-transaction external command whose only job is to start the separate client app
 * with the "RefactorNames" root component. The returned process is kept in Toolbar.ClientProcess,
 * and the refactor work then reaches Revit through the router's event handlers.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GaltaTo.Toolbar.Helpers;
using GaltaTo.Toolbar.Interfaces;

namespace GaltaTo.Toolbar.Components.RefactorNames.Buttons;

[Transaction(TransactionMode.Manual)]
public class RefactorNamesCommand : IExternalCommand, IClientWindow
{

    public string WindowRootComponentName { get; } = "RefactorNames";

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        LaunchClientApp();
        // Succeeded is returned whenever LaunchClientApp returns without throwing.
        return Result.Succeeded;
    }

    public void LaunchClientApp()
    {
        Toolbar.ClientProcess = RevitHelpers.LaunchClientApp(WindowRootComponentName, Toolbar.AppFilePath);
    }
}
