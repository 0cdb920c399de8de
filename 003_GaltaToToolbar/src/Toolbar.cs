/*
 * Starts the add-in inside Revit. At startup it records the install path and Revit version, hooks
 * an assembly resolver, picks a free loopback port, prepares a local LiteDB file and seeds default
 * trade settings. It then builds the ribbon and starts an HTTP server on that port, whose routes
 * pass requests to the event router. Static fields hold the state shared across the process, such
 * as the connection string, the port, the router and the project setup state box. The order of
 * steps inside OnStartup matters, because the connection string, the port and the router must be
 * set before the steps that read them.
 */
using GaltaTo.Shared;
using GaltaTo.Shared.Models;
using GaltaTo.Toolbar.Components.License;
using GaltaTo.Toolbar.Components.License.EventHandlers;
using GaltaTo.Toolbar.Components.Router;
using GaltaTo.Toolbar.Models;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using LiteDB;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using WatsonWebserver;
using WatsonWebserver.Core;


namespace GaltaTo.Toolbar
{
    public class Toolbar : IExternalApplication
    {
        #region app properties/variables
        private static UIControlledApplication _application;
        public static RevitVersionEnum RevitVersion;
        /// <summary>
        /// Null until OnStartup sets it, so any database access before startup has no connection
        /// string to use.
        /// </summary>
        public static string DbConn;
        public static string DbPass = "<db-password>";
        public static string AppFilePath;
        public static ExternalEvent GetRevitUserEventHandler;
        /// <summary>
        /// Inclusive range scanned for the server port: 5476 through 5499, which is 24 candidates.
        /// WatsonPort receives the first free one, or -1.
        /// </summary>
        public static int StartPort = 5476;
        public static int EndPort = 5499;
        public static int WatsonPort;

        /// <summary>
        /// Members run in release-year order from Nineteen (0) to Thirty (11), so ordinal
        /// comparisons between them follow release order.
        /// </summary>
        public enum RevitVersionEnum
        {
            Nineteen,
            Twenty,
            TwentyOne,
            TwentyTwo,
            TwentyThree,
            TwentyFour,
            TwentyFive,
            TwentySix,
            TwentySeven,
            TwentyEight,
            TwentyNine,
            Thirty
        }

