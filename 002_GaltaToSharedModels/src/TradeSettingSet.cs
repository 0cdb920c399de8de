/*
 * Gives a name to a list of TradeSetting records and stores them together as one LiteDB document
 * keyed by TradeSettingSetId.
 */
using LiteDB;
using System.Collections.Generic;
using System.ComponentModel;

namespace GaltaTo.Shared.Models
{
    public class TradeSettingSet : INotifyPropertyChanged
    {
        [BsonId] public ObjectId TradeSettingSetId { get; set; }

        public List<TradeSetting> TradeSettings { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Kept only in memory: BsonIgnore leaves it out of the stored document, so it is neither
        /// saved nor restored.
        /// </summary>
        [BsonIgnore] public bool ChangesMade { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
