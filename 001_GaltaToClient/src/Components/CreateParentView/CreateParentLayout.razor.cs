/*
 * Layout that keeps a MudBlazor theme, a drawer flag flipped by DrawerToggle, and a main-content
 * CSS class string extended once at initialization.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace GaltaTo.Client.Components.CreateParentView;

public partial class CreateParentLayout : LayoutComponentBase
{
    #region parameters

    private MudTheme _theme = ThemeHelper.GetMudTheme();

    private string _mainCssClasses = "gardenia-main-content-container";

    #endregion
    private bool _drawerOpen = false;
    private bool _darkMode = false;

    private void DrawerToggle()
    {
        _drawerOpen = !_drawerOpen;
    }

    protected override async Task OnInitializedAsync()
    {
        _darkMode = ThemeHelper.IsDarkMode();
        if(_darkMode)
        {
            // The leading space keeps the two classes separate; this runs only once, so a later
            // dark-mode change isn't reflected.
            _mainCssClasses += " dark-mode";
        }
    }
}
