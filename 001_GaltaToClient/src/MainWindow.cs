using System.Windows;
using Microsoft.AspNetCore.Components.WebView.Wpf;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;

namespace GaltaTo.Client;

/// <summary>
/// Hosts the Blazor screens. The add-in passes the screen's route as the secret, and every screen
/// calls the add-in's server on this port.
/// </summary>
public class MainWindow : Window
{
    public MainWindow(int port, string secret)
    {
        var services = new ServiceCollection();
        services.AddWpfBlazorWebView();
        services.AddMudServices();
        services.AddSingleton(new GardeniaDataService($"http://127.0.0.1:{port}"));

        var blazorWebView = new BlazorWebView
        {
            HostPage = "wwwroot/index.html",
            Services = services.BuildServiceProvider(),
            StartPath = "/" + secret
        };
        blazorWebView.RootComponents.Add(new RootComponent { Selector = "#app", ComponentType = typeof(Routes) });

        Content = blazorWebView;
    }
}
