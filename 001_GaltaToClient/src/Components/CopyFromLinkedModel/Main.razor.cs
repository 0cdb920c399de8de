/*
 * A MudBlazor component that loads linked models from GardeniaDataService, drops the entry whose
 * ElementId is "INTERNAL", and lists the chosen model's sheets in a table. Row clicks select
 * sheets, with Ctrl and Shift for toggling and range selection. Running setup sends the selected
 * sheets and model as a BeginCopyFromLinkedModel request and navigates to /Status on success.
 * AvailableSheets is the one list that selection, the table and the request all read.
 * _lastSelectedSheet anchors Shift ranges, and _setupClicked keeps the setup button from
 * submitting twice.
 */
using GaltaTo.Shared.Models;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace GaltaTo.Client.Components.CopyFromLinkedModel;

public partial class Main
{
    private bool _isDarkMode;
    private bool InitialLoad = true;
    private bool _linkedModelsLoading = true;
    private bool _sheetsLoading = true;
    private bool _sourceModelSelected;
    private bool _selectAllSheets;
    /// <summary>
    /// Set while a setup request is pending and cleared only when it fails, so GuardProjectSetup
    /// blocks repeat clicks.
    /// </summary>
    private bool _setupClicked;
    private List<SelectableViewSheet> _internalSheets = [];
    private string _echoMessage = "Echo...";
    private string _echoResult = "";
    private List<LinkedModel> _linkedModels = [];
    [Inject]
    private NavigationManager NavManager { get; set; }
    [Inject]
    private GardeniaDataService GardeniaDataService { get; set; }
    public List<SelectableViewSheet> AvailableSheets { get; set; } = [];
    /// <summary>
    /// Anchor for Shift-click ranges, updated whenever a click leaves a sheet selected.
    /// </summary>
    private SelectableViewSheet _lastSelectedSheet;
    private MudTable<SelectableViewSheet> _sheetsTable;
    private bool AllSheetsSelected
    {
        // All returns true for an empty list, so this reads as selected when no sheets are shown.
        get { return AvailableSheets.All(x => x.IsSelected); }
    }
    public void SelectAllSheets(bool isSelected)
    {
        if (isSelected)
        {
            AvailableSheets.ForEach(x => { x.IsSelected = true; });
            return;
        }

        AvailableSheets.ForEach(x => { x.IsSelected = false; });
    }
    public bool AtLeastOneSheetSelected
    {
        get { return AvailableSheets.Count(x => x.IsSelected) >= 1; }
    }

    public bool GuardProjectSetup
    {
        get
        {
            // Blocks setup when no sheet is selected or a request is already pending. For example,
            // with two sheets selected and no click yet, it returns false and setup may run.
            return !AtLeastOneSheetSelected || _setupClicked;
        }
    }

