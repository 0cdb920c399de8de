/*
 * Sends usage records to one HTTP endpoint for project setup, linked-model copies, level changes,
 * parent-view creation, title-block import, name refactoring and plan-type toggling. Every method
 * follows the same path: it hashes the Revit file string with MD5, Base64-encodes the digest, and
 * builds an anonymous payload. It then wraps the payload in a UsageLogDto with a log type and the
 * licensed username, serializes it to JSON and POSTs it with a 10-second timeout. Exceptions
 * inside the try block are swallowed, but the hashing and counting done before it are not covered.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using GaltaTo.Shared.Models;
using GaltaTo.Shared.Models.RefactorNames;
using GaltaTo.Toolbar.Models;
using Autodesk.Revit.DB;
using static GaltaTo.Toolbar.Toolbar;

namespace GaltaTo.Toolbar.Helpers;

public class UsageLogEntry
{
    /// <summary>
    /// Every sender in this class posts to this single address.
    /// </summary>
    public static readonly string Endpoint = "http://localhost:5027/api/tb-ul";

    public static async Task Send(ProjectSetupInstance projectSetupInstance)
    {
        byte[] hashBytes;
        // The file string is hashed, not the file contents: the same text always gives the same
        // 16-byte digest, which Base64 turns into a 24-character string. The server can therefore
        // group records per file without receiving the path itself.
        using (MD5 md5 = MD5.Create())
        {
            // This runs before the try block, so a null TargetRevitFile makes GetBytes throw to
            // the caller instead of being swallowed.
            hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(projectSetupInstance.TargetRevitFile));
        }
        var fileHashMd5 = Convert.ToBase64String(hashBytes);
        // Distinct sheet numbers are counted, so several rows for one source sheet count once:
        // rows A101/Mech, A101/Elec and A102/Mech give 2.
        var sheetCount = projectSetupInstance.ProjectSetupSheets.Select(pss => pss.SourceViewSheet.SheetNumber).Distinct().Count();
        // Plain string equality is ordinal and case-sensitive, so two paths that differ only in
        // letter case count as different files.
        var matchingSetup = projectSetupInstance.TargetRevitFile == projectSetupInstance.SourceRevitFile;
        // The same three example rows give a trade count of 2, from Mech and Elec.
        var tradeCount = projectSetupInstance.ProjectSetupSheets.Select(pss => pss.TradeName).Distinct().Count();

        try
        {
            using HttpClient client = new();
            // A new client is created per call and disposed when the try block ends; the timeout
            // bounds each post to 10 seconds.
            client.Timeout = TimeSpan.FromSeconds(10);

            var payload = new
            {
                ProjectHash = fileHashMd5,
                TotalSheets = sheetCount,
                MatchingSetup = matchingSetup,
                Timestamp = DateTime.Now,
                TradeCount = tradeCount
            };

            var jsonBody = new UsageLogDto
            {
                LogType = "ProjectSetup", AutodeskUsername = LicenseService.Username,
                JsonDetails = JsonSerializer.SerializeToElement(payload)
            };
            var json = JsonSerializer.Serialize(jsonBody);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            // The response status is not inspected, so only thrown exceptions, including a timeout
            // cancellation, reach the empty catch.
            await client.PostAsync(Endpoint, content);
        }
        catch (Exception)
        {
        }
    }

    public static async Task Send(BeginCopyFromLinkedModel beginCopyFromLinkedModel,
        ProjectSetupInstance projectSetupInstance)
    {
        byte[] hashBytes;
        using (MD5 md5 = MD5.Create())
        {
            hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(projectSetupInstance.TargetRevitFile));
        }

        var fileHashMd5 = Convert.ToBase64String(hashBytes);
        // Same distinct-sheet count as the project-setup log; a null ProjectSetupSheets throws
        // here, outside the try.
        var sheetCount = projectSetupInstance.ProjectSetupSheets.Select(pss => pss.SourceViewSheet.SheetNumber)
            .Distinct().Count();
        try
        {
            using HttpClient client = new();
            client.Timeout = TimeSpan.FromSeconds(10);

            var payload = new
            {
                ProjectHash = fileHashMd5,
                TotalSheets = sheetCount,
                MatchingSetup = true,
                Timestamp = DateTime.Now
            };

            var jsonBody = new UsageLogDto
            {
                LogType = "CopyFromLinkedModel", AutodeskUsername = LicenseService.Username,
                JsonDetails = JsonSerializer.SerializeToElement(payload)
            };
            var json = JsonSerializer.Serialize(jsonBody);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            await client.PostAsync(Endpoint, content);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Level names and elevations are read while the payload is built inside the try, so a null
    /// level is swallowed with the other failures.
    /// </summary>
    public static async Task SendLevelChangeLog(Level targetLevel, Level sourceLevel, string sourceViewName, string revitFile)
    {
        byte[] hashBytes;
        using (MD5 md5 = MD5.Create())
        {
            hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(revitFile));
        }

        var fileHashMd5 = Convert.ToBase64String(hashBytes);

        try
        {
            using HttpClient client = new();
            client.Timeout = TimeSpan.FromSeconds(10);

            var payload = new
            {
                ProjectHash = fileHashMd5,
                SourceViewName = sourceViewName,
                SourceLevelName = sourceLevel.Name,
                SourceLevelElevation = sourceLevel.Elevation,
                TargetLevelName = targetLevel.Name,
                TargetLevelElevation = targetLevel.Elevation,
                Timestamp = DateTime.UtcNow
            };

            var jsonBody = new UsageLogDto
            {
                LogType = "LevelChange",
                AutodeskUsername = LicenseService.Username,
                JsonDetails = JsonSerializer.SerializeToElement(payload)
            };
            var json = JsonSerializer.Serialize(jsonBody);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            await client.PostAsync(Endpoint, content);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The parent view's name, id and type come from FirstItem; a null FirstItem fails inside the
    /// try and sends nothing.
    /// </summary>
    public static async Task SendCreateParentViewLog(GaltaTo.Shared.Models.ParentViews.CreateParentViewRequest inputData, string revitFile)
    {
        byte[] hashBytes;
        using (MD5 md5 = MD5.Create())
        {
            hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(revitFile));
        }

        var fileHashMd5 = Convert.ToBase64String(hashBytes);

        try
        {
            using HttpClient client = new();
            client.Timeout = TimeSpan.FromSeconds(10);

            var payload = new
            {
                ProjectHash = fileHashMd5,
                ParentViewName = inputData.FirstItem.ViewName,
                ParentViewId = inputData.FirstItem.Id,
                ParentViewType = inputData.FirstItem.ViewType,
                AdditionalChildViews = inputData.AdditionalChildViews,
                Timestamp = DateTime.UtcNow
            };

            var jsonBody = new UsageLogDto
            {
                LogType = "CreateParentView",
                AutodeskUsername = LicenseService.Username,
                JsonDetails = JsonSerializer.SerializeToElement(payload)
            };
            var json = JsonSerializer.Serialize(jsonBody);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            await client.PostAsync(Endpoint, content);
        }
        catch (Exception)
        {
        }
    }
    
    /// <summary>
    /// The smallest record: it carries only the file hash and the UTC time.
    /// </summary>
    public static async Task SendImportTitleblocksLog(string revitFile)
    {
        byte[] hashBytes;
        using (MD5 md5 = MD5.Create())
        {
            hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(revitFile));
        }

        var fileHashMd5 = Convert.ToBase64String(hashBytes);

        try
        {
            using HttpClient client = new();
            client.Timeout = TimeSpan.FromSeconds(10);

            var payload = new
            {
                ProjectHash = fileHashMd5,
                Timestamp = DateTime.UtcNow
            };

            var jsonBody = new UsageLogDto
            {
                LogType = "ImportTitleblocks",
                AutodeskUsername = LicenseService.Username,
                JsonDetails = JsonSerializer.SerializeToElement(payload)
            };
            var json = JsonSerializer.Serialize(jsonBody);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            await client.PostAsync(Endpoint, content);
        }
        catch (Exception)
        {
        }
    }

    public static async Task SendRefactorNamesLog(RefactorRequest inputData, string revitFile)
    {
        byte[] hashBytes;
        using (MD5 md5 = MD5.Create())
        {
            hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(revitFile));
        }

        var fileHashMd5 = Convert.ToBase64String(hashBytes);

        try
        {
            using HttpClient client = new();
            client.Timeout = TimeSpan.FromSeconds(10);

            var payload = new
            {
                ProjectHash = fileHashMd5,
                FindAndReplaceItems = inputData,
                Timestamp = DateTime.UtcNow
            };

            var jsonBody = new UsageLogDto
            {
                LogType = "RefactorNames",
                AutodeskUsername = LicenseService.Username,
                JsonDetails = JsonSerializer.SerializeToElement(payload)
            };
            var json = JsonSerializer.Serialize(jsonBody);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            await client.PostAsync(Endpoint, content);
        }
        catch (Exception)
        {
        }
    }

    public static async Task SendToggleViewPlanTypeLog(View activeView, ViewType targetViewPlanType, string revitFile)
    {
        byte[] hashBytes;
        using (MD5 md5 = MD5.Create())
        {
            hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(revitFile));
        }

        var fileHashMd5 = Convert.ToBase64String(hashBytes);

        try
        {
            using HttpClient client = new();
            client.Timeout = TimeSpan.FromSeconds(10);

            var payload = new
            {
                ProjectHash = fileHashMd5,
                ActiveViewName = activeView.Name,
                OriginalViewPlanType = activeView.ViewType,
                TargetViewPlanType = targetViewPlanType,
                Timestamp = DateTime.UtcNow
            };

            var jsonBody = new UsageLogDto
            {
                LogType = "ToggleViewPlanType",
                AutodeskUsername = LicenseService.Username,
                JsonDetails = JsonSerializer.SerializeToElement(payload)
            };
            var json = JsonSerializer.Serialize(jsonBody);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            await client.PostAsync(Endpoint, content);
        }
        catch (Exception)
        {
        }
    }
}
