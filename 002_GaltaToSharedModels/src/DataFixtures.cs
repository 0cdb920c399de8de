using GaltaTo.Shared.Models;
using System.Collections.Generic;

namespace GaltaTo.Shared
{
    public static class DataFixtures
    {
        /// <summary>
        /// A new set on each call, with an empty id, so each upsert stores a further set. Its
        /// trades start on "&lt;None&gt;", the template pickers' entry for no template.
        /// </summary>
        public static TradeSettingSet DefaultTradeSettingSet()
        {
            return new TradeSettingSet
            {
                Name = "GaltaTo Default",
                TradeSettings = new List<TradeSetting>
                {
                    Trade(new TradeSetting { Name = "Mechanical", Abbreviation = "M", Discipline = "Mechanical", FloorPlan = true, ReflectedCeilingPlan = true }),
                    Trade(new TradeSetting { Name = "Plumbing", Abbreviation = "P", Discipline = "Plumbing", FloorPlan = true }),
                    Trade(new TradeSetting { Name = "Electrical", Abbreviation = "E", Discipline = "Electrical", FloorPlan = true, ReflectedCeilingPlan = true }),
                    Trade(new TradeSetting { Name = "Fire Protection", Abbreviation = "FP", Discipline = "Fire Protection", ReflectedCeilingPlan = true }),
                    Trade(new TradeSetting { Name = "Structural", Abbreviation = "S", Discipline = "Structural", StructuralPlan = true })
                }
            };
        }

        private static TradeSetting Trade(TradeSetting trade)
        {
            trade.FloorPlanViewTemplate = "<None>";
            trade.ReflectedCeilingPlanViewTemplate = "<None>";
            trade.StructuralPlanViewTemplate = "<None>";
            return trade;
        }
    }
}
