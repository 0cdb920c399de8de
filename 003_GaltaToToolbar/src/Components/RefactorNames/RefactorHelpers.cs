/*
 * Reads and renames sheet and view properties in a Revit document. GetRefactorData collects all
 * views and sheets once and flattens them into RefactorableItem entries of four kinds: sheet name,
 * sheet number, view name and title on sheet. Each entry is keyed by the element id as a string.
 * ProcessRefactor takes the items the client chose and dispatches each one by ItemType to a rename
 * method. That method opens its own transaction, finds the element by matching the id string and
 * writes FutureValue. Because each item commits separately, renames made before a failing item
 * remain in the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using GaltaTo.Shared.Models.RefactorNames;

namespace GaltaTo.Toolbar.Components.RefactorNames;

public static class RefactorHelpers
{
    public static RefactorDataResponse GetRefactorData(Document doc)
    {
        // start is used only for the console timing lines, and each of them prints the elapsed
        // time since this point.
        var start = DateTime.Now;

        Console.WriteLine($"Start Get Views: {DateTime.Now - start}");

        // Both lists are materialized once so that the four projections below reuse them instead
        // of scanning the document again.
        var viewsCollector = new FilteredElementCollector(doc)
            .OfCategory(BuiltInCategory.OST_Views)
            .Cast<View>().ToList();

        Console.WriteLine($"Finish Get Views: {DateTime.Now - start}");

        Console.WriteLine($"Start Get Sheets: {DateTime.Now - start}");

        var sheetsCollector = new FilteredElementCollector(doc)
            .OfClass(typeof(ViewSheet))
            .Cast<ViewSheet>().ToList();

        Console.WriteLine($"Finish Get Views: {DateTime.Now - start}");

        var returnData = new RefactorDataResponse();

        Console.WriteLine($"Start Add Sheet Names: {DateTime.Now - start}");

        // Each sheet yields two items, each using the other value as hover text. For example,
        // sheet "A101" named "Ground Floor" gives a SheetName item "Ground Floor" with hover
        // "A101" and a SheetNumber item "A101" with hover "Ground Floor".
        returnData.RefactorableItems.AddRange(sheetsCollector.Select(x => new RefactorableItem()
        {
            ItemType = RefactorType.SheetName,
            PropertyName = x.Name,
            HoverText = x.SheetNumber,
            ElementId = x.Id.ToString(),
            IsSelected = false
        }));

        Console.WriteLine($"Finish Add Sheet Names: {DateTime.Now - start}");

        Console.WriteLine($"Start Add Sheet Numbers: {DateTime.Now - start}");

        returnData.RefactorableItems.AddRange(sheetsCollector.Select(x => new RefactorableItem()
        {
            ItemType = RefactorType.SheetNumber,
            PropertyName = x.SheetNumber,
            HoverText = x.Name,
            ElementId = x.Id.ToString(),
            IsSelected = false
        }));

        Console.WriteLine($"Finish Add Sheet Numbers: {DateTime.Now - start}");

        Console.WriteLine($"Start Add View Names: {DateTime.Now - start}");

        // View-name items carry the view's type id instead of hover text.
        returnData.RefactorableItems.AddRange(viewsCollector.Select(v => new RefactorableItem
        {
            ItemType = RefactorType.ViewName,
            PropertyName = v.Name,
            ViewFamilyTypeId = v.GetTypeId().ToString(),
            ElementId = v.Id.ToString(),
            IsSelected = false
        }));

        Console.WriteLine($"Finish Add View Names: {DateTime.Now - start}");

        Console.WriteLine($"Start Title On Sheet: {DateTime.Now - start}");

        // The title on sheet comes from VIEW_DESCRIPTION, and a missing parameter or null value
        // becomes "". Titles that are empty or whitespace only are then filtered out, so only
        // views with a visible title produce this kind of item.
        returnData.RefactorableItems.AddRange(viewsCollector
            .Select(v => new RefactorableItem
            {
                ItemType = RefactorType.ViewTitleOnSheet,
                PropertyName = v.get_Parameter(BuiltInParameter.VIEW_DESCRIPTION)?.AsString() ?? "",
                HoverText = v.Name,
                ElementId = v.Id.ToString(),
                IsSelected = false
            })
            .Where(x => x.PropertyName.Trim() != "")
            .Where(x => x.PropertyName != null));

        Console.WriteLine($"End Title On Sheet: {DateTime.Now - start}");

        return returnData;
    }

    /// <summary>
    /// Items are applied in request order, and an ItemType without a case below is skipped. Because
    /// each item commits on its own, two items for the same element leave the later FutureValue in
    /// place.
    /// </summary>
    public static void ProcessRefactor(Document doc, RefactorRequest inputData)
    {
        foreach (var refactorItem in inputData.RefactorItems)
        {
            switch (refactorItem.ItemType)
            {
                case RefactorType.SheetNumber:
                    RefactorSheetNumber(doc, refactorItem);
                    break;
                case RefactorType.ViewName:
                    RefactorViewName(doc, refactorItem);
                    break;
                case RefactorType.ViewTitleOnSheet:
                    RefactorTitleOnSheet(doc, refactorItem);
                    break;
                case RefactorType.SheetName:
                    RefactorSheetName(doc, refactorItem);
                    break;
            }
        }
    }

    private static void RefactorSheetNumber(Document doc, RefactorableItem refactorItem)
    {
        // The using declaration disposes the transaction when the method returns, which is after
        // Commit.
        using var trans = new Transaction(doc);
        trans.Start("Refactoring Sheet Number");

        // The sheet is matched by comparing Id.ToString() with the item's ElementId, so ids must
        // come back exactly as GetRefactorData produced them. When nothing matches, no change is
        // made but the transaction still starts and commits.
        var targetSheets = new FilteredElementCollector(doc)
            .OfCategory(BuiltInCategory.OST_Sheets)
            .OfClass(typeof(ViewSheet))
            .Cast<ViewSheet>()
            .Where(v => v.Id.ToString() == refactorItem.ElementId)
            .ToList();

        if (targetSheets.Any())
        {
            var viewSheet = targetSheets.First();
            viewSheet.SheetNumber = refactorItem.FutureValue;
        }

        trans.Commit();
    }

    private static void RefactorSheetName(Document doc, RefactorableItem refactorItem)
    {
        using var trans = new Transaction(doc);
        trans.Start("Refactoring Sheet Name");

        var targetSheets = new FilteredElementCollector(doc)
            .OfCategory(BuiltInCategory.OST_Sheets)
            .OfClass(typeof(ViewSheet))
            .Cast<ViewSheet>()
            .Where(v => v.Id.ToString() == refactorItem.ElementId)
            .ToList();

        if (targetSheets.Any())
        {
            var viewSheet = targetSheets.First();
            viewSheet.Name = refactorItem.FutureValue;
        }

        trans.Commit();
    }

    private static void RefactorViewName(Document doc, RefactorableItem refactorItem)
    {
        using var trans = new Transaction(doc);
        trans.Start("Refactoring View Name");

        // The lookup matches by id string the same way the sheet methods do, so a missing view
        // leaves the document unchanged.
        var targetView = new FilteredElementCollector(doc)
            .OfCategory(BuiltInCategory.OST_Views)
            .OfClass(typeof(View))
            .Cast<View>()
            .Where(v => v.Id.ToString() == refactorItem.ElementId)
            .ToList();

        if (targetView.Any())
        {
            var view = targetView.First();
            view.Name = refactorItem.FutureValue;
        }

        trans.Commit();
    }

    private static void RefactorTitleOnSheet(Document doc, RefactorableItem refactorItem)
    {
        using var trans = new Transaction(doc);
        trans.Start("Refactoring Title on Sheet");

        var targetView = new FilteredElementCollector(doc)
            .OfCategory(BuiltInCategory.OST_Views)
            .OfClass(typeof(View))
            .Cast<View>()
            .Where(v => v.Id.ToString() == refactorItem.ElementId)
            .ToList();

        if (targetView.Any())
        {
            var view = targetView.First();
            // Writes the same VIEW_DESCRIPTION parameter that GetRefactorData reads for title
            // items, so the next data request shows the new title.
            view.get_Parameter(BuiltInParameter.VIEW_DESCRIPTION)
                .Set(refactorItem.FutureValue);
        }

        trans.Commit();
    }
}
