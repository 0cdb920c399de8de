using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using GaltaTo.Shared.Models;

namespace GaltaTo.Toolbar.Helpers;

public static class RevitHelpers
{
    /// <summary>
    /// Starts the client window as "GaltaTo.Client.exe &lt;port&gt; &lt;component&gt;"; the client opens
    /// the named component and talks to the Watson server on that port.
    /// </summary>
    public static Process LaunchClientApp(string windowRootComponentName, string appFilePath)
    {
        return Process.Start(Path.Combine(appFilePath, "GaltaTo.Client.exe"), $"{Toolbar.WatsonPort} {windowRootComponentName}");
    }

    /// <summary>
    /// Link instances whose document is loaded; unloaded links have no document and are left out.
    /// </summary>
    public static List<RevitLinkInstance> LoadLinkedRevitModels(Document doc)
    {
        return new FilteredElementCollector(doc)
            .OfCategory(BuiltInCategory.OST_RvtLinks)
            .OfClass(typeof(RevitLinkInstance))
            .Cast<RevitLinkInstance>()
            .Where(rli => rli.GetLinkDocument() != null)
            .ToList();
    }

    /// <summary>
    /// Ids, as strings, of the link types that are loaded now, so that they can be unloaded and
    /// loaded again around a setup.
    /// </summary>
    public static List<string> GetLoadedRevitLinkTypes(Document doc)
    {
        return new FilteredElementCollector(doc)
            .OfClass(typeof(RevitLinkType))
            .Cast<RevitLinkType>()
            .Where(rlt => RevitLinkType.IsLoaded(doc, rlt.Id))
            .Select(rlt => rlt.Id.ToString())
            .ToList();
    }

    public static List<SelectableViewSheet> GetSelectableViewSheets(Document doc)
    {
        return new FilteredElementCollector(doc)
            .OfClass(typeof(ViewSheet))
            .Cast<ViewSheet>()
            .Select(vs => new SelectableViewSheet
            {
                Name = vs.Name,
                SheetNumber = vs.SheetNumber,
                ElementId = vs.Id.ToString(),
            })
            .ToList();
    }

    /// <summary>
    /// The trade name goes in front of the original sheet or view name, e.g. "Level 1" for
    /// "Mechanical" becomes "Mechanical Level 1".
    /// </summary>
    public static string RenameSheetOrView(string originalName, string tradeName)
    {
        return $"{tradeName} {originalName}";
    }

    /// <summary>
    /// A dependent view has a primary view, which is its parent.
    /// </summary>
    public static bool HasParentView(this ViewPlan viewPlan)
    {
        return viewPlan.GetPrimaryViewId() != ElementId.InvalidElementId;
    }

    public static View GetParentView(this ViewPlan viewPlan, Document doc)
    {
        return doc.GetElement(viewPlan.GetPrimaryViewId()) as View;
    }
}
