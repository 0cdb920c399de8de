/*
 * Runs when the Create Parent View button is clicked. It launches the client window for the
 * CreateParentViewMain component and stores the resulting process on Toolbar.
 */
using GaltaTo.Toolbar.Interfaces;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GaltaTo.Toolbar.Helpers;

namespace GaltaTo.Toolbar.Components.CreateParentView.Buttons;

[Transaction(TransactionMode.Manual)]
public class CreateParentViewCommand : IExternalCommand, IClientWindow
{
    public string WindowRootComponentName { get; } = "CreateParentViewMain";

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        LaunchClientApp();

        return Result.Succeeded;
    }

    public void LaunchClientApp()
    {
        // The process is stored on Toolbar.ClientProcess, so a later launch replaces the earlier
        // reference.
        Toolbar.ClientProcess =
            RevitHelpers.LaunchClientApp(WindowRootComponentName, Toolbar.AppFilePath);
    }
}
