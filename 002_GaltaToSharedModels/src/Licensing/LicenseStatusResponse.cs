using System.Collections.Generic;

namespace GaltaTo.Shared.Licensing
{
    /// <summary>
    /// The toolbar's licence state as the client reads it.
    /// </summary>
    public class LicenseStatusResponse
    {
        public List<AuthorizedComponent> AuthorizedComponents { get; set; }
        public bool HasErrors { get; set; }
        public List<string> Errors { get; set; }
    }
}
