namespace GaltaTo.Shared.Licensing
{
    /// <summary>
    /// What the licence page sends for a password login.
    /// </summary>
    public class LoginWithCredentialsRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Whether the password login succeeded and the licence server's message to show.
    /// </summary>
    public class LoginWithCredentialsResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