        #region State objects
        public static Process ClientProcess { get; set; }
        /// <summary>
        /// Created once per process and returned as JSON by the /ProjectSetupStateBox route.
        /// </summary>
        public static ProjectSetupStateBox ProjectSetupStateBox = new ProjectSetupStateBox();
        public static EventRouter Router { get; set; }
        public static LicenseService LicenseService = new LicenseService();
        #endregion
        #endregion
        private System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Keeps only the simple name from the requested display name, so "LiteDB, Version=...,
            // Culture=neutral" becomes LiteDB.dll. It then looks for that file beside this
            // add-in's own DLL.
            string assemblyName = args.Name.Split(',')[0] + ".dll";
            string assemblyPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), assemblyName);
            if (File.Exists(assemblyPath))
            {
                return Assembly.LoadFrom(assemblyPath);
            }
            // Returning null tells the runtime that this handler could not supply the assembly.
            return null;
        }
        public Result OnStartup(UIControlledApplication application){
            // INITIALIZE COMMON PROPERTIES
            AppFilePath = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\GaltaTo\\Settings", "InstallPath", "C:\\Program Files (x86)\\GaltaTo")?.ToString() ?? "C:\\Program Files (x86)\\GaltaTo";
            // The version string is mapped once and kept for the session; GetRevitVersion falls
            // back to TwentyOne for versions it does not list.
            RevitVersion = GetRevitVersion(application);

            // ASSEMBLY RESOLVER SET UP
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            // FIND PORT FOR WATSON SERVER
            WatsonPort = FindOpenPort(StartPort, EndPort);

            // The assembly resolver is already hooked at this point, so later loads of libraries
            // shipped beside the add-in can be found in its folder. WatsonPort may be -1 if the
            // port scan found nothing.
            _application = application;
            // Per-user folder under LocalApplicationData. CreateDirectory runs only when the
            // folder is missing, and LiteDB creates the database file inside it the first time the
            // file is opened.
            var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\GaltaTo";
            if(!Directory.Exists(appDataFolder)){
                Directory.CreateDirectory(appDataFolder);
            }
            
            DbConn = "Filename="+appDataFolder+"\\Toolbar.db;Connection=Shared;Password=Test";
            // Must come after the DbConn assignment, because it opens the database with that
            // string.
            CheckSeedTradeSettings();
            SetupRibbon(application);

            // The router has to exist before StartWatsonServer, because route registration creates
            // delegates bound to Router's instance methods, and a null Router would throw
            // NullReferenceException there.
            Router = new EventRouter();
            StartWatsonServer();
            // Created during startup but only raised by ApplicationInitialized_handler. Its
            // handler then runs whenever Revit next lets external events execute.
            GetRevitUserEventHandler = ExternalEvent.Create(new GetRevitUserEventHandler() as IExternalEventHandler);
            application.ControlledApplication.ApplicationInitialized += ApplicationInitialized_handler;
            return Result.Succeeded;
        }

        public void ApplicationInitialized_handler(object sender, ApplicationInitializedEventArgs applicationInitializedEventArgs) {
            // Raise only queues the request; the handler's work happens later, in Revit's API
            // context.
            GetRevitUserEventHandler.Raise();
        }
        public Result OnShutdown(UIControlledApplication application)
        {
            try{
                // ClientProcess is null if no client was started, and Kill throws if the process
                // has already exited. Either exception is swallowed, so shutdown still reports
                // success.
                ClientProcess.Kill();
            }catch(Exception){

            }

            return Result.Succeeded;
        }
        private void SetupRibbon(UIControlledApplication application)
        {
            // Every button binds, by full class name, to a command inside this same DLL, and loads
            // its icons from the Assets folder beside it.
            string assemblyLocation = Assembly.GetExecutingAssembly().Location;

            // All three panels created below are placed on this one tab.
            application.CreateRibbonTab("GaltaTo");
            RibbonPanel panel = application.CreateRibbonPanel("GaltaTo", "Project Setup");
            RibbonPanel licensePanel = application.CreateRibbonPanel("GaltaTo", "License & Support");
            {
                //BUTTONS
                PushButtonData copyFromLinkedModelButton = new PushButtonData("copyFromLinkedModelBtn", "Copy From\nLinked Model", assemblyLocation, "GaltaTo.Toolbar.Components.CopyFromLinkedModel.Buttons.CopyFromLinkedModelCommand")
                {
                    AvailabilityClassName = "GaltaTo.Toolbar.Components.CopyFromLinkedModel.Buttons.CopyFromLinkedModelAvailability"
                };

                // The 32-pixel image is the large ribbon icon and the 16-pixel image is the small
                // one. Both are absolute file paths built from the DLL's folder.
                copyFromLinkedModelButton.LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(assemblyLocation) + "\\Assets\\Copy32.png"));
                copyFromLinkedModelButton.Image = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(assemblyLocation) + "\\Assets\\Copy16.png"));
                // AddItem places each button after those already on the panel, so the order of
                // these calls is the order shown on screen.
                panel.AddItem(copyFromLinkedModelButton);

                PushButtonData projectSetupButton = new PushButtonData("projectSetupBtn", "New Setup", assemblyLocation, "GaltaTo.Toolbar.Components.ProjectSetup.Buttons.ProjectSetupCommand")
                {
                    AvailabilityClassName = "GaltaTo.Toolbar.Components.ProjectSetup.Buttons.ProjectSetupAvailability"

                };

                projectSetupButton.LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(assemblyLocation) + "\\Assets\\New32.png"));
                projectSetupButton.Image = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(assemblyLocation) + "\\Assets\\New16.png"));
                panel.AddItem(projectSetupButton);

                PushButtonData refactorNamesButton = new PushButtonData("refactorNamesBtn", "Find & Replace", assemblyLocation, "GaltaTo.Toolbar.Components.RefactorNames.Buttons.RefactorNamesCommand")
                {
                    AvailabilityClassName = "GaltaTo.Toolbar.Components.RefactorNames.Buttons.RefactorNamesAvailability"
                };

                refactorNamesButton.LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(assemblyLocation) + "\\Assets\\Find32.png"));
                refactorNamesButton.Image = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(assemblyLocation) + "\\Assets\\Find16.png"));
                panel.AddItem(refactorNamesButton);


                // Create Parent Views Panel
                var parentViewsPanel = application.CreateRibbonPanel("GaltaTo", "Views");

                PushButtonData createParentViewButton = new PushButtonData("CreateParentView", "Create Parent View", assemblyLocation, "GaltaTo.Toolbar.Components.CreateParentView.Buttons.CreateParentViewCommand")
                {
                    AvailabilityClassName = "GaltaTo.Toolbar.Components.CreateParentView.Buttons.CreateParentViewAvailability"
                };

                createParentViewButton.LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(assemblyLocation) + "\\Assets\\ParentizeIcon32.png"));
                createParentViewButton.Image = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(assemblyLocation) + "\\Assets\\ParentizeIcon16.png"));

                // Create Parent View, Toggle Active View Type and Change Associated Level are the
                // items on the Views panel.
                parentViewsPanel.AddItem(createParentViewButton);

                PushButtonData toggleViewPlanTypeButton = new PushButtonData("ToggleViewPlanType", "Toggle Active View Type", assemblyLocation, "GaltaTo.Toolbar.Components.ToggleViewPlanType.Buttons.ToggleViewPlanTypeCommand")
                {
                    AvailabilityClassName = "GaltaTo.Toolbar.Components.ToggleViewPlanType.Buttons.ToggleViewPlanTypeAvailability"
                };

                toggleViewPlanTypeButton.LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(assemblyLocation) + "\\Assets\\Switch32.png"));
                toggleViewPlanTypeButton.Image = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(assemblyLocation) + "\\Assets\\Switch16.png"));

                parentViewsPanel.AddItem(toggleViewPlanTypeButton);

                PushButtonData changeAssociatedLevelButton = new PushButtonData("ChangeAssociatedLevel", "Change Associated Level", assemblyLocation, "GaltaTo.Toolbar.Components.ChangeAssociatedLevel.Buttons.ChangeAssociatedLevelCommand")
                {
                    AvailabilityClassName = "GaltaTo.Toolbar.Components.ChangeAssociatedLevel.Buttons.ChangeAssociatedLevelAvailability"
                };

                changeAssociatedLevelButton.LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(assemblyLocation) + "\\Assets\\ChangeLevel32.png"));
                changeAssociatedLevelButton.Image = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(assemblyLocation) + "\\Assets\\ChangeLevel16.png"));

                parentViewsPanel.AddItem(changeAssociatedLevelButton);

                //Import Titleblocks
                PushButtonData importTitleblocksButton = new PushButtonData("ImportTitleblocks", "Import Titleblocks from Linked Models", assemblyLocation, "GaltaTo.Toolbar.Components.ImportTitleblocks.Buttons.ImportTitleblocksCommand")
                {
                    AvailabilityClassName = "GaltaTo.Toolbar.Components.ImportTitleblocks.Buttons.ImportTitleblocksAvailability"
                };

                importTitleblocksButton.LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(assemblyLocation) + "\\Assets\\TitleblockImport32.png"));
                importTitleblocksButton.Image = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(assemblyLocation) + "\\Assets\\TitleblockImport16.png"));

                // The titleblock import button goes on the Project Setup panel, after Find &
                // Replace, not on the Views panel.
                panel.AddItem(importTitleblocksButton);

                // Licensing


                PushButtonData licenseButton = new PushButtonData("LicenseButton", "License", assemblyLocation, "GaltaTo.Toolbar.Components.License.Buttons.LicenseCommand")
                {
                    AvailabilityClassName = "GaltaTo.Toolbar.Components.License.Buttons.LicenseAvailability"
                };

                licenseButton.LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(assemblyLocation) + "\\Assets\\License32.png"));
                licenseButton.Image = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(assemblyLocation) + "\\Assets\\License16.png"));

                // The license button is the only item on the License & Support panel.
                licensePanel.AddItem(licenseButton);

            }
        }
        private void StartWatsonServer()
        {
            var settings = new WebserverSettings
            {
                Hostname = "127.0.0.1",
                Port = WatsonPort
            };


            // EmptyResponse answers any request that matches none of the routes registered below.
            var server = new Webserver(settings, EmptyResponse);

            // Add routes for different event handlers
            server.Routes.PreAuthentication.Parameter.Add(WatsonWebserver.Core.HttpMethod.GET, "/ProjectSetupStateBox", GetProjectSetupStateBox);
            // The fixed /ProjectSetupStateBox path is listed first. Any other single-segment GET
            // or POST goes to the router with that segment as eventName, and two-segment GETs also
            // pass a resourceId.
            server.Routes.PreAuthentication.Parameter.Add(WatsonWebserver.Core.HttpMethod.GET, "/{eventName}", Router.RouteRequestAsync);
            server.Routes.PreAuthentication.Parameter.Add(WatsonWebserver.Core.HttpMethod.POST, "/{eventName}", Router.RouteRequestAsync);
            server.Routes.PreAuthentication.Parameter.Add(WatsonWebserver.Core.HttpMethod.GET, "/{eventName}/{resourceId}", Router.RouteResourceRequestAsync);

            server.Start();

            Console.WriteLine("Watson server started.");
        }
        private async Task GetProjectSetupStateBox(HttpContextBase ctx)
        {
            // Serializes the static state box again on every request, so each caller sees its
            // state at that moment rather than a copy taken at startup.
            string json = System.Text.Json.JsonSerializer.Serialize(ProjectSetupStateBox);
            await ctx.Response.Send(json);
        }


        private static async Task EmptyResponse(HttpContextBase ctx)
        {
            await ctx.Response.Send("Empty Request.");
        }
        private void CheckSeedTradeSettings()
        {

            Console.WriteLine("Checking trade settings.");
            // Opens and disposes the database within this call; Connection=Shared lets other
            // openers of the same file work alongside it.
            using (var db = new LiteDatabase(DbConn))
            {
                ILiteCollection<TradeSettingSet> settings = db.GetCollection<TradeSettingSet>();
                // Seeds the defaults only when the collection is empty; any existing set,
                // including one that was edited, is left untouched.
                if (settings.Count() == 0)
                {
                    TradeSettingSet tradeSettingSet = DataFixtures.DefaultTradeSettingSet();
                    settings.Insert(tradeSettingSet);
                }
            }
        }
        // Function to find an open port between two numbers
        public static int FindOpenPort(int startPort, int endPort)
        {
            // Scans upward and stops at the first free port, and the end port is included. For
            // example, if 5476 and 5477 are busy, the result is 5478.
            for (int port = startPort; port <= endPort; port++)
            {
                if (IsPortAvailable(port))
                {
                    return port; // Return the first available port
                }
            }

            // -1 means that every port in the range failed to bind.
            return -1; // Return -1 if no port is available
        }

        // Check if a port is available
        private static bool IsPortAvailable(int port)
        {
            try
            {
                // The test is to bind a loopback listener briefly. If Start succeeds, the listener
                // is stopped at once so the port is free again for the server.
                using (var listener = new TcpListener(IPAddress.Loopback, port))
                {
                    listener.Start();
                    listener.Stop();
                    return true; // Port is available
                }
            }
            catch (SocketException)
            {
                // A SocketException from Start, typically because the address is already in use,
                // marks the port as unavailable.
                return false; // Port is not available
            }
        }
        private RevitVersionEnum GetRevitVersion(UIControlledApplication application){
            string revitVersionString = application.ControlledApplication.VersionNumber;

            // TwentyOne is the result for any version string the switch does not list, such as
            // "2018" or "2029".
            RevitVersionEnum revitVersion = RevitVersionEnum.TwentyOne;
            // VersionNumber is matched as exact text. Only "2019" through "2028" map to their own
            // members, so this method never returns TwentyNine or Thirty.
            switch(revitVersionString){
                case "2019":
                    revitVersion = RevitVersionEnum.Nineteen;
                    break;
                case "2020":
                    revitVersion = RevitVersionEnum.Twenty;
                    break;
                case "2021":
                    revitVersion = RevitVersionEnum.TwentyOne;
                    break;
                case "2022":
                    revitVersion = RevitVersionEnum.TwentyTwo;
                    break;
                case "2023":
                    revitVersion = RevitVersionEnum.TwentyThree;
                    break;
                case "2024":
                    revitVersion = RevitVersionEnum.TwentyFour;
                    break;
                case "2025":
                    revitVersion = RevitVersionEnum.TwentyFive;
                    break;
                case "2026":
                    revitVersion = RevitVersionEnum.TwentySix;
                    break;
                case "2027":
                    revitVersion = RevitVersionEnum.TwentySeven;
                    break;
                case "2028":
                    revitVersion = RevitVersionEnum.TwentyEight;
                    break;
                }

            return revitVersion;
        }
    }
}
