using System;
using System.Linq;
using System.Text.RegularExpressions;
using GaltaTo.Toolbar.Helpers;
using Autodesk.Revit.DB;
using GaltaTo.Shared.Models;
using LiteDB;

namespace GaltaTo.Toolbar.Models
{
    /// <summary>
    /// A class to represent a project setup sheet
    /// </summary>
    public class ProjectSetupSheet
    {
        /// <summary>
        /// Gets or sets the name of the trade.
        /// </summary>
        public string TradeName { get; set; }

        /// <summary>
        /// Gets or sets the abbreviation.
        /// </summary>
        public string Abbreviation { get; set; }

        /// <summary>
        /// Gets or sets the area plan view template.
        /// </summary>
        public string AreaPlanViewTemplate { get; set; }

        /// <summary>
        /// Gets or sets the floor plan view template.
        /// </summary>
        public string FloorPlanViewTemplate { get; set; }

        /// <summary>
        /// Gets or sets the template for reflected ceiling plan view.
        /// </summary>
        public string ReflectedCeilingPlanViewTemplate { get; set; }

        /// <summary>
        /// Gets or sets the view template for the structural plan view.
        /// </summary>
        public string StructuralPlanViewTemplate { get; set; }

        /// <summary>
        /// Gets or sets the area plan flag.
        /// </summary>
        public bool AreaPlan { get; set; }

        /// <summary>
        /// Gets or sets the floor plan flag.
        /// </summary>
        public bool FloorPlan { get; set; }

        /// <summary>
        /// Gets or sets the reflected ceiling plan flag.
        /// </summary>
        public bool ReflectedCeilingPlan { get; set; }

