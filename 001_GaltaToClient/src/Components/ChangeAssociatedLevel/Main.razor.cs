/*
 * Loads the selected view and the levels it can move to from GardeniaDataService, lets the user
 * pick a target level, and sends a request to move the view there. Two flags drive the page:
 * _loading covers the content while data is pending, and _guardChangeLevelButton keeps the change
 * button off until a level is chosen and while a request is in flight. A successful request shuts
 * the app down; any other outcome re-enables the page and shows the host's message.
 */
using System.Windows.Threading;
using GaltaTo.Client;
using GaltaTo.Client.Components.ChangeAssociatedLevel;
using GaltaTo.Shared.Models.ChangeAssociatedLevel;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace GaltaTo.Client.Components.ChangeAssociatedLevel;

[Layout(typeof(ChangeLevelLayout))]
[Route("/ChangeAssociatedLevel")]
public partial class Main
{
    private bool _loading = true;
    private bool _guardChangeLevelButton = true;
    private string _selectedViewBadgeContent = "Selected View";
    private string _currentViewLevelContent = "Current Associated Level";

    [Inject]
    private GardeniaDataService GardeniaDataService { get; set; }
    [Inject]
    private IDialogService DialogService { get; set; }

    private List<ClientLevel> _availableLevels = [];
    private ClientLevel _selectedTargetLevel;
    /// <summary>
    /// Placeholder shown until OnInitializedAsync replaces it with the host's data.
    /// </summary>
    private SelectedView _selectedView = new()
    {
        Name = "Loading...",
        ElementId = "",
        AssociatedLevel = null
    };

    protected override async Task OnInitializedAsync()
    {
        var initialData = await GardeniaDataService.RequestChangeAssociatedLevelData();
        _selectedView = initialData.SelectedView;
        _availableLevels = initialData.AvailableLevels;
        _loading = false;
    }

    private async Task LoadInitialDataAsync()
    {
        var initialData = await GardeniaDataService.RequestChangeAssociatedLevelData();
        _selectedView = initialData.SelectedView;
        _availableLevels = initialData.AvailableLevels;
        _loading = false;
    }

    private void SelectedLevelChanged(ClientLevel level)
    {
        _selectedTargetLevel = level;
        // Picking any level enables the button; BeginChangeLevelAsync disables it again while it
        // runs.
        _guardChangeLevelButton = false;
    }

    private async Task BeginChangeLevelAsync()
    {
        _guardChangeLevelButton = true;
        _loading = true;
        // Forces a render so the disabled button and loading state appear before the await yields.
        StateHasChanged();
        
        // Sends the view's element id along with its current and target level ids.
        var beginChangeLevel = new BeginChangeLevel
        {
            ViewElementId = _selectedView.ElementId,
            StartLevelElementId = _selectedView.AssociatedLevel.ElementId,
            TargetLevelElementId = _selectedTargetLevel.ElementId
        };
        var response = await GardeniaDataService.BeginChangeAssociatedLevel(beginChangeLevel);
        
        // A null response fails this check too, so it falls into the else branch.
        if (response?.Success == true)
        {
            Console.WriteLine("Initiating shutdown...");
            App.InitiateShutdownFromBlazor();
        }
        else
        {
            // On a refusal, or no answer from a failed run, the host's message is shown and the
            // target level can be sent again.
            _loading = false;
            _guardChangeLevelButton = false;
            await DialogService.ShowMessageBox("Change Level", response?.Message ?? "The view's level could not be changed.");
        }
    }
}
