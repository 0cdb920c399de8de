/*
 * Layout for the licensing pages: it takes its MudBlazor theme from ThemeHelper, and DrawerToggle
 * flips the drawer-open flag.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace GaltaTo.Client.Components.Licensing
{
    public partial class Layout : LayoutComponentBase
    {
        private bool _drawerOpen;
        private bool _darkMode;

        private string _mainCssClasses = "gardenia-main-content-container";
        private MudTheme _theme = ThemeHelper.GetMudTheme();

        protected override async Task OnInitializedAsync()
        {
            _darkMode = ThemeHelper.IsDarkMode();

            if (_darkMode)
            {
                // The leading space keeps this separate from the base class name; dark mode is
                // checked only once, at initialization.
                _mainCssClasses += " dark-mode";
            }
        }

        private void DrawerToggle()
        {
            _drawerOpen = !_drawerOpen;
        }
    }
}
