/*
 * Builds the app's page layout by hand with a RenderTreeBuilder. It places the MudBlazor theme,
 * popover, dialog and snackbar providers at the root, then a MudLayout with an app bar showing a
 * logo and, below it, the routed page. At initialization it asks ThemeHelper whether dark mode is
 * on. It passes that flag to the theme provider and adds a dark-mode class to the main container,
 * so the inline style block switches to the darker background.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace GaltaTo.Client.Components.RefactorNames
{
    public class RefactorNamesLayout : LayoutComponentBase
    {
        private bool _drawerOpen;
        private bool _darkMode;
        /// <summary>
        /// Built once per layout instance and handed unchanged to MudThemeProvider on every render.
        /// </summary>
        private MudTheme _theme = ThemeHelper.GetMudTheme();
        /// <summary>
        /// Starts as the base class alone; OnInitializedAsync may append dark-mode, and the result
        /// becomes the Class of MudMainContent.
        /// </summary>
        private string _mainCssClasses = "gardenia-main-content-container";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Each numeric argument is a fixed sequence number that the renderer uses to match
            // nodes between renders, and nested fragments continue the same count. The providers
            // sit at the root so MudBlazor popovers, dialogs and snackbars opened from pages in
            // this layout have a host.
            builder.OpenComponent<MudThemeProvider>(0);
            builder.AddComponentParameter(1, "Theme", _theme);
            builder.AddComponentParameter(2, "IsDarkMode", _darkMode);
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n");
            builder.OpenComponent<MudPopoverProvider>(4);
            builder.CloseComponent();
            builder.AddMarkupContent(5, "\r\n");
            builder.OpenComponent<MudDialogProvider>(6);
            builder.CloseComponent();
            builder.AddMarkupContent(7, "\r\n\r\n");
            builder.OpenComponent<MudSnackbarProvider>(8);
            builder.CloseComponent();
            builder.AddMarkupContent(9, "\r\n\r\n\r\n");
            builder.OpenComponent<MudLayout>(10);
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(layoutBuilder =>
            {
                layoutBuilder.OpenComponent<MudAppBar>(12);
                layoutBuilder.AddComponentParameter(13, "Elevation", 1);
                layoutBuilder.AddComponentParameter(14, "Class", "gardenia-main-app-bar");
                layoutBuilder.AddComponentParameter(15, "Color", Color.Primary);
                layoutBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(appBarBuilder =>
                {
                    appBarBuilder.OpenComponent<MudStack>(17);
                    appBarBuilder.AddComponentParameter(18, "Row", true);
                    appBarBuilder.AddAttribute(19, "ChildContent", (RenderFragment)(stackBuilder =>
                    {
                        stackBuilder.OpenComponent<MudImage>(20);
                        stackBuilder.AddComponentParameter(21, "Src", "images/logo_white.png");
                        // Cast to int? to match MudImage's nullable Height and Width parameters.
                        stackBuilder.AddComponentParameter(22, "Height", (int?)64);
                        stackBuilder.AddComponentParameter(23, "Width", (int?)80);
                        stackBuilder.CloseComponent();
                    }));
                    appBarBuilder.CloseComponent();
                    appBarBuilder.AddMarkupContent(24, "\r\n        ");
                    appBarBuilder.OpenComponent<MudSpacer>(25);
                    appBarBuilder.CloseComponent();
                }));
                layoutBuilder.CloseComponent();
                layoutBuilder.AddMarkupContent(26, "\r\n    ");
                layoutBuilder.OpenComponent<MudMainContent>(27);
                layoutBuilder.AddComponentParameter(28, "Class", _mainCssClasses);
                // Body is the routed page's content, rendered inside the main content area.
                layoutBuilder.AddAttribute(29, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(30, Body)));
                layoutBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(31, "\r\n\r\n");
            // The dark-mode rule matches only an element carrying both classes, so it takes effect
            // only after OnInitializedAsync has appended dark-mode to _mainCssClasses.
            builder.AddMarkupContent(32, "<style>\r\n    .gardenia-main-app-bar {\r\n        height: 64px;\r\n    }\r\n\r\n    .gardenia-main-content-container {\r\n        height: calc(100vh);\r\n        overflow-y: hidden;\r\n        background:\r\n            linear-gradient(rgba(255, 255, 255, 0.8), rgba(255, 255, 255, 0.3)),  /* black background */\r\n            url(\"images/05.png\");\r\n        background-size: cover;\r\n        background-position: center bottom;\r\n        background-repeat: no-repeat;\r\n    }\r\n    \r\n    .gardenia-main-content-container.dark-mode {\r\n        background:\r\n            linear-gradient(rgba(0, 0, 0, 0.8), rgba(0, 0, 0, 0.8)),  /* black background */\r\n            url(\"images/05.png\");\r\n        background-size: cover;\r\n        background-position: center bottom;\r\n        background-repeat: no-repeat;\r\n    }\r\n</style>");
        }

        private void DrawerToggle()
        {
            _drawerOpen = !_drawerOpen;
        }


        protected override async Task OnInitializedAsync()
        {
            // Read only here, so a later change reported by ThemeHelper does not restyle this
            // layout instance. Example: with dark mode on, the class string becomes
            // "gardenia-main-content-container dark-mode".
            _darkMode = ThemeHelper.IsDarkMode();
            if (_darkMode)
            {
                _mainCssClasses = $"{_mainCssClasses} dark-mode";
            }
        }
    }
}
