/*
 * Layout for the trade settings import page. It sets up the MudBlazor theme, popover, dialog and
 * snackbar providers, then an app bar with a logo and a link back to TradeSettings above the page
 * body. At initialization it reads the dark mode setting from ThemeHelper once and appends "dark"
 * or "light" to the main content class, which selects one of the two background tints in the
 * embedded style block.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace GaltaTo.Client.Components.TradeSettingsImport;

public class TradeSettingsImportLayout : LayoutComponentBase
{
    private bool _drawerOpen;

    /// <summary>
    /// The trailing space lets OnInitializedAsync append a second class, giving for example
    /// "gardenia-main-content-container dark", which matches the
    /// .gardenia-main-content-container.dark rule.
    /// </summary>
    private string _mainClass = "gardenia-main-content-container ";
    private MudTheme _theme = ThemeHelper.GetMudTheme();
    private bool _darkMode = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudThemeProvider>(0);
        builder.AddAttribute(1, "Theme", _theme);
        // _darkMode is assigned only in OnInitializedAsync, so the theme mode is fixed for the
        // lifetime of this layout.
        builder.AddAttribute(2, "IsDarkMode", _darkMode);
        builder.CloseComponent();

        builder.OpenComponent<MudPopoverProvider>(3);
        builder.CloseComponent();

        // The dialog provider must be in the render tree for IDialogService dialogs, such as the
        // duplicate-name message box on the import page, to appear.
        builder.OpenComponent<MudDialogProvider>(4);
        builder.CloseComponent();

        builder.OpenComponent<MudSnackbarProvider>(5);
        builder.CloseComponent();

        builder.OpenComponent<MudLayout>(6);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(layout =>
        {
            layout.OpenComponent<MudAppBar>(8);
            layout.AddAttribute(9, "Elevation", 1);
            layout.AddAttribute(10, "Class", "gardenia-main-app-bar");
            layout.AddAttribute(11, "Color", Color.Primary);
            layout.AddAttribute(12, "ChildContent", (RenderFragment)(appBar =>
            {
                appBar.OpenComponent<MudStack>(13);
                appBar.AddAttribute(14, "Row", true);
                appBar.AddAttribute(15, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<MudImage>(16);
                    row.AddAttribute(17, "Src", "images/logo_white.png");
                    row.AddAttribute(18, "Height", (int?)64);
                    row.AddAttribute(19, "Width", (int?)80);
                    row.CloseComponent();
                }));
                appBar.CloseComponent();

                appBar.OpenComponent<MudSpacer>(20);
                appBar.CloseComponent();

                appBar.OpenComponent<MudButton>(21);
                // A relative link, resolved against the app's base URI.
                appBar.AddAttribute(22, "Href", "TradeSettings");
                appBar.AddAttribute(23, "Variant", Variant.Text);
                appBar.AddAttribute(24, "StartIcon", Icons.Material.Filled.ArrowBack);
                appBar.AddAttribute(25, "Color", Color.Inherit);
                appBar.AddAttribute(26, "ChildContent", (RenderFragment)(button => button.AddContent(27, "Back to Trade Settings")));
                appBar.CloseComponent();
            }));
            layout.CloseComponent();

            layout.OpenComponent<MudMainContent>(28);
            layout.AddAttribute(29, "Class", _mainClass);
            // Body is the routed page's content, here the import page.
            layout.AddAttribute(30, "ChildContent", (RenderFragment)(content => content.AddContent(31, Body)));
            layout.CloseComponent();
        }));
        builder.CloseComponent();

        // The .light and .dark rules apply only alongside the base class, blending a translucent
        // color over the background image to lighten or darken it.
        builder.AddMarkupContent(32, """
            <style>
                .gardenia-main-app-bar {
                    height: 64px;
                }

                .gardenia-main-content-container {
                    height: calc(100vh);
                    overflow: hidden;
                    background-image: url("images/05.png");
                    background-size: cover;
                    background-position: center bottom;
                    background-repeat: no-repeat;
                }

                .gardenia-main-content-container.light {
                    background-color: rgba(255, 255, 255, 0.75);
                    background-blend-mode: lighten;
                    background-size: cover;
                }
                .gardenia-main-content-container.dark {
                    background-color: rgba(66, 72, 88, 0.9);
                    background-blend-mode: darken;
                    background-size: cover;
                }
            </style>
            """);
    }

    private void DrawerToggle()
    {
        _drawerOpen = !_drawerOpen;
    }

    protected override async Task OnInitializedAsync()
    {
        _darkMode = ThemeHelper.IsDarkMode();
        
        // Runs once per layout instance, so the suffix is appended only once.
        if (_darkMode)
        {
            _mainClass += "dark";
        }
        else
        {
            _mainClass += "light";
        }
    }
}
