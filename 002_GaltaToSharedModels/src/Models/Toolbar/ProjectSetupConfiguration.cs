using GaltaTo.Shared.Models;
using System.Collections.Generic;

namespace GaltaTo.Toolbar.Models
{
    public class ConfigureProjectSetup
    {
        public List<TradeSetting> SelectedTrades { get; set; }
        public List<SelectableViewSheet> SelectedSheets { get; set; }
        public bool InternalModel { get; set; }
        public LinkedModel LinkedModel { get; set; }
    }

    public class ProjectSetupConfiguration
    {
        public string SourceRevitFile { get; set; }
        public string TargetRevitFile { get; set; }
        public bool LinkedModelIsTranslated { get; set; }
        public List<string> LoadedRevitLinkTypes { get; set; }
        /// <summary>
        /// One entry per sheet per trade, so two trades on one source sheet give two entries.
        /// </summary>
        public List<ConfigurationSheet> ConfigurationSheets { get; set; }
        public string ProjectFingerprint { get; set; }
    }

    /// <summary>
    /// One sheet for one trade.
    /// </summary>
    public class ConfigurationSheet
    {
        public string TradeName { get; set; }
        public string Abbreviation { get; set; }
        /// <summary>
        /// Each plan kind carries the same three settings: a flag, its view template and a
        /// hide-title flag. A new kind needs all three.
        /// </summary>
        public bool FloorPlan { get; set; }
        public string FloorPlanViewTemplate { get; set; }
        public bool HideFloorPlanViewTitle { get; set; }
        public bool ReflectedCeilingPlan { get; set; }
        public string ReflectedCeilingPlanViewTemplate { get; set; }
        public bool HideReflectedCeilingPlanViewTitle { get; set; }
        public bool StructuralPlan { get; set; }
        public string StructuralPlanViewTemplate { get; set; }
        public bool HideStructuralPlanViewTitle { get; set; }
        public string SourceViewSheetName { get; set; }
        public string SourceViewSheetNumber { get; set; }
        public string SourceViewSheetElementId { get; set; }
    }
}
