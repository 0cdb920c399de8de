using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace GaltaTo.Client.Components.TradeSettings
{
    public partial class TradeSettingsLayout : LayoutComponentBase
    {
        private bool _darkMode;
        private MudTheme _theme = ThemeHelper.GetMudTheme();

        private string _mainCssClasses = "gardenia-main-content-container";

        protected override async Task OnInitializedAsync()
        {
            // Read once at startup; the theme does not follow a later dark-mode change.
            _darkMode = ThemeHelper.IsDarkMode();

            if (_darkMode)
            {
                _mainCssClasses += " dark-mode";
            }
        }
    }
}
