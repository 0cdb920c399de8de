/*
 * Renders a full-page MudBlazor layout through a RenderTreeBuilder rather than Razor markup. It
 * emits the theme, popover, dialog and snackbar providers first, then a MudLayout holding a fixed
 * app bar (logo and title) and a main content area that hosts the routed Body. OnInitializedAsync
 * reads the dark-mode setting once from ThemeHelper, and that flag drives both the IsDarkMode
 * parameter of the theme provider and an extra CSS class on the content area. The stylesheet is
 * written as raw markup after the layout, so the class names used in BuildRenderTree must stay in
 * step with the rules in LayoutStyles.
 */
using GaltaTo.Shared.Models;
using LiteDB;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Win32;
using MudBlazor;
using System.Threading.Tasks;

namespace GaltaTo.Client.Components.ChangeAssociatedLevel
{
    public class ChangeLevelLayout : LayoutComponentBase
    {
        /// <summary>
        /// The light rule lays a mostly white gradient over the background image, and the dark-mode
        /// rule swaps in a 0.8-alpha black overlay; both stretch the image to cover the container,
        /// anchored at bottom centre. The full viewport height with overflow-y hidden means content
        /// taller than the screen is clipped rather than scrolled.
        /// </summary>
        private const string LayoutStyles =
            "<style>\r\n" +
            "    .gardenia-main-app-bar {\r\n" +
            "        height: 64px;\r\n" +
            "    }\r\n" +
            "\r\n" +
            "    .gardenia-main-content-container {\r\n" +
            "        height: calc(100vh);\r\n" +
            "        overflow-y: hidden;\r\n" +
            "        background:\r\n" +
            "            linear-gradient(rgba(255, 255, 255, 0.8), rgba(255, 255, 255, 0.3)),  /* black background */\r\n" +
            "            url(\"images/05.png\");\r\n" +
            "        background-size: cover;\r\n" +
            "        background-position: center bottom;\r\n" +
            "        background-repeat: no-repeat;\r\n" +
            "    }\r\n" +
            "\r\n" +
            "    .gardenia-main-content-container.dark-mode {\r\n" +
            "        background:\r\n" +
            "            linear-gradient(rgba(0, 0, 0, 0.8), rgba(0, 0, 0, 0.8)),  /* black background */\r\n" +
            "            url(\"images/05.png\");\r\n" +
            "        background-size: cover;\r\n" +
            "        background-position: center bottom;\r\n" +
            "        background-repeat: no-repeat;\r\n" +
            "    }\r\n" +
            "</style>";

        private bool _drawerOpen;

        /// <summary>
        /// Starts with only the base class and is passed as the Class of MudMainContent;
        /// OnInitializedAsync may append a second class to it.
        /// </summary>
        private string _mainCssClasses = "gardenia-main-content-container";

        /// <summary>
        /// Built once when the component is created and handed to MudThemeProvider on every render.
        /// </summary>
        private MudTheme _theme = ThemeHelper.GetMudTheme();

        private bool _darkMode;

        /// <summary>
        /// Each sequence number is a constant tied to its place in the source, which Blazor's
        /// diffing relies on to match frames between renders. A new frame needs its own unused
        /// literal rather than a value computed at run time.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The providers sit outside MudLayout so that popovers, dialogs and snackbars opened
            // from any page rendered in Body have a host to render into.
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
                // A fixed 64px bar matches the logo height of 64 below and the height in the
                // .gardenia-main-app-bar rule.
                layoutBuilder.AddComponentParameter(15, "Fixed", true);
                layoutBuilder.AddComponentParameter(16, "Color", Color.Primary);
                layoutBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(appBarBuilder =>
                {
                    appBarBuilder.OpenComponent<MudStack>(18);
                    appBarBuilder.AddComponentParameter(19, "Row", true);
                    appBarBuilder.AddComponentParameter(20, "AlignItems", (AlignItems?)AlignItems.Center);
                    appBarBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(stackBuilder =>
                    {
                        stackBuilder.OpenComponent<MudImage>(22);
                        stackBuilder.AddComponentParameter(23, "Src", "images/logo_white.png");
                        stackBuilder.AddComponentParameter(24, "Height", (int?)64);
                        stackBuilder.AddComponentParameter(25, "Width", (int?)80);
                        stackBuilder.CloseComponent();
                        stackBuilder.AddMarkupContent(26, "\r\n            ");

                        stackBuilder.OpenComponent<MudText>(27);
                        stackBuilder.AddComponentParameter(28, "Typo", Typo.h5);
                        stackBuilder.AddComponentParameter(29, "Class", "ml-2");
                        stackBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(textBuilder =>
                        {
                            textBuilder.AddContent(31, "Change Associated Level of Current View");
                        }));
                        stackBuilder.CloseComponent();
                    }));
                    appBarBuilder.CloseComponent();
                }));
                layoutBuilder.CloseComponent();
                layoutBuilder.AddMarkupContent(32, "\r\n    ");

                layoutBuilder.OpenComponent<MudMainContent>(33);
                layoutBuilder.AddComponentParameter(34, "Class", _mainCssClasses);
                layoutBuilder.AddAttribute(35, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    // Body is the page content the router places inside this layout.
                    contentBuilder.AddContent(36, Body);
                }));
                layoutBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(37, "\r\n\r\n");
            // Emitted last, after the layout closes, so the style block is part of the output on
            // every render.
            builder.AddMarkupContent(38, LayoutStyles);
        }

        protected override async Task OnInitializedAsync()
        {
            // Runs once per component instance before the first render, so the theme and the
            // content class agree from the start.
            _darkMode = ThemeHelper.IsDarkMode();
            if (_darkMode)
            {
                // The leading space keeps the two class names separate, so the CSS rule
                // ".gardenia-main-content-container.dark-mode" matches and swaps the light overlay for
                // the darker one.
                _mainCssClasses += " dark-mode";
            }
        }

        private void DrawerToggle()
        {
            _drawerOpen = !_drawerOpen;
        }

    }
}
