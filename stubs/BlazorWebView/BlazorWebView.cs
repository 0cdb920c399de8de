// Stand-in for the WPF BlazorWebView control (package Microsoft.AspNetCore.Components.WebView.Wpf),
// which isn't served here. It holds only what MainWindow sets, and shows nothing: it is not a
// browser.
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Microsoft.AspNetCore.Components.WebView.Wpf
{
    public class BlazorWebView : Control
    {
        public string HostPage { get; set; }
        public IServiceProvider Services { get; set; }
        public string StartPath { get; set; }
        public RootComponentsCollection RootComponents { get; } = new RootComponentsCollection();
    }

    public class RootComponentsCollection : ObservableCollection<RootComponent>
    {
    }

    public class RootComponent
    {
        public string Selector { get; set; }
        public Type ComponentType { get; set; }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlazorWebViewServiceCollectionExtensions
    {
        public static IServiceCollection AddWpfBlazorWebView(this IServiceCollection services)
        {
            return services;
        }
    }
}
