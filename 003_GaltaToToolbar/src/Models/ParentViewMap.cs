/*
 * Pairs a source view with its target view, along with the trade, abbreviation, plan type, level
 * name and scale that describe it.
 */
namespace GaltaTo.Toolbar.Models
{
    public class ParentViewMap
    {
        public string SourceElementId { get; set; }
        public string TargetElementId { get; set; }
        public string TradeName { get; set; }
        public string Abbreviation { get; set; }
        public ViewPlanTypes ViewPlanType { get; set; }
        public string LevelName { get; set; }
        public int ViewScale { get; set; }

        /// <summary>
        /// A null TargetElementId means no target view exists yet; any non-null string, even an
        /// empty one, counts as created.
        /// </summary>
        public bool IsCreated { get { return TargetElementId != null; } }
    }
}
