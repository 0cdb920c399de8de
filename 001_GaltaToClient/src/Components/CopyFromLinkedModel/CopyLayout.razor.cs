using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace GaltaTo.Client.Components.CopyFromLinkedModel;

public class CopyLayout : LayoutComponentBase
{
    /// <summary>
    /// The theme is built once per layout instance and shared by every page rendered inside it.
    /// </summary>
    MudTheme _theme = ThemeHelper.GetMudTheme();

    string _mainCssClasses = "gardenia-main-content-container";

    bool _drawerOpen;
    bool _darkMode;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The theme, popover, dialog and snackbar providers sit once at the layout root, so every
        // page using this layout can open popups, dialogs and notifications without adding its own
        // providers.
        __builder.OpenComponent<global::MudBlazor.MudThemeProvider>(0);
        __builder.AddComponentParameter(1, "Theme", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.MudTheme>(_theme));
        // The same flag drives the CSS class on the main content, so the MudBlazor palette and the
        // background image always start in the same mode.
        __builder.AddComponentParameter(2, "IsDarkMode", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(_darkMode));
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\r\n");
        __builder.OpenComponent<global::MudBlazor.MudPopoverProvider>(4);
        __builder.CloseComponent();
        __builder.AddMarkupContent(5, "\r\n");
        __builder.OpenComponent<global::MudBlazor.MudDialogProvider>(6);
        __builder.CloseComponent();
        __builder.AddMarkupContent(7, "\r\n\r\n");
        __builder.OpenComponent<global::MudBlazor.MudSnackbarProvider>(8);
        __builder.CloseComponent();
        __builder.AddMarkupContent(9, "\r\n\r\n\r\n");
        __builder.OpenComponent<global::MudBlazor.MudLayout>(10);
        __builder.AddAttribute(11, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<global::MudBlazor.MudAppBar>(12);
            __builder2.AddComponentParameter(13, "Elevation", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(1));
            __builder2.AddComponentParameter(14, "Class", "gardenia-main-app-bar");
            __builder2.AddComponentParameter(15, "Fixed", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
            __builder2.AddComponentParameter(16, "Color", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(global::MudBlazor.Color.Primary));
            __builder2.AddAttribute(17, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenComponent<global::MudBlazor.MudStack>(18);
                __builder3.AddComponentParameter(19, "Row", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                __builder3.AddComponentParameter(20, "AlignItems", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.AlignItems?>(global::MudBlazor.AlignItems.Center));
                __builder3.AddAttribute(21, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.OpenComponent<global::MudBlazor.MudImage>(22);
                    __builder4.AddComponentParameter(23, "Src", "images/logo_white.png");
                    __builder4.AddComponentParameter(24, "Height", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int32>>(64));
                    __builder4.AddComponentParameter(25, "Width", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int32>>(80));
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(26, "\r\n            ");
                    __builder4.OpenComponent<global::MudBlazor.MudText>(27);
                    __builder4.AddComponentParameter(28, "Typo", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.h5));
                    __builder4.AddComponentParameter(29, "Class", "ml-2");
                    __builder4.AddAttribute(30, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                        __builder5.AddMarkupContent(31, "Copy Sheets & Views From Linked Model");
                    }));
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(32, "\r\n    ");
            __builder2.OpenComponent<global::MudBlazor.MudMainContent>(33);
            // The class string is read on each render, so it must hold its final value before
            // first render.
            __builder2.AddComponentParameter(34, "Class", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(_mainCssClasses));
            __builder2.AddAttribute(35, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                // The routed page content renders here, beneath the fixed app bar.
                __builder3.AddContent(36, Body);
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(37, "\r\n\r\n");
        // The content area is fixed at the full viewport height with vertical overflow hidden, so
        // pages placed in Body must scroll their own content. The light overlay fades from 0.8 to
        // 0.3 white toward the bottom, letting more of the image show there. The dark overlay
        // stays at 0.8 black throughout.
        __builder.AddMarkupContent(38, "<style>\r\n    .gardenia-main-app-bar {\r\n        height: 64px;\r\n    }\r\n\r\n    .gardenia-main-content-container {\r\n        height: calc(100vh);\r\n        overflow-y: hidden;\r\n        background:\r\n            linear-gradient(rgba(255, 255, 255, 0.8), rgba(255, 255, 255, 0.3)),  /* black background */\r\n            url(\"images/05.png\");\r\n        background-size: cover;\r\n        background-position: center bottom;\r\n        background-repeat: no-repeat;\r\n    }\r\n\r\n    .gardenia-main-content-container.dark-mode {\r\n        background:\r\n            linear-gradient(rgba(0, 0, 0, 0.8), rgba(0, 0, 0, 0.8)),  /* black background */\r\n            url(\"images/05.png\");\r\n        background-size: cover;\r\n        background-position: center bottom;\r\n        background-repeat: no-repeat;\r\n    }\r\n</style>");
        
    }

    protected override async Task OnInitializedAsync()
    {
        // The theme is read only at initialization. A theme change made while this layout is alive
        // does not update the provider or the background until the layout is created again.
        _darkMode = ThemeHelper.IsDarkMode();

        if (_darkMode)
        {
            // The leading space keeps this a separate class, so the
            // ".gardenia-main-content-container.dark-mode" rule in the style block applies. It runs
            // once per layout instance, so the suffix is never added twice.
            _mainCssClasses += " dark-mode";
        }
    }

    void DrawerToggle()
    {
        _drawerOpen = !_drawerOpen;
    }

}
