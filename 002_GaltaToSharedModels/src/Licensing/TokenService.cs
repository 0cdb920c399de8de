using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using HttpClientLite;

namespace GaltaTo.Shared.Licensing
{
    public enum TokenResultType
    {
        NO_TOKEN,
        HAS_TOKEN,
        WRONG_USER
    }

    public class TokenResult
    {
        public TokenResultType Status { get; set; }
    }

    public class ClaimLoadResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Licence client: keeps the licence server's token in the add-in's data folder and asks the
    /// server for logins and claims. Only the server's answer authorizes a component.
    /// </summary>
    public class TokenService
    {
        // The setting points at this machine: the licence server's address is read from
        // GALTATO_LICENSE_SERVER on every request.
        private static string ServerAddress => Environment.GetEnvironmentVariable("GALTATO_LICENSE_SERVER") ?? "http://127.0.0.1:5500/";

        /// <summary>
        /// A per-user folder, yet HasToken still checks the user name stored inside the file.
        /// </summary>
        private static string TokenPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GaltaTo", "LicenseToken.json");

        public List<AuthorizedComponent> AuthorizedComponents { get; private set; } = new();

        /// <summary>
        /// A token saved under another Windows user is WRONG_USER.
        /// </summary>
        public TokenResult HasToken()
        {
            var token = ReadToken();
            if (token == null) { return new TokenResult { Status = TokenResultType.NO_TOKEN }; }

            // String == is ordinal, so a user name that differs only in case reads as WRONG_USER.
            return new TokenResult { Status = token.User == Environment.UserName ? TokenResultType.HAS_TOKEN : TokenResultType.WRONG_USER };
        }

        public async Task<bool> TryAutodeskLogin(string username)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "login/autodesk") { Content = JsonContent.Create(new { Username = username }) };
            var answer = await AskServerAsync(request);
            // GetProperty throws KeyNotFoundException when a success answer has no AccessToken.
            if (answer.Success) { SaveToken(answer.Json.GetProperty("AccessToken").GetString()); }
            return answer.Success;
        }

        public async Task<LoginWithCredentialsResponse> TryPasswordLogin(LoginWithCredentialsRequest loginRequest)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "login") { Content = JsonContent.Create(loginRequest) };
            var answer = await AskServerAsync(request);
            if (answer.Success) { SaveToken(answer.Json.GetProperty("AccessToken").GetString()); }
            return new LoginWithCredentialsResponse { Success = answer.Success, Message = answer.Message };
        }

        public async Task<ClaimLoadResult> LoadClaimsAsync()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "claims");
            var token = ReadToken();
            // With no token, the request goes out without an Authorization header and the server
            // decides.
            if (token != null) { request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken); }

            var answer = await AskServerAsync(request);
            if (!answer.Success) { return new ClaimLoadResult { Success = false, ErrorMessage = answer.Message }; }

            // Replaced only on success, so a failed load keeps the previous list.
            AuthorizedComponents = answer.Json.GetProperty("AuthorizedComponents").Deserialize<List<AuthorizedComponent>>();
            return new ClaimLoadResult { Success = true };
        }

        public bool DestroyTokens()
        {
            try
            {
                // A missing file counts as destroyed and returns true. IO and access errors give
                // false, and any other exception propagates.
                if (File.Exists(TokenPath)) { File.Delete(TokenPath); }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static StoredToken ReadToken()
        {
            // A file that is not valid JSON throws JsonException instead of reading as no token.
            return File.Exists(TokenPath) ? JsonSerializer.Deserialize<StoredToken>(File.ReadAllText(TokenPath)) : null;
        }

        private static void SaveToken(string accessToken)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(TokenPath));
            // Overwrites any earlier token and stamps it with the current Windows user.
            File.WriteAllText(TokenPath, JsonSerializer.Serialize(new StoredToken { User = Environment.UserName, AccessToken = accessToken }));
        }

        /// <summary>
        /// A refusal (any status other than success) or an unreachable server gives Success false
        /// with the message to show.
        /// </summary>
        private static async Task<ServerAnswer> AskServerAsync(HttpRequestMessage request)
        {
            // A new HttpManager per call reads ServerAddress again, so a changed variable applies
            // to the next request.
            using var http = new HttpManager(ServerAddress);
            using var response = await http.SendAsync(request);
            if (response == null) { return new ServerAnswer { Message = "The licence server could not be reached." }; }

            // The document is not disposed, so RootElement stays readable from the returned
            // answer. A body that is not JSON throws here, even on a refusal.
            var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
            // A body without Message leaves Message null.
            var message = json.TryGetProperty("Message", out var value) ? value.GetString() : null;
            return new ServerAnswer { Success = response.IsSuccessStatusCode, Json = json, Message = message };
        }

        private class StoredToken
        {
            public string User { get; set; }
            public string AccessToken { get; set; }
        }

        private class ServerAnswer
        {
            public bool Success { get; set; }
            public string Message { get; set; }
            public JsonElement Json { get; set; }
        }
    }
}