    protected override async Task OnInitializedAsync()
    {
        _isDarkMode = ThemeHelper.IsDarkMode();
        _linkedModels = await GardeniaDataService.RequestLinkedModels();
        InitialLoad = false;
        // First throws if the service returns no "INTERNAL" entry, so that entry must be present.
        _internalSheets = _linkedModels.First(x => x.ElementId == "INTERNAL").Sheets.ToList();
        // Removed so the current model cannot be picked as a source. With no linked model left,
        // nothing is chosen and the table shows no sheets.
        _linkedModels.RemoveAll(x => x.ElementId == "INTERNAL");
        if (_linkedModels.Count > 0)
        {
            // Shows the first remaining linked model's sheets by default.
            await SelectedModelChanged(_linkedModels.First());
            AvailableSheets = _selectedLinkedModel.Sheets;
        }
        _sheetsLoading = false;
        _linkedModelsLoading = false;
    }
    private LinkedModel _selectedLinkedModel;
    private async Task SelectedModelChanged(LinkedModel linkedModel)
    {
        _sheetsLoading = true;
        // Renders the loading state before the sheets list is swapped.
        StateHasChanged();
        _selectedLinkedModel = linkedModel;
        if (linkedModel is null || linkedModel.ElementId == "INTERNAL")
        {
            // _sourceModelSelected is true only on this branch, for a null or "INTERNAL" model.
            _sourceModelSelected = true;
            AvailableSheets = _selectedLinkedModel.Sheets;
            _sheetsLoading = false;
            StateHasChanged();
            return;
        }
        _sourceModelSelected = false;
        AvailableSheets = _selectedLinkedModel.Sheets;
        _sheetsLoading = false;
        StateHasChanged();
    }
    private async Task RunProjectSetup()
    {
        if (GuardProjectSetup) { return; }
        // Set before the await, so a second click during the call returns at the guard above.
        _setupClicked = true;
        StateHasChanged();

        // Only sheets still selected at click time are sent, taken from the currently shown model.
        var request = new Toolbar.Models.BeginCopyFromLinkedModel
        {
            SelectedSheets = AvailableSheets.Where(s => s.IsSelected).ToList(),
            LinkedModel = _selectedLinkedModel
        };
        if (!_sourceModelSelected)
        {
            request.LinkedModel = _selectedLinkedModel;
        }
        var response = await GardeniaDataService.BeginCopyFromLinkedModelRequest(request);

        // A copy that could not start is answered with no response.
        if (response?.Success == true)
        {
            NavManager.NavigateTo("/Status", forceLoad: false);
        }
        else
        {
            // Clearing the flag enables the button again so the user can retry.
            _setupClicked = false;
        }
    }
    private string RowClassFunc(SelectableViewSheet item, int index)
    {
        // Selected rows get a theme class that matches dark or light mode; unselected rows get
        // none.
        if (_isDarkMode && item.IsSelected)
        {
            return "mud-theme-primary";
        }
        if (!_isDarkMode && item.IsSelected)
        {
            return "yellow lighten-5";
        }
        return "";
    }

    public void OnRowClick(TableRowClickEventArgs<SelectableViewSheet> args)
    {
        var sheet = args.Item;
        // A plain click makes the clicked sheet the only selected one.
        if (!args.MouseEventArgs.CtrlKey && !args.MouseEventArgs.ShiftKey)
        {
            AvailableSheets.ForEach(x => { x.IsSelected = false; });
            sheet.IsSelected = true;
            _lastSelectedSheet = sheet;
            StateHasChanged();
            return;
        }

        // Ctrl is tested before Shift, so Ctrl+Shift acts as a Ctrl toggle.
        if (args.MouseEventArgs.CtrlKey)
        {
            sheet.IsSelected = !sheet.IsSelected;
            if (sheet.IsSelected)
            {
                _lastSelectedSheet = sheet;
            }
            StateHasChanged();
            return;
        }

        // A Shift-click with nothing selected only toggles the clicked sheet, since there is no
        // range to extend.
        if (!AtLeastOneSheetSelected)
        {
            sheet.IsSelected = !sheet.IsSelected;
            if (sheet.IsSelected)
            {
                _lastSelectedSheet = sheet;
            }
            StateHasChanged();
            return;
        }

        if (AtLeastOneSheetSelected && args.MouseEventArgs.ShiftKey)
        {
            if (_lastSelectedSheet is null) return;
            int lastSelectedIndex = AvailableSheets.IndexOf(_lastSelectedSheet);
            int currentSelectedIndex = AvailableSheets.IndexOf(sheet);
            // Shift-clicking the anchor itself toggles it.
            if (currentSelectedIndex == lastSelectedIndex)
            {
                sheet.IsSelected = !sheet.IsSelected;
                _lastSelectedSheet = sheet;
                StateHasChanged();
                return;
            }
            else
            {
                int start = 0;
                int end = 0;
                if (lastSelectedIndex < currentSelectedIndex)
                {
                    start = lastSelectedIndex;
                    end = currentSelectedIndex;
                }
                if (currentSelectedIndex < lastSelectedIndex)
                {
                    start = currentSelectedIndex;
                    end = lastSelectedIndex;
                }
                // Selects every row between the anchor and the clicked row, inclusive, and never
                // clears any. For example, an anchor at 2 and a click at 5 selects 2 through 5. If
                // the anchor is not in the list, IndexOf gives -1 and Math.Max starts the range at
                // 0.
                for (int i = Math.Max(start, 0); i <= end; i++)
                {
                    AvailableSheets[i].IsSelected = true;
                }
                _lastSelectedSheet = sheet;
                StateHasChanged();
            }
        }
    }
}
