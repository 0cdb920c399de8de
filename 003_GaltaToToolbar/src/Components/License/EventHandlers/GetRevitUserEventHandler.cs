/*
 * Reads the Revit login user id, stores it as the license username and runs license initialization
 * synchronously on the Revit thread. When claim loading leaves errors, they are written to the
 * console and the license client window is opened.
 */
using System;
using System.Threading.Tasks;
using Autodesk.Revit.UI;
using GaltaTo.Shared;
using GaltaTo.Shared.Licensing;
using GaltaTo.Toolbar.Helpers;

namespace GaltaTo.Toolbar.Components.License.EventHandlers
{
    public class GetRevitUserEventHandler : IExternalEventHandler
    {
        public void Execute(UIApplication app)
        {
            Console.WriteLine("Username: " + app.Application.Username);
            Console.WriteLine("Login User Id: " + app.Application.LoginUserId);

            // LoginUserId, not the display Username, is stored; InitializeLicenseService passes it
            // to the Autodesk login attempt.
            Toolbar.LicenseService.Username = app.Application.LoginUserId;
            
            // Task.Run moves the async work to the thread pool while GetResult blocks the Revit
            // thread until it ends; the returned flag is not used, the branch reads HasErrors
            // instead.
            var hasNoErrors = Task.Run(async () => await Toolbar.LicenseService.InitializeLicenseService()).GetAwaiter().GetResult();
            // A failed Autodesk login only sets RequirePasswordLogin and leaves HasErrors
            // unchanged, so the window opens here only for claim loading errors.
            if (Toolbar.LicenseService.HasErrors)
            {
                Console.WriteLine("Error while getting license.");
                foreach (var err in Toolbar.LicenseService.ErrorMessages) { Console.WriteLine(err); }
                Toolbar.ClientProcess = RevitHelpers.LaunchClientApp("LicenseMain", Toolbar.AppFilePath);
            }
        }

        public string GetName()
        {
            return "GetRevitUserEventHandler";
        }
    }
}
