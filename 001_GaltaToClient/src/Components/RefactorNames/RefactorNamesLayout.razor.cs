using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace GaltaTo.Client.Components.RefactorNames
{
    /// <summary>
    /// Page frame: app bar with logo, and a main area whose background follows the light or dark
    /// setting.
    /// </summary>
    public class RefactorNamesLayout : LayoutComponentBase
    {
        private bool _drawerOpen;
        private bool _darkMode;
        private MudTheme _theme = ThemeHelper.GetMudTheme();
        private string _mainCssClasses = "gardenia-main-content-container";

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // The theme, popover, dialog and snackbar providers are rendered before the layout so
            // pages inside Body can open popovers, dialogs and snackbars.
            __builder.OpenComponent<MudThemeProvider>(0);
            __builder.AddComponentParameter(1, "Theme", (object)this._theme);
            // The value passed here is read when rendering, so it follows whatever
            // OnInitializedAsync set before the first render.
            __builder.AddComponentParameter(2, "IsDarkMode", (object)this._darkMode);
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\r\n");
            __builder.OpenComponent<MudPopoverProvider>(4);
            __builder.CloseComponent();
            __builder.AddMarkupContent(5, "\r\n");
            __builder.OpenComponent<MudDialogProvider>(6);
            __builder.CloseComponent();
            __builder.AddMarkupContent(7, "\r\n\r\n");
            __builder.OpenComponent<MudSnackbarProvider>(8);
            __builder.CloseComponent();
            __builder.AddMarkupContent(9, "\r\n\r\n\r\n");
            __builder.OpenComponent<MudLayout>(10);
            __builder.AddAttribute(11, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<MudAppBar>(12);
                __builder2.AddComponentParameter(13, "Elevation", (object)1);
                __builder2.AddComponentParameter(14, "Class", (object)"gardenia-main-app-bar");
                __builder2.AddComponentParameter(15, "Color", (object)Color.Primary);
                __builder2.AddAttribute(16, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<MudStack>(17);
                    __builder3.AddComponentParameter(18, "Row", (object)true);
                    __builder3.AddAttribute(19, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenComponent<MudImage>(20);
                        __builder4.AddComponentParameter(21, "Src", (object)"images/logo_white.png");
                        __builder4.AddComponentParameter(22, "Height", (object)(int?)64);
                        __builder4.AddComponentParameter(23, "Width", (object)(int?)80);
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(24, "\r\n        ");
                    __builder3.OpenComponent<MudSpacer>(25);
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(26, "\r\n    ");
                __builder2.OpenComponent<MudMainContent>(27);
                __builder2.AddComponentParameter(28, "Class", (object)this._mainCssClasses);
                // Body is the page rendered inside this layout; it fills the main area under the
                // app bar.
                __builder2.AddAttribute(29, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(30, this.Body)));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(31, "\r\n\r\n");
            // The dark-mode rule must come after the base rule and keep the same class pair, so
            // its darker overlay wins over the light one; both keep the same background image.
            __builder.AddMarkupContent(32, "<style>\r\n    .gardenia-main-app-bar {\r\n        height: 64px;\r\n    }\r\n\r\n    .gardenia-main-content-container {\r\n        height: calc(100vh);\r\n        overflow-y: hidden;\r\n        background:\r\n            linear-gradient(rgba(255, 255, 255, 0.8), rgba(255, 255, 255, 0.3)),  /* black background */\r\n            url(\"images/05.png\");\r\n        background-size: cover;\r\n        background-position: center bottom;\r\n        background-repeat: no-repeat;\r\n    }\r\n    \r\n    .gardenia-main-content-container.dark-mode {\r\n        background:\r\n            linear-gradient(rgba(0, 0, 0, 0.8), rgba(0, 0, 0, 0.8)),  /* black background */\r\n            url(\"images/05.png\");\r\n        background-size: cover;\r\n        background-position: center bottom;\r\n        background-repeat: no-repeat;\r\n    }\r\n</style>");
        }

        /// <summary>
        /// Nothing in this layout calls this toggle or reads the drawer flag.
        /// </summary>
        private void DrawerToggle()
        {
            _drawerOpen = !_drawerOpen;
        }


        protected override async Task OnInitializedAsync()
        {
            // Dark mode is read once at start; a later theme change does not update the layout
            // until it is built again.
            _darkMode = ThemeHelper.IsDarkMode();
            if (_darkMode)
            {
                // Appending keeps the base class, so the dark-mode style only applies alongside
                // it. This runs once per component instance, so the suffix is never added twice.
                _mainCssClasses = $"{_mainCssClasses} dark-mode";
            }
        }
    }
}
