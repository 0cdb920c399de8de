namespace GaltaTo.Shared.Licensing
{
    /// <summary>
    /// One licence claim: a ribbon component and whether the licence server authorized it.
    /// </summary>
    public class AuthorizedComponent
    {
        public string ComponentName { get; set; }
        public bool Authorized { get; set; }
    }
}
