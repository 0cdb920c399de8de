/*
 * Shared checks for command-availability classes: whether Revit has an open UI document, and
 * whether the shared project-setup state box reports a run in progress.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using static GaltaTo.Toolbar.Toolbar;

namespace GaltaTo.Toolbar.Components;

public abstract class AvailabilityBase
{
    public bool ActiveDocument(UIApplication applicationData)
    {
        if (applicationData.ActiveUIDocument == null)
        {
            return false;
        }

        return true;
    }
    public bool ActiveProjectSetup()
    {
        return ProjectSetupStateBox.InProgress;
    }
}