        /// <summary>
        /// Gets or sets the structural plan flag.
        /// </summary>
        public bool StructuralPlan { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to hide the area plan view title.
        /// </summary>
        public bool HideAreaPlanViewTitle { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to hide the floor plan view title.
        /// </summary>
        public bool HideFloorPlanViewTitle { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to hide the reflected ceiling plan view title.
        /// </summary>
        /// <value>
        /// <c>true</c> if the reflected ceiling plan view title should be hidden; otherwise, <c>false</c>.
        /// </value>
        public bool HideReflectedCeilingPlanViewTitle { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to hide the structural plan view title.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the structural plan view title is hidden; otherwise, <c>false</c>.
        /// </value>
        public bool HideStructuralPlanViewTitle { get; set; }

        /// <summary>
        /// Gets or sets the ID of the view sheet.
        /// </summary>
        public string ViewSheetId { get; set; }

        /// <summary>
        /// Gets or sets the date and time when the object is created.
        /// </summary>
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the object is completed or not.
        /// </summary>
        public bool Completed { get; set; }

        /// <summary>
        /// Gets or sets the date and time when the sheet creation starts.
        /// </summary>
        public DateTime StartedAt { get; set; }

        /// <summary>
        /// Gets or sets the date and time when the sheet creation ended.
        /// </summary>
        public DateTime EndedAt { get; set; }

        /// <summary>
        /// Gets or sets the trade setting reference.
        /// </summary>
        [BsonRef("trade_settings")]
        public TradeSetting TradeSetting { get; set; }

        /// <summary>
        /// Gets or sets the source view sheet.
        /// </summary>
        public SourceViewSheet SourceViewSheet { get; set; }

        /// <summary>
        /// Gets or sets the reference element ID to source view sheet in Revit.
        /// </summary>
        public string SourceViewSheetElementId { get; set; }

        public ProjectSetupSheet()
        {
            // CreatedAt is local time taken when the object is constructed.
            CreatedAt = DateTime.Now;
        }

        /// <summary>
        /// Creates a new sheet in the target document.
        /// </summary>
        /// <param name="targetDoc">The target document.</param>
        /// <returns>A tuple containing the sheet number and name.</returns>
        public (string, string) CreateSheet(Document targetDoc)
        {
            StartedAt = DateTime.Now;
            var elementId = ElementId.Parse(SourceViewSheet.TargetTitleblockFamilySymbolId);
            // The titleblock symbol must exist in the target document. Otherwise this throws
            // before any sheet is created, and Completed stays false.
            var titleblockId = targetDoc.GetElement(elementId).Id;
            var sheetName = RevitHelpers.RenameSheetOrView(SourceViewSheet.Name, TradeName);
            // make sure that sheetnumber does not start with a "D" in the first place
            // otherwise it is considered electrical, since "A" is the identifier for architectural
            var newSheetNumber = RenameSheetNumber(SourceViewSheet.SheetNumber, Abbreviation);
            // The match is exact and case-sensitive against every sheet in the target document, so
            // "a101" does not clash with "A101".
            if (new FilteredElementCollector(targetDoc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().FirstOrDefault(vs => vs.SheetNumber == newSheetNumber) != null)
            {
                // The suffix is a space, then a two-digit year, month and day, then 24-hour hours
                // and minutes, a dot and seconds. It is added once, and the suffixed number is not
                // checked again.
                newSheetNumber += $" {DateTime.Now:yy-MM-dd HHmm.ss}";
            }

            // Revit only allows this inside an open transaction, which the caller must supply. The
            // number and name are set after creation and belong to that same transaction.
            var sheet = ViewSheet.Create(targetDoc, titleblockId);
            sheet.SheetNumber = newSheetNumber;
            sheet.Name = sheetName;

            // The element id is kept as a string so the record can be stored and parsed back
            // later.
            ViewSheetId = sheet.Id.ToString();
            // EndedAt and Completed are only written after the sheet exists. A thrown exception
            // leaves StartedAt set with the other two unchanged.
            EndedAt = DateTime.Now;
            Completed = true;
            return (sheet.SheetNumber, sheet.Name);
        }

        /// <summary>
        /// This keeps the source sheet's number and name unchanged. Only a clash adds the timestamp
        /// suffix.
        /// </summary>
        public (string, string) CopyCreateSheet(Document targetDoc)
        {
            StartedAt = DateTime.Now;
            var elementId = ElementId.Parse(SourceViewSheet.TargetTitleblockFamilySymbolId);
            var titleblockId = targetDoc.GetElement(elementId).Id;
            var sheetName = SourceViewSheet.Name;
            var newSheetNumber = SourceViewSheet.SheetNumber;
            if (new FilteredElementCollector(targetDoc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().FirstOrDefault(vs => vs.SheetNumber == newSheetNumber) != null)
            {
                newSheetNumber += $" {DateTime.Now:yy-MM-dd HHmm.ss}";
            }
            var sheet = ViewSheet.Create(targetDoc, titleblockId);
            sheet.SheetNumber = newSheetNumber;
            sheet.Name = sheetName;

            ViewSheetId = sheet.Id.ToString();
            EndedAt = DateTime.Now;
            Completed = true;
            return (sheet.SheetNumber, sheet.Name);
        }

        /// <summary>
        /// The original number must not be null, since StartsWith would throw.
        /// </summary>
        private string RenameSheetNumber(string originalSheetNumber, string newAbbreviation)
        {
            string result = newAbbreviation + originalSheetNumber;

            // If the original sheet number starts with "D", prefix it with the abbreviation
            if (originalSheetNumber.StartsWith("D"))
            {
                // This returns the same value as the final fallback, so "D101" with "M" becomes
                // "MD101", just as "S101" would become "MS101".
                return result;
            }

            // If the original sheet number starts with "A", replace that "A" with the abbreviation
            Regex regex = new Regex(@"(^[A]{1})");
            if (regex.Match(originalSheetNumber).Success)
            {
                // Only a single leading uppercase "A" is swapped for the abbreviation, so "A101"
                // with "M" becomes "M101". A lowercase "a" falls through to the plain prefix.
                return regex.Replace(originalSheetNumber, newAbbreviation, 1);
            }

            // Return the result as is
            return result;
        }

    }
}
