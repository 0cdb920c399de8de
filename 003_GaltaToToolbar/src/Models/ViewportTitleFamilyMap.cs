/*
 * LiteDB record that links a source viewport title family, by id and name, to a target family id
 * for a project fingerprint, with an integer ShowTitle setting.
 */
using LiteDB;

namespace GaltaTo.Toolbar.Models
{
    public class ViewportTitleFamilyMap
    {
        [BsonId]
        public ObjectId ViewportTitleFamilyMapId { get; set; }

        public string ProjectFingerprint { get; set; }
        public string SourceFamilyId { get; set; }
        public string SourceFamilyName { get; set; }
        public string TargetFamilyId { get; set; }
        public int ShowTitle { get; set; }
    }
}
