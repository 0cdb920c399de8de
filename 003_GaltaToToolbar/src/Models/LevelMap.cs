/*
 * Stores one source-to-target level pairing as a LiteDB document, keyed by an integer id and
 * tagged with a project fingerprint string.
 */
using LiteDB;

namespace GaltaTo.Toolbar.Models
{
    public class LevelMap
    {
        [BsonId]
        public int LevelMapId { get; set; }
        public string ProjectFingerprint { get; set; }
        public string SourceLevelId { get; set; }
        public string SourceLevelName { get; set; }
        public string TargetLevelId { get; set; }
        public string TargetLevelName { get; set; }
    }
}
