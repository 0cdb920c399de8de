/*
 * Logs a usage entry, then copies title block families from every linked model into the active
 * document. For each link document it finds placed title block instances, takes their families,
 * opens each family for editing and loads it into the host. Families that Revit refuses with an
 * InvalidOperationException are skipped and the loop continues.
 */
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using GaltaTo.Toolbar.Helpers;

namespace GaltaTo.Toolbar.Components.ImportTitleblocks.Buttons
{
    [Transaction(TransactionMode.Manual)]
    public class ImportTitleblocksCommand : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            var doc = commandData.Application.ActiveUIDocument.Document;
            // Logging happens before any copying, so the entry is sent even if copying later
            // fails.
            UsageLogEntry.SendImportTitleblocksLog(doc.PathName);
            
            var models = RevitHelpers.LoadLinkedRevitModels(commandData.Application.ActiveUIDocument.Document);
            foreach (var linkedModel in models)
            {
                CopyTitleblocks(linkedModel.GetLinkDocument(), doc);
            }
            return Result.Succeeded;
        }

        private void CopyTitleblocks(Autodesk.Revit.DB.Document sourceDoc, Autodesk.Revit.DB.Document targetDoc)
        {
            // Starts from placed instances rather than family types, so only title block families
            // actually used in the source document are copied.
            var titleBlockFamilies = new Autodesk.Revit.DB.FilteredElementCollector(sourceDoc)
                .OfClass(typeof(Autodesk.Revit.DB.FamilyInstance))
                .OfCategory(Autodesk.Revit.DB.BuiltInCategory.OST_TitleBlocks)
                .Cast<Autodesk.Revit.DB.FamilyInstance>()
                .Select(x => x.Symbol.Family)
                .Distinct()
                .ToList();

            foreach (var fam in titleBlockFamilies)
            {
                try
                {
                    // EditFamily opens a separate family document; LoadFamily pushes it into the
                    // target, with FamilyLoadOptions deciding how an already loaded family is
                    // handled, and Close(false) discards the family document without saving.
                    var familyDoc = sourceDoc.EditFamily(fam);
                    familyDoc.LoadFamily(targetDoc, new FamilyLoadOptions());
                    familyDoc.Close(false);
                }
                catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                {
                }
            }
        }
    }
}
