/*
 * Bundles a Revit Level with its name, its elevation and the text shown for it on sheets and on
 * views.
 */
using Autodesk.Revit.DB;

namespace GaltaTo.Toolbar.Models
{
    public class LevelSetting
    {
        public Level Level { get; set; }
        public string Name { get; set; }
        public double Elevation { get; set; }
        public string LevelNumberOnSheet { get; set; }
        public string NameOnView { get; set; }
    }
}
