/*
 * Revit command that starts the external client app for the ChangeAssociatedLevel window and
 * stores the returned process on Toolbar.ClientProcess.
 */
using GaltaTo.Toolbar.Helpers;
using GaltaTo.Toolbar.Interfaces;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;

namespace GaltaTo.Toolbar.Components.ChangeAssociatedLevel.Buttons;
/// <summary>
/// With Manual mode Revit opens no transaction for the command, and this command does not change
/// the model.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class ChangeAssociatedLevelCommand : IExternalCommand, IClientWindow
{
    public string WindowRootComponentName { get; } = "ChangeAssociatedLevel";

    public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
    {
        LaunchClientApp();
        // Succeeded is returned whenever the launch call returns without throwing.
        return Result.Succeeded;
    }

    public void LaunchClientApp()
    {
        Toolbar.ClientProcess = RevitHelpers.LaunchClientApp(WindowRootComponentName, Toolbar.AppFilePath);
    }

}
