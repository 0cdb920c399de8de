/*
 * A Blazor page for choosing child views to be combined into one parent view. The first click on a
 * row fixes a base view, after which the grid shows only views compatible with it, and later
 * clicks toggle those views in or out. The grid gets its rows from CalculateResults each time
 * ReloadServerData runs, so every change to the search text, the base view or the cached list is
 * followed by a reload. After a successful run the state is reset and the list is fetched again.
 */
using GaltaTo.Shared.Models.ParentViews;
using Microsoft.AspNetCore.Components;
using MudBlazor;




namespace GaltaTo.Client.Components.CreateParentView;

[Layout(typeof(CreateParentLayout))]
[Route("/CreateParentViewMain")]
public partial class CreateParentMain : ComponentBase
{

    [Inject]
    private IDialogService DialogService { get; set; }

    [Inject]
    private GardeniaDataService GardeniaDataService { get; set; }

    private SearchResultResponse _searchResultResponse { get; set; } = new SearchResultResponse()
    {
        Items = new List<SearchResultItem>()
    };

    private bool _createViewClicked;
    private bool _loadingData = true;
    private string _tooltipText = string.Empty;

    private string _searchString
    {
        get; set;
    } = string.Empty;
    protected override async Task OnInitializedAsync()
    {
        _searchResultResponse = await GardeniaDataService.GetAvailableChildSheets();
        await _mudDataGrid.ReloadServerData();

        _loadingData = false;

    }





    private MudDataGrid<SearchResultItem> _mudDataGrid;

    private SearchResultItem _firstSelected { get; set; }


    private async Task MakeSelection(SearchResultItem selectedItem)
    {

        if (GuardClose)
        {
            return;
        }

        // The first click only sets the base view and reloads the grid to narrow it. The base view
        // is never marked IsSelected, so it stays out of the toggled set and out of
        // AdditionalChildViews.
        if (_firstSelected == null)
        {
            _firstSelected = selectedItem;
            await _mudDataGrid.ReloadServerData();
            return;
        }

        selectedItem.IsSelected = !selectedItem.IsSelected;

        // Rebuilds the tooltip as one line per selected item, using the item's string form with an
        // HTML break after each.
        string htmlText = "";
        foreach (var item in _searchResultResponse.Items.Where(x => x.IsSelected))
        {
            htmlText += $"{item} <br>";
        }
        _tooltipText = htmlText;

        StateHasChanged();
    }

    private async Task ClearSearch()
    {
        _searchString = string.Empty;
        await _mudDataGrid.ReloadServerData();
    }

    private async Task StartCreateParentView()
    {
        _createViewClicked = true;

        // IsSolo is true when only the base view was chosen. For example, a base view plus two
        // toggled views gives a count of 2, so IsSolo is false.
        var isSolo = _searchResultResponse.Items.Count(x => x.IsSelected) == 0;

        var request = new CreateParentViewRequest()
        {
            FirstItem = _firstSelected,
            IsSolo = isSolo,
            AdditionalChildViews = _searchResultResponse.Items.Where(x => x.IsSelected).ToList()
        };

        var response = await GardeniaDataService.RunCreateParentView(request);

        // A run that failed in Revit is answered with no response.
        if (response?.Success != true)
        {
            // Re-enables the create action so the user can try again.
            _createViewClicked = false;
            await DialogService.ShowMessageBox("Create Parent View", "The parent view could not be created.");
            return;
        }

        await ShowSuccessDialog();

    }

    private async Task ShowSuccessDialog()
    {

        var messageBoxOptions = new MessageBoxOptions()
        {
            Title = "Operation Complete",
            Message = "Parent view has been created and selected views have been converted to dependent views.",
            MarkupMessage = default(MarkupString),
            YesText = "Ok",
            NoText = null,
            CancelText = null
        };

        await DialogService.ShowMessageBox(messageBoxOptions);

        _firstSelected = null;
        _searchString = string.Empty;
        _createViewClicked = false;

        // Renders the loading state before the awaited fetch, so the indicator shows while the
        // list is reloaded.
        _loadingData = true;
        StateHasChanged();

        _searchResultResponse = await GardeniaDataService.GetAvailableChildSheets();
        _loadingData = false;

        await _mudDataGrid.ReloadServerData();
        StateHasChanged();

    }


    private string GetRowClass(SearchResultItem item)
    {
        if (item.IsSelected)
        {
            return "item-selected-row";
        }

        return "";
    }

    private async Task ClearSelection()
    {
        _firstSelected = null;
        // Clears the toggles on the cached items themselves, because those flags are what
        // StartCreateParentView and the row styling read.
        _searchResultResponse.Items.ForEach(x => x.IsSelected = false);
        await _mudDataGrid.ReloadServerData();
    }

    private async Task Search(string searchValue)
    {
        _searchString = searchValue;
        await _mudDataGrid.ReloadServerData();
    }

    private async Task<GridData<SearchResultItem>> CalculateResults(GridState<SearchResultItem> arg)
    {

        // Before a base view exists, every cached item is a candidate. Afterwards, only the
        // compatible ones are.
        var itemsToFilter = _searchResultResponse.Items.ToList();

        if (_firstSelected is not null)
        {
            itemsToFilter = await GetCompatibleViews();
        }


        // Keeps a row if the search text appears case-insensitively in its view name, sheet name
        // or sheet number. An empty search keeps every row.
        var output = itemsToFilter
            .Where(x => x.ViewName.Contains(_searchString, StringComparison.OrdinalIgnoreCase) ||
            x.SheetName.Contains(_searchString, StringComparison.OrdinalIgnoreCase) ||
            x.SheetNumber.Contains(_searchString, StringComparison.OrdinalIgnoreCase))
            .ToList();


        // No paging or sorting from the grid state is applied, so TotalItems is simply the
        // filtered count.
        return new GridData<SearchResultItem>()
        {
            Items = output,
            TotalItems = output.Count
        };
    }

    private async Task<List<SearchResultItem>> GetCompatibleViews()
    {

        var baseView = _firstSelected;

        // A view is compatible when it has the same view type, scale and level as the base view.
        // Any view with the base view's name is excluded, including the base view itself.
        return _searchResultResponse.Items
            .Where(v => v.ViewName != baseView.ViewName)
            .Where(v => v.ViewType == baseView.ViewType)
            .Where(v => v.ViewScale == baseView.ViewScale)
            .Where(v => v.LevelId == baseView.LevelId)
            .ToList();

    }

}
