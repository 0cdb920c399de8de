/*
 * LiteDB record that maps a source view type family id and type name to a target family id, scoped
 * by a project fingerprint.
 */
using LiteDB;

namespace GaltaTo.Toolbar.Models
{
    public class ViewTypeFamilyMap
    {
        [BsonId]
        public ObjectId ViewTypeFamilyMapId { get; set; }

        public string ProjectFingerprint { get; set; }
        public string SourceFamilyId { get; set; }
        public string SourceTypeName { get; set; }
        public string TargetFamilyId { get; set; }
    }
}
