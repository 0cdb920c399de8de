/*
 * Gives the client two data paths. Remote operations are sent as JSON over HTTP through Flurl, to
 * endpoints appended to a base address. Trade setting sets are stored locally in a LiteDB file
 * under the user's local application data folder. The base address is a static property, so every
 * instance shares it, while each instance builds its own database connection string in the
 * constructor. Each LiteDB method opens the file, does its work and disposes it within one call,
 * so no handle stays open between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GaltaTo.Shared;
using GaltaTo.Shared.Licensing;
using GaltaTo.Shared.Models;
using GaltaTo.Shared.Models.ChangeAssociatedLevel;
using GaltaTo.Shared.Models.RefactorNames;
using GaltaTo.Shared.Models.ParentViews;
using GaltaTo.Toolbar.Models;
using Flurl.Http;
using LiteDB;

namespace GaltaTo.Client
{
    public class GardeniaDataService
    {
        /// <summary>
        /// LiteDB connection string for the local store; each trade-setting method opens a new
        /// database with it rather than keeping one open.
        /// </summary>
        public string DbConn;

        public GardeniaDataService(string connectionString)
        {
            // Writing a static property from an instance constructor means the most recently
            // constructed instance's address replaces the one every earlier instance uses.
            ConnectionString = connectionString;
            // Build a proper file path for the database
            var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // The database file name is then joined to this folder with a literal backslash, so
            // the path is built with a Windows-style separator.
            var galtaToPath = Path.Combine(appDataPath, "GaltaTo");
            // Connection=Shared lets several processes or instances open the same file by locking
            // per operation; the path assumes the GaltaTo folder already exists.
            DbConn = "Filename=" + galtaToPath + "\\Toolbar.db;Connection=Shared;Password=Test";
        }

        /// <summary>
        /// Base address for every HTTP call; each method appends a path beginning with a slash, for
        /// example ConnectionString + "/RunRefactor".
        /// </summary>
        public static string ConnectionString { get; private set; }

        public async Task<List<LinkedModel>> RequestLinkedModels()
        {
            // By default Flurl's GetJsonAsync throws FlurlHttpException on a non-success status,
            // so callers see failures as exceptions rather than null results; the other HTTP
            // methods here behave the same way.
            return await (ConnectionString + "/LoadLinkedModelsEventHandler").GetJsonAsync<List<LinkedModel>>();
        }

        public async Task<RefactorDataResponse> RequestRefactorData()
        {
            return await (ConnectionString + "/RequestRefactorData").GetJsonAsync<RefactorDataResponse>();
        }

        public async Task<RefactorDataResponse> RunRefactor(RefactorRequest payload)
        {
            return await (ConnectionString + "/RunRefactor").PostJsonAsync(payload).ReceiveJson<RefactorDataResponse>();
        }

        public async Task<InitialData> RequestChangeAssociatedLevelData()
        {
            return await (ConnectionString + "/LoadChangeAssociatedLevelEventHandler")
                .GetJsonAsync<InitialData>();
        }

        public async Task<ChangeLevelResponse> BeginChangeAssociatedLevel(BeginChangeLevel beginChangeLevel)
        {
            return await (ConnectionString + "/BeginChangeAssociatedLevel")
                .PostJsonAsync(beginChangeLevel).ReceiveJson<ChangeLevelResponse>();
        }

        public List<TradeSettingSet> LoadTradeSettingSets()
        {
            // The regex replaces everything from Password= up to the next semicolon, so a value
            // such as Password=x;Connection=Shared is logged as Password=***;Connection=Shared.
            Console.WriteLine("Using connection string: " + Regex.Replace(DbConn, "Password=[^;]*", "Password=***"));

            using (var db = new LiteDatabase(DbConn))
            {
                // With no name given, LiteDB names the collection after the type, so all methods
                // here read and write the same TradeSettingSet collection.
                var col = db.GetCollection<TradeSettingSet>();
                Console.WriteLine("Found " + col.Count() + " trade setting sets");
                return col.FindAll().ToList();
            }
        }
        
        public async Task<List<GardeniaViewTemplate>> LoadViewTemplates()
        {
            return await (ConnectionString + "/LoadViewTemplates").GetJsonAsync<List<GardeniaViewTemplate>>();
        }

        public List<TradeSettingSet> SaveTradeSettingSets(List<TradeSettingSet> modifiedTradeSettings)
        {
            using (var db = new LiteDatabase(DbConn))
            {
                var col = db.GetCollection<TradeSettingSet>();
                // Upsert inserts documents whose id is not yet stored and replaces those that are;
                // sets missing from the list are left as they are, so the full collection is read
                // back to return every stored set.
                col.Upsert(modifiedTradeSettings);

                return col.FindAll().ToList();
            }
        }

        public TradeSettingSet SaveTradeSettingSet(TradeSettingSet updatedTradeSettingSet)
        {
            using (var db = new LiteDatabase(DbConn))
            {
                var col = db.GetCollection<TradeSettingSet>();
                col.Upsert(updatedTradeSettingSet);
                // The caller gets back the same instance it passed in, not a fresh read from the
                // file.
                return updatedTradeSettingSet;
            }
        }

        public TradeSettingSet CreateDefaultTradeSettingSet()
        {
            using (var db = new LiteDatabase(DbConn))
            {
                var col = db.GetCollection<TradeSettingSet>();

                // Whether repeated calls add a new document or overwrite an existing one depends
                // on the id the fixture gives the set.
                var tradeSettingSet = DataFixtures.DefaultTradeSettingSet();
                col.Upsert(tradeSettingSet);
                return tradeSettingSet;
            }
        }

        public void DeleteTradeSettingSet(ObjectId tradeSettingSetId)
        {
            using (var db = new LiteDatabase(DbConn))
            {
                var col = db.GetCollection<TradeSettingSet>();
                // The boolean LiteDB returns is discarded, so an id that matches no document
                // completes without any error.
                col.Delete(tradeSettingSetId);
                return;
            }
        }

        public async Task<ProjectSetupConfiguration> ConfigureProjectSetupRequest(ConfigureProjectSetup configureProjectSetup)
        {
            return await (ConnectionString + "/ConfigureProjectSetup").PostJsonAsync(configureProjectSetup)
                .ReceiveJson<ProjectSetupConfiguration>();
        }

        public async Task StartProjectSetupRequest(ProjectSetupConfiguration configureProjectSetup)
        {
            // The response body is never read; the task completes once the server returns a
            // success status.
            await (ConnectionString + "/StartProjectSetup").PostJsonAsync(configureProjectSetup);
        }

        public async Task<BeginCopyFromLinkedModelResponse> BeginCopyFromLinkedModelRequest(BeginCopyFromLinkedModel beginCopyFromLinkedModel)
        {
            return await (ConnectionString + "/BeginCopyFromLinkedModel")
                .PostJsonAsync(beginCopyFromLinkedModel).ReceiveJson<BeginCopyFromLinkedModelResponse>();
        }

        public async Task<ProjectSetupStateBox> GetProjectSetupState()
        {
            return await (ConnectionString + "/ProjectSetupStateBox")
                .GetJsonAsync<ProjectSetupStateBox>();
        }

        public async Task<SearchResultResponse> GetAvailableChildSheets()
        {
            return await (ConnectionString + "/GetAvailableChildSheets")
                .GetJsonAsync<SearchResultResponse>();
        }

        public async Task<CreateParentViewResponse> RunCreateParentView(CreateParentViewRequest requestData)
        {
            return await (ConnectionString + "/RunCreateParentView")
                .PostJsonAsync(requestData)
                .ReceiveJson<CreateParentViewResponse>();
        }

        public async Task<LicenseStatusResponse> GetLicenseStatus()
        {
            return await (ConnectionString + "/GetLicenseStatus")
                .GetJsonAsync<LicenseStatusResponse>();
        }

        public async Task<LicenseStatusResponse> RefetchLicenseClaims()
        {
            return await (ConnectionString + "/RefetchLicenseClaims")
                .GetJsonAsync<LicenseStatusResponse>();
        }

        public async Task<LicenseStatusResponse> ResetLicense()
        {
            return await (ConnectionString + "/ResetLicense")
                .GetJsonAsync<LicenseStatusResponse>();
        }

        public async Task<LoginWithCredentialsResponse> LoginWithCredentials(LoginWithCredentialsRequest request)
        {
            return await (ConnectionString + "/LoginWithCredentials")
                .PostJsonAsync(request)
                .ReceiveJson<LoginWithCredentialsResponse>();
        }
    }
}
