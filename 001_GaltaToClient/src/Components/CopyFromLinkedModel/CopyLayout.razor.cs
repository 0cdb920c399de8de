/*
 * Builds the page shell for copying sheets and views from a linked model, written directly as a
 * render tree. It holds MudBlazor's theme, popover, dialog and snackbar providers, then a fixed
 * app bar with a logo and title, and a main content area that renders the routed page Body. Dark
 * mode is read once from ThemeHelper during initialization. It feeds both the theme provider's
 * IsDarkMode parameter and the main container's CSS classes, which choose between the two
 * background rules in the trailing style block.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace GaltaTo.Client.Components.CopyFromLinkedModel;

public class CopyLayout : LayoutComponentBase
{
    /// <summary>
    /// Built once per layout instance and handed to MudThemeProvider, which applies it together
    /// with _darkMode to the components below it.
    /// </summary>
    MudTheme _theme = ThemeHelper.GetMudTheme();

    /// <summary>
    /// Starts with only the base class. OnInitializedAsync may append the dark-mode class before
    /// this is passed as Class to MudMainContent.
    /// </summary>
    string _mainCssClasses = "gardenia-main-content-container";

    bool _drawerOpen;
    /// <summary>
    /// Set only in OnInitializedAsync and false until then, which means the light theme and the
    /// light background.
    /// </summary>
    bool _darkMode;

    /// <summary>
    /// Sequence numbers are literals and unique across the whole method, nested fragments included
    /// (0 to 38), so Blazor's diffing can match frames between renders. Reusing or computing them
    /// would make it mismatch elements. Each Open call must be matched by a Close on the same
    /// builder.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The providers sit outside MudLayout so the theme, and the hosts MudBlazor uses to show
        // popovers, dialogs and snackbars, cover everything the layout renders.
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
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(layoutBuilder => {
            layoutBuilder.OpenComponent<MudAppBar>(12);
            layoutBuilder.AddComponentParameter(13, "Elevation", 1);
            layoutBuilder.AddComponentParameter(14, "Class", "gardenia-main-app-bar");
            layoutBuilder.AddComponentParameter(15, "Fixed", true);
            layoutBuilder.AddComponentParameter(16, "Color", Color.Primary);
            layoutBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(appBarBuilder => {
                appBarBuilder.OpenComponent<MudStack>(18);
                appBarBuilder.AddComponentParameter(19, "Row", true);
                appBarBuilder.AddComponentParameter(20, "AlignItems", (AlignItems?)AlignItems.Center);
                appBarBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(stackBuilder => {
                    stackBuilder.OpenComponent<MudImage>(22);
                    stackBuilder.AddComponentParameter(23, "Src", "images/logo_white.png");
                    stackBuilder.AddComponentParameter(24, "Height", (int?)64);
                    stackBuilder.AddComponentParameter(25, "Width", (int?)80);
                    stackBuilder.CloseComponent();
                    stackBuilder.AddMarkupContent(26, "\r\n            ");
                    stackBuilder.OpenComponent<MudText>(27);
                    stackBuilder.AddComponentParameter(28, "Typo", Typo.h5);
                    stackBuilder.AddComponentParameter(29, "Class", "ml-2");
                    stackBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(textBuilder => {
                        textBuilder.AddMarkupContent(31, "Copy Sheets & Views From Linked Model");
                    }));
                    stackBuilder.CloseComponent();
                }));
                appBarBuilder.CloseComponent();
            }));
            layoutBuilder.CloseComponent();
            layoutBuilder.AddMarkupContent(32, "\r\n    ");
            layoutBuilder.OpenComponent<MudMainContent>(33);
            layoutBuilder.AddComponentParameter(34, "Class", _mainCssClasses);
            layoutBuilder.AddAttribute(35, "ChildContent", (RenderFragment)(contentBuilder => {
                // Body is the page routed into this layout. Placing it inside MudMainContent puts
                // it below the fixed app bar and over the background image.
                contentBuilder.AddContent(36, Body);
            }));
            layoutBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(37, "\r\n\r\n");
        // The light rule lays a white gradient, fading from 80% to 30% opacity, over the image.
        // The dark rule matches only when both classes are present and uses an even 80% black
        // overlay. The container fills the viewport height and hides vertical overflow, so taller
        // content is clipped rather than scrolled by this element.
        builder.AddMarkupContent(38, "<style>\r\n    .gardenia-main-app-bar {\r\n        height: 64px;\r\n    }\r\n\r\n    .gardenia-main-content-container {\r\n        height: calc(100vh);\r\n        overflow-y: hidden;\r\n        background:\r\n            linear-gradient(rgba(255, 255, 255, 0.8), rgba(255, 255, 255, 0.3)),  /* black background */\r\n            url(\"images/05.png\");\r\n        background-size: cover;\r\n        background-position: center bottom;\r\n        background-repeat: no-repeat;\r\n    }\r\n\r\n    .gardenia-main-content-container.dark-mode {\r\n        background:\r\n            linear-gradient(rgba(0, 0, 0, 0.8), rgba(0, 0, 0, 0.8)),  /* black background */\r\n            url(\"images/05.png\");\r\n        background-size: cover;\r\n        background-position: center bottom;\r\n        background-repeat: no-repeat;\r\n    }\r\n</style>");
        
    }

    protected override async Task OnInitializedAsync()
    {
        // The method never awaits, so this finishes before the first render, and the first render
        // already uses the chosen mode.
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
