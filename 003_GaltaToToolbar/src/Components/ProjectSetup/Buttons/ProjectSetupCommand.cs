/*
 * Project Setup button: launches the external client window rooted at the ProjectSetup component
 * and stores its process in Toolbar.ClientProcess. The setup work itself runs later through the
 * event handlers the client calls.
 */
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GaltaTo.Shared.Models;
using GaltaTo.Toolbar.Helpers;
using GaltaTo.Toolbar.Interfaces;

namespace GaltaTo.Toolbar.Components.ProjectSetup.Buttons
{
    [Transaction(TransactionMode.Manual)]
    public class ProjectSetupCommand : IExternalCommand, IClientWindow
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            LaunchClientApp();
            return Result.Succeeded;
        }

        public string WindowRootComponentName { get; } = "ProjectSetup";
        public void LaunchClientApp()
        {
            // Overwrites any earlier client process reference held in Toolbar.ClientProcess.
            Toolbar.ClientProcess = RevitHelpers.LaunchClientApp(WindowRootComponentName, Toolbar.AppFilePath);
        }
    }
}
