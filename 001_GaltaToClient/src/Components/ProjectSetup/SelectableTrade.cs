using GaltaTo.Shared.Models;

namespace GaltaTo.Client.Components.ProjectSetup
{
    /// <summary>
    /// A trade of the chosen set with its selection on the setup screen.
    /// </summary>
    public class SelectableTrade
    {
        public TradeSetting TradeSetting { get; set; }
        public bool IsSelected { get; set; }
    }
}
