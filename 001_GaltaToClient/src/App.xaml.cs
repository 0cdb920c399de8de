/*
 * Sets up a WPF app's startup: it configures Serilog file logging, checks two command-line
 * arguments (a port and a secret), and claims a named mutex for that port so that only one
 * instance runs per port. It then opens MainWindow with the port and secret. Bad arguments or a
 * second instance show a message box and shut the app down. Unexpected exceptions are logged,
 * flushed and rethrown, and OnExit disposes the mutex and flushes the log.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using Serilog;

namespace GaltaTo.Client;

public partial class App
{
    /// <summary>
    /// Holds the per-port named mutex; it stays null if startup exits before creating it, which is
    /// why OnExit disposes it with a null check.
    /// </summary>
    private Mutex _mutex;

    /// <summary>
    /// Static, so code inside the window can end the app without an App reference; Current.Shutdown
    /// leads to OnExit.
    /// </summary>
    public static void InitiateShutdownFromBlazor()
    {
        Current.Shutdown();
    }

    private void SetLogger()
    {
        // The log goes under the per-user local app data folder, in
        // GaltaTo\Logs\GaltaTo.Client.log.
        var logFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GaltaTo", "Logs", "GaltaTo.Client.log");
        // Replaces the global Log.Logger used by every Log call here, with daily files capped at
        // 1073741824 bytes each and the 7 newest kept.
        Log.Logger = new LoggerConfiguration()
                    .WriteTo.File(
                        logFilePath,
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                        fileSizeLimitBytes: 1073741824,
                        rollingInterval: RollingInterval.Day,
                        retainedFileCountLimit: 7)
                    .CreateLogger();

        Log.Information("Application started");
    }

    private void Application_Startup(object sender, StartupEventArgs e)
    {
        // The logger is configured first so that the argument checks below can log their failures.
        SetLogger();
            // Both port and secret must be present and non-empty; a single argument, for example,
            // fails here before any parsing.
            if (e.Args.Length < 2 || string.IsNullOrEmpty(e.Args[0]) || string.IsNullOrEmpty(e.Args[1]))
            {
                Log.Error("Application startup failed!");
                Log.Error("A required argument is missing. Please provide the necessary argument.");
                MessageBox.Show(
                    "A required argument is missing. Please provide the necessary argument.",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // Shutdown the application gracefully
                Shutdown();
                return;
            }
        
        // int.Parse throws on a non-numeric port, and that exception ends up in the catch below.
        try
        {
            // Retrieve the argument values.
            var port = int.Parse(e.Args[0]);
            var secret = e.Args[1];

            // Check for valid arguments before proceeding.
            if (port is >= 5476 and <= 5499)
            {
                // Include port number in the mutex name.
                string mutexName = $"GaltaToClient{port}";

                // Passing true asks for initial ownership; firstInstance is false if another
                // process already holds this name (e.g. GaltaToClient5480), so clients can only
                // run side by side on different ports.
                _mutex = new Mutex(true, mutexName, out bool firstInstance);

                if (!firstInstance)
                {
                    Log.Error("GaltaToClient is already running. Shutting down...");
                    MessageBox.Show(
                        "Another instance of the application is already running. Close existing instance to continue.",
                        "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    Shutdown();
                    return;
                }

                Log.Information("Initializing Main Window...");
                 // Create new instance of MainWindow and pass args to it.
                var mainWindow = new MainWindow(port, secret);
                mainWindow.Show();
                Log.Information("Main Window Initialized.");

            }
            else
            {
                // Ports outside 5476–5499, such as 5500, end up here.
                Log.Error("Invalid port argument. Please provide the necessary argument.");
                MessageBox.Show(
                    "Invalid server.",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // Shutdown the application gracefully
                Shutdown();
            }

        }
        catch (Exception error)
        {
            Log.Error(error, "UH OH");
            Log.Information("Application is shutting down");
            // Flushes the log so these entries are written before the exception is rethrown.
            Log.CloseAndFlush();
            System.Console.WriteLine(error);
            throw;
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
               // Release the mutex when the application exits
            _mutex?.Dispose();
            // Runs on each Shutdown path above, including InitiateShutdownFromBlazor.
            Log.Information("Application is shutting down");
            Log.CloseAndFlush();
            base.OnExit(e);
    }
}
