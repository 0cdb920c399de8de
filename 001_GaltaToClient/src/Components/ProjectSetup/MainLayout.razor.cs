using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace GaltaTo.Client.Components.ProjectSetup
{
    /// <summary>
    /// TradeSettingsLayout takes its theme from this one and differs only in its app bar link.
    /// </summary>
    public partial class MainLayout : LayoutComponentBase
    {
        protected bool _darkMode;
        protected MudTheme _theme = ThemeHelper.GetMudTheme();

        protected string _mainCssClasses = "gardenia-main-content-container";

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
