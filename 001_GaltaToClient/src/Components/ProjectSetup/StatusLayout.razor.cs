/*
 * Layout for the project setup pages; like the licensing layout, it takes its theme from
 * ThemeHelper and adds a dark-mode class to the main container once, at initialization.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace GaltaTo.Client.Components.ProjectSetup
{
    public partial class StatusLayout : LayoutComponentBase
    {
        private bool _drawerOpen;
        private bool _darkMode;
        private MudTheme _theme = ThemeHelper.GetMudTheme();

        private string _mainCssClasses = "gardenia-main-content-container";

        protected override async Task OnInitializedAsync()
        {
            _darkMode = ThemeHelper.IsDarkMode();

            if (_darkMode)
            {
                // Read only once, so a later theme change does not alter these classes.
                _mainCssClasses += " dark-mode";
            }
        }

        private void DrawerToggle()
        {
            _drawerOpen = !_drawerOpen;
        }
    }
}
