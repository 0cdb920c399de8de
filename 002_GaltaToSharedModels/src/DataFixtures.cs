using GaltaTo.Shared.Models;
using System.Collections.Generic;

namespace GaltaTo.Shared
{
    public static class DataFixtures
    {
        /// <summary>
        /// A new set on each call, with an empty id, so each upsert stores a further set.
        /// </summary>
        public static TradeSettingSet DefaultTradeSettingSet()
        {
            return new TradeSettingSet
            {
                Name = "GaltaTo Default",
                TradeSettings = new List<TradeSetting>
                {
                    new TradeSetting { Name = "Mechanical", Abbreviation = "M", Discipline = "Mechanical", FloorPlan = true, ReflectedCeilingPlan = true },
                    new TradeSetting { Name = "Plumbing", Abbreviation = "P", Discipline = "Plumbing", FloorPlan = true },
                    new TradeSetting { Name = "Electrical", Abbreviation = "E", Discipline = "Electrical", FloorPlan = true, ReflectedCeilingPlan = true },
                    new TradeSetting { Name = "Fire Protection", Abbreviation = "FP", Discipline = "Fire Protection", ReflectedCeilingPlan = true },
                    new TradeSetting { Name = "Structural", Abbreviation = "S", Discipline = "Structural", StructuralPlan = true }
                }
            };
        }
    }
}
