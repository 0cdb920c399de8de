/*
 * Lists sheet and view name entries fetched from GardeniaDataService, previews a find-and-replace
 * on them with highlighted matches, and sends the selected entries to the service's RunRefactor.
 * BuildRenderTree draws a skeleton while IsLoading is set, then the filters, a results table and a
 * footer button. Each filter change writes into _refactor and calls RecalculateResults, which
 * rebuilds _filteredResults from the last fetched _refactorData and fills each item's preview
 * strings. A DispatcherTimer reloads the data periodically while keeping selections, and
 * RunRefactor swaps in the service's response.
 */
using GaltaTo.Shared.Models.RefactorNames;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Threading;

namespace GaltaTo.Client.Components.RefactorNames;

/// <summary>
/// Routed at /RefactorNames. Because it implements IDisposable, Blazor calls Dispose when the
/// component leaves the render tree, and that is where the timer and the script reference are
/// released.
/// </summary>
[Layout(typeof(RefactorNamesLayout))]
[Route("/RefactorNames")]
public class Main : ComponentBase, IDisposable
{
    #region Service Injections

    [Inject]
    private IJSRuntime JS { get; set; }
    [Inject]
    private IDialogService DialogService { get; set; }

    [Inject]
    private GardeniaDataService GardeniaDataService { get; set; }

    #endregion

    #region Fields

    /// <summary>
    /// Stays true until the first LoadDataAsync in OnInitializedAsync finishes. BuildRenderTree
    /// shows the skeleton while it is set, and GuardFilters keeps the inputs disabled.
    /// </summary>
    private bool IsLoading = true;
    /// <summary>
    /// Holds the search text, the replacement text, the case option and the four type switches.
    /// Every change handler writes one of these and then recalculates.
    /// </summary>
    private RefactorOperation _refactor = new();
    /// <summary>
    /// The rows currently shown, derived from _refactorData by RecalculateResults. SelectAll, row
    /// clicks and RunRefactor work only on this list, so items hidden by a filter are never sent.
    /// </summary>
    private List<RefactorableItem> _filteredResults = new();
    /// <summary>
    /// The last full response from the service. LoadDataAsync, StashAndLoad and RunRefactor replace
    /// it. It is never filtered in place, because RecalculateResults works on a copy of its list.
    /// </summary>
    private RefactorDataResponse _refactorData;
    /// <summary>
    /// Set while RecalculateResults runs. It feeds the table's Loading flag and GuardFilters.
    /// </summary>
    private bool _filteredResultsLoading { get; set; } = true;
    /// <summary>
    /// Drives the periodic reload. Its interval and handler are set in OnInitializedAsync, and it
    /// is started only after the first load succeeds.
    /// </summary>
    private DispatcherTimer _timer = new();
    private bool _isDarkMode;
    /// <summary>
    /// The number of timer ticks between automatic reloads. _tickCount counts up to it, and every
    /// load resets the count to zero, so a refactor or a reload restarts the full wait.
    /// </summary>
    private int _maxCount = 30;
    private int _tickCount;
    private MudTable<RefactorableItem> _mudTable;
    DotNetObjectReference<Main> DotNetRef;
    /// <summary>
    /// The anchor for Shift-click range selection in HandleRowClick. Only a row that ends up
    /// selected becomes the anchor.
    /// </summary>
    private RefactorableItem _lastItemSelected;
    #endregion

    #region Computed Properties

    private bool _selectAll { get; set; }
    private bool _refactorClicked { get; set; }

    private int _selectedCount => _filteredResults.Count(i => i.IsSelected);
    private string _pluralItem => _selectedCount == 1 ? "Item" : "Items";
    /// <summary>
    /// _selectedText and _replaceText build the footer button label. With three rows selected and
    /// the button enabled, the label is "Refactor 3 Items". With one row selected but no search
    /// text, the button is disabled and reads "Selected 1 Item". With none selected, it reads
    /// "Refactor Items".
    /// </summary>
    private string _selectedText => GuardRefactorButton == false ? "Refactor" : "Selected";
    private string _replaceText => _selectedCount != 0 ? $"{_selectedText} {_selectedCount} {_pluralItem}" : "Refactor Items";

    private bool _hasResults => _filteredResults.Count > 0;
    private string _totalResultText => !_hasResults ? string.Empty : $"{_filteredResults.Count} Search Results";
    private bool SearchTextIsNotNull => !string.IsNullOrEmpty(_refactor.SearchText);
    private bool AtLeastOneItemSelected => _filteredResults.Count(x => x.IsSelected) > 0;
    /// <summary>
    /// All returns true on an empty list, so the header checkbox shows as checked when there are no
    /// rows.
    /// </summary>
    private bool AllSelected => _filteredResults.All(x => x.IsSelected);
    /// <summary>
    /// The refactor button is enabled only when there is search text, at least one visible row is
    /// selected and no refactor is in flight. _refactorClicked being true is what blocks a second
    /// submission while the request runs.
    /// </summary>
    private bool AllConditionsMet => SearchTextIsNotNull && AtLeastOneItemSelected && _refactorClicked == false;
    private bool GuardRefactorButton => AllConditionsMet == false;
    private bool GuardFilters => _filteredResultsLoading || IsLoading;

    #endregion

    #region Markup

    /// <summary>
    /// Page-wide CSS appended after the content. The highlight and future-highlight classes are the
    /// ones BuildHighlightMarkup writes into its spans, and the table cells use
    /// disable-text-selection.
    /// </summary>
    private const string PageStyles = """
        <style>
            .highlight {
                font-weight: bolder;
                color: #ffffff;
                background-color: #a87f02;
            }

            .future-highlight {
                font-weight: bolder;
                color: #ffffff;
                background-color: #567980;
            }

            label, img, td, th, span, div, a, button, input {
                user-select: none;
            }

            .disable-text-selection {
                user-select: none;
            }

            tr.selected-row > td {
                background-color: #a87f02;
            }
        </style>
        """;

    /// <summary>
    /// Sequence numbers are kept in separate ranges per section: loading 0 to 38, content 100s,
    /// filters 200s, table 300s to 500s, footer 600s and styles 900. This lets Blazor's diff match
    /// frames between renders. The styles are added in both states.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (IsLoading)
            BuildLoadingContent(builder);
        else
            BuildRefactorContent(builder);

        builder.AddMarkupContent(900, PageStyles);
    }

    /// <summary>
    /// A placeholder layout of pulsing skeletons and indeterminate progress bars, shown while the
    /// first load is pending. It reads no component state, which is why it can be static.
    /// </summary>
    private static void BuildLoadingContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Spacing", 0);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(3);
            grid.AddComponentParameter(4, "xs", 12);
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(5);
            grid.AddComponentParameter(6, "xs", 12);
            grid.AddComponentParameter(7, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudStack>(8);
                item.AddComponentParameter(9, "AlignItems", (AlignItems?)AlignItems.Center);
                item.AddComponentParameter(10, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<MudStack>(11);
                    stack.AddComponentParameter(12, "Row", true);
                    stack.AddComponentParameter(13, "AlignItems", (AlignItems?)AlignItems.Center);
                    stack.AddComponentParameter(14, "Spacing", 2);
                    stack.AddComponentParameter(15, "ChildContent", (RenderFragment)(row =>
                    {
                        // Each call passes its own outer sequence and opens a region, so the inner
                        // numbers repeated across the calls don't clash.
                        AddSkeletonStack(row, 16, "50px");
                        AddSkeletonStack(row, 17, "150px");
                        AddSkeletonStack(row, 18, "150px");
                    }));
                    stack.CloseComponent();

                    stack.OpenComponent<MudStack>(19);
                    stack.AddComponentParameter(20, "Row", true);
                    stack.AddComponentParameter(21, "Spacing", 4);
                    stack.AddComponentParameter(22, "ChildContent", (RenderFragment)(row =>
                    {
                        AddSkeletonStack(row, 23, "50px");
                        AddSkeletonStack(row, 24, "50px");
                        AddSkeletonStack(row, 25, "50px");
                        AddSkeletonStack(row, 26, "50px");
                    }));
                    stack.CloseComponent();

                    stack.OpenElement(27, "div");
                    stack.OpenComponent<MudProgressLinear>(28);
                    stack.AddComponentParameter(29, "Indeterminate", true);
                    stack.CloseComponent();
                    stack.CloseElement();

                    stack.OpenElement(30, "div");
                    stack.OpenComponent<MudContainer>(31);
                    stack.AddComponentParameter(32, "MaxWidth", MaxWidth.ExtraExtraLarge);
                    stack.AddComponentParameter(33, "ChildContent", (RenderFragment)(container =>
                    {
                        container.OpenComponent<MudPaper>(34);
                        container.AddComponentParameter(35, "Elevation", 4);
                        container.AddComponentParameter(36, "Class", "pa-4");
                        container.AddComponentParameter(37, "ChildContent", (RenderFragment)(paper =>
                        {
                            paper.AddMarkupContent(38, "<p>Requesting data from Revit.<br>This may take awhile on large projects...</p>");
                        }));
                        container.CloseComponent();
                    }));
                    stack.CloseComponent();
                    stack.CloseElement();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// OpenRegion starts a fresh sequence space, which lets this helper reuse the inner numbers 0
    /// to 8 on every call. Only the outer sequence must differ between calls.
    /// </summary>
    private static void AddSkeletonStack(RenderTreeBuilder builder, int sequence, string width)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Spacing", 0);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudSkeleton>(3);
            stack.AddComponentParameter(4, "Height", "50px");
            stack.AddComponentParameter(5, "Width", width);
            stack.AddComponentParameter(6, "Animation", Animation.Pulse);
            stack.CloseComponent();

            stack.OpenComponent<MudProgressLinear>(7);
            stack.AddComponentParameter(8, "Indeterminate", true);
            stack.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds three full-width grid rows: the filters, the results table and the footer. Each row
    /// is delegated to its own render method, passed as a RenderFragment.
    /// </summary>
    private void BuildRefactorContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(100);
        builder.AddComponentParameter(101, "Spacing", 0);
        builder.AddComponentParameter(102, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(103);
            grid.AddComponentParameter(104, "xs", 12);
            grid.AddComponentParameter(105, "Class", "pa-4");
            grid.AddComponentParameter(106, "ChildContent", (RenderFragment)BuildFilters);
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(107);
            grid.AddComponentParameter(108, "xs", 12);
            grid.AddComponentParameter(109, "Class", "pa-4");
            grid.AddComponentParameter(110, "ChildContent", (RenderFragment)BuildResultsTable);
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(111);
            grid.AddComponentParameter(112, "xs", 12);
            grid.AddComponentParameter(113, "Style", "");
            grid.AddComponentParameter(114, "ChildContent", (RenderFragment)BuildFooter);
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Every input is bound one way. Value comes from _refactor, and ValueChanged calls a handler
    /// that stores the new value and recalculates, so the input redraws from _refactor on the next
    /// render.
    /// </summary>
    private void BuildFilters(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(200);
        builder.AddComponentParameter(201, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(202, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudStack>(203);
            stack.AddComponentParameter(204, "Row", true);
            stack.AddComponentParameter(205, "AlignItems", (AlignItems?)AlignItems.Center);
            stack.AddComponentParameter(206, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<MudCheckBox<bool>>(207);
                row.AddComponentParameter(208, "tabindex", "3");
                row.AddComponentParameter(209, "Label", "Ignore Case");
                row.AddComponentParameter(210, "LabelPlacement", Placement.Bottom);
                row.AddComponentParameter(211, "Disabled", GuardFilters);
                row.AddComponentParameter(212, "Dense", true);
                row.AddComponentParameter(213, "Size", Size.Small);
                row.AddComponentParameter(214, "Color", Color.Default);
                row.AddComponentParameter(215, "Value", _refactor.IgnoreCase);
                row.AddComponentParameter(216, "ValueChanged", EventCallback.Factory.Create<bool>(this, IgnoreCaseChanged));
                row.CloseComponent();

                row.OpenComponent<MudTextField<string>>(217);
                row.AddComponentParameter(218, "Variant", Variant.Outlined);
                row.AddComponentParameter(219, "Style", "width: 200px;");
                // Immediate makes the field raise ValueChanged on each keystroke rather than on
                // blur, so the preview updates while the user types.
                row.AddComponentParameter(220, "Immediate", true);
                row.AddComponentParameter(221, "Disabled", GuardFilters);
                row.AddComponentParameter(222, "tabindex", "1");
                row.AddComponentParameter(223, "Label", "Find this...");
                row.AddComponentParameter(224, "Clearable", true);
                row.AddComponentParameter(225, "Value", _refactor.SearchText);
                row.AddComponentParameter(226, "ValueChanged", EventCallback.Factory.Create<string>(this, SearchTextChanged));
                row.CloseComponent();

                row.OpenComponent<MudTextField<string>>(227);
                row.AddComponentParameter(228, "Variant", Variant.Outlined);
                row.AddComponentParameter(229, "Style", "width: 200px;");
                row.AddComponentParameter(230, "Immediate", true);
                row.AddComponentParameter(231, "Disabled", GuardFilters);
                row.AddComponentParameter(232, "tabindex", "2");
                row.AddComponentParameter(233, "Clearable", true);
                row.AddComponentParameter(234, "Label", "Replace with this...");
                row.AddComponentParameter(235, "Value", _refactor.ReplaceText);
                row.AddComponentParameter(236, "ValueChanged", EventCallback.Factory.Create<string>(this, ReplaceTextChanged));
                row.CloseComponent();
            }));
            stack.CloseComponent();

            stack.OpenComponent<MudStack>(237);
            stack.AddComponentParameter(238, "Row", true);
            stack.AddComponentParameter(239, "ChildContent", (RenderFragment)(row =>
            {
                // Each switch, when turned off, removes one item type from the shown list in
                // RecalculateResults.
                AddFilterSwitch(row, 240, "Sheet Numbers", _refactor.SheetNumbers, SheetNumbersChanged);
                AddFilterSwitch(row, 241, "Sheet Names", _refactor.SheetNames, SheetNamesChanged);
                AddFilterSwitch(row, 242, "View Names", _refactor.ViewNames, ViewNamesChanged);
                AddFilterSwitch(row, 243, "Titles on Sheet", _refactor.ViewTitlesOnSheet, ViewTitlesOnSheetChanged);
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wrapped in a region like AddSkeletonStack, so each switch can use inner sequences 0 to 6.
    /// The Action&lt;bool&gt; handler is wrapped in an EventCallback bound to this component, so
    /// the component re-renders after the handler runs.
    /// </summary>
    private void AddFilterSwitch(RenderTreeBuilder builder, int sequence, string label, bool value, Action<bool> valueChanged)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSwitch<bool>>(0);
        builder.AddComponentParameter(1, "Value", value);
        builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<bool>(this, valueChanged));
        builder.AddComponentParameter(3, "Disabled", GuardFilters);
        builder.AddComponentParameter(4, "Label", label);
        builder.AddComponentParameter(5, "LabelPlacement", Placement.End);
        builder.AddComponentParameter(6, "Color", Color.Primary);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The table sits in a div with the id table_container, the same id passed to the script in
    /// OnAfterRenderAsync for Ctrl+A handling. Built-in selection on row click is turned off, so
    /// HandleRowClick alone drives selection, and RowClassFunc colors the selected rows.
    /// </summary>
    private void BuildResultsTable(RenderTreeBuilder builder)
    {
        builder.OpenElement(300, "div");
        builder.AddAttribute(301, "id", "table_container");
        builder.OpenComponent<MudTable<RefactorableItem>>(302);
        builder.AddComponentParameter(303, "Items", _filteredResults);
        builder.AddComponentParameter(304, "Hover", true);
        builder.AddComponentParameter(305, "Loading", _filteredResultsLoading);
        builder.AddComponentParameter(306, "OnRowClick", EventCallback.Factory.Create<TableRowClickEventArgs<RefactorableItem>>(this, HandleRowClick));
        builder.AddComponentParameter(307, "RowClassFunc", new Func<RefactorableItem, int, string>(RowClassFunc));
        builder.AddComponentParameter(308, "SelectOnRowClick", false);
        builder.AddComponentParameter(309, "RowClass", "cursor-pointer");
        builder.AddComponentParameter(310, "Bordered", true);
        builder.AddComponentParameter(311, "Class", "ma-2 pa-2");
        builder.AddComponentParameter(312, "Elevation", 1);
        builder.AddComponentParameter(313, "Dense", true);
        builder.AddComponentParameter(314, "Outlined", true);
        builder.AddComponentParameter(315, "FixedHeader", true);
        builder.AddComponentParameter(316, "Height", "Calc(100vh - 350px)");
        builder.AddComponentParameter(317, "HeaderContent", (RenderFragment)BuildTableHeader);
        // RowTemplate is a RenderFragment<T>: for each item it returns a fragment that writes that
        // item's cells.
        builder.AddComponentParameter(318, "RowTemplate", (RenderFragment<RefactorableItem>)(item => row => BuildTableRow(row, item)));
        builder.AddComponentParameter(319, "NoRecordsContent", (RenderFragment)(empty =>
        {
            empty.OpenComponent<MudText>(320);
            empty.AddComponentParameter(321, "Typo", Typo.subtitle1);
            empty.AddComponentParameter(322, "Class", "disable-text-selection");
            empty.AddComponentParameter(323, "ChildContent", (RenderFragment)(text =>
            {
                text.AddMarkupContent(324, "<em>No items found.</em>");
            }));
            empty.CloseComponent();
        }));
        // Stores the rendered MudTable instance in _mudTable whenever the table is created.
        builder.AddComponentReferenceCapture(325, value => _mudTable = (MudTable<RefactorableItem>)value);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// The first header cell holds a checkbox whose value is AllSelected and which calls SelectAll.
    /// Checking it selects every visible row, and unchecking it clears them.
    /// </summary>
    private void BuildTableHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTh>(400);
        builder.AddComponentParameter(401, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudStack>(402);
            header.AddComponentParameter(403, "Row", true);
            header.AddComponentParameter(404, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudCheckBox<bool>>(405);
                stack.AddComponentParameter(406, "Value", AllSelected);
                stack.AddComponentParameter(407, "ValueChanged", EventCallback.Factory.Create<bool>(this, SelectAll));
                stack.CloseComponent();
                stack.AddContent(408, "Type");
            }));
            header.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTh>(409);
        builder.AddComponentParameter(410, "ChildContent", (RenderFragment)(header => header.AddContent(411, "Value")));
        builder.CloseComponent();

        builder.OpenComponent<MudTh>(412);
        builder.AddComponentParameter(413, "ChildContent", (RenderFragment)(header => header.AddContent(414, "Preview")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Writes three cells per row. The first is a readable label for the item type. The second is
    /// the current value with search matches highlighted. The third is the preview of the new
    /// value, which appears only for selected rows.
    /// </summary>
    private static void BuildTableRow(RenderTreeBuilder builder, RefactorableItem item)
    {
        builder.OpenComponent<MudTd>(500);
        builder.AddComponentParameter(501, "Class", "disable-text-selection");
        builder.AddComponentParameter(502, "ChildContent", (RenderFragment)(cell =>
        {
            switch (item.ItemType)
            {
                case RefactorType.SheetName:
                    cell.AddMarkupContent(503, "<span>Sheet Name</span>");
                    break;
                case RefactorType.SheetNumber:
                    cell.AddMarkupContent(504, "<span>Sheet Number</span>");
                    break;
                case RefactorType.ViewTitleOnSheet:
                    cell.AddMarkupContent(505, "<span>Title on Sheet</span>");
                    break;
                case RefactorType.ViewName:
                    cell.AddMarkupContent(506, "<span>View Name</span>");
                    break;
                default:
                    cell.AddMarkupContent(507, "<span>Unknown</span>");
                    break;
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(508);
        builder.AddComponentParameter(509, "Class", "disable-text-selection");
        builder.AddComponentParameter(510, "ChildContent", (RenderFragment)(cell =>
        {
            // A tooltip wraps the value only when the item carries hover text.
            if (item.HoverText != string.Empty)
            {
                cell.OpenComponent<MudTooltip>(511);
                cell.AddComponentParameter(512, "Arrow", true);
                cell.AddComponentParameter(513, "Color", Color.Default);
                cell.AddComponentParameter(514, "Text", item.HoverText);
                cell.AddComponentParameter(515, "ChildContent", (RenderFragment)(tooltip => AddPropertyValue(tooltip, 516, item)));
                cell.CloseComponent();
            }
            else
            {
                AddPropertyValue(cell, 517, item);
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(518);
        builder.AddComponentParameter(519, "Class", "disable-text-selection");
        builder.AddComponentParameter(520, "ChildContent", (RenderFragment)(cell =>
        {
            // FutureHighlightText is HTML built by BuildHighlightMarkup. Casting it to
            // MarkupString renders its spans instead of showing the tags as text.
            if (item.IsSelected)
                cell.AddContent(521, (MarkupString)item.FutureHighlightText);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows the plain name when there is no highlight markup, which is the case when no search
    /// text is set. Otherwise it renders the markup as HTML. The two branches use distinct inner
    /// sequences 0 and 1 inside a region, so switching between them is treated as a change of
    /// content.
    /// </summary>
    private static void AddPropertyValue(RenderTreeBuilder builder, int sequence, RefactorableItem item)
    {
        builder.OpenRegion(sequence);
        if (string.IsNullOrEmpty(item.HighlightText))
            builder.AddContent(0, item.PropertyName);
        else
            builder.AddContent(1, (MarkupString)item.HighlightText);
        builder.CloseRegion();
    }

    /// <summary>
    /// The left side shows the result count and the right side the refactor button. While
    /// _refactorClicked is set, the button shows a spinner and "Processing..." instead of the
    /// label.
    /// </summary>
    private void BuildFooter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(600);
        builder.AddComponentParameter(601, "Row", true);
        builder.AddComponentParameter(602, "Justify", (Justify?)Justify.SpaceBetween);
        builder.AddComponentParameter(603, "Class", "pr-2 pb-2");
        builder.AddComponentParameter(604, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenElement(605, "div");
            stack.AddAttribute(606, "style", "margin-left: 2.5em; margin-top: -1em");
            stack.AddContent(607, _totalResultText);
            stack.CloseElement();

            stack.OpenComponent<MudButton>(608);
            stack.AddComponentParameter(609, "Variant", Variant.Filled);
            stack.AddComponentParameter(610, "Color", Color.Primary);
            stack.AddComponentParameter(611, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RunRefactor));
            stack.AddComponentParameter(612, "Disabled", GuardRefactorButton);
            stack.AddComponentParameter(613, "Ripple", true);
            stack.AddComponentParameter(614, "ChildContent", (RenderFragment)(button =>
            {
                if (_refactorClicked)
                {
                    button.OpenComponent<MudProgressCircular>(615);
                    button.AddComponentParameter(616, "Size", Size.Small);
                    button.AddComponentParameter(617, "Indeterminate", true);
                    button.CloseComponent();

                    button.OpenComponent<MudText>(618);
                    button.AddComponentParameter(619, "Class", "ml-2");
                    button.AddComponentParameter(620, "ChildContent", (RenderFragment)(text => text.AddContent(621, "Processing...")));
                    button.CloseComponent();
                }
                else
                {
                    button.OpenComponent<MudText>(622);
                    button.AddComponentParameter(623, "ChildContent", (RenderFragment)(text => text.AddContent(624, _replaceText)));
                    button.CloseComponent();
                }
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    #endregion

    /// <summary>
    /// The timer is configured before the first load but started only after that load succeeds, so
    /// no reload can run before _refactorData exists. If LoadDataAsync throws, the exception leaves
    /// this method, the timer is never started and IsLoading stays true.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Read once here. RowClassFunc uses it to choose the selected-row class.
        _isDarkMode = ThemeHelper.IsDarkMode();
        _timer.Interval = TimeSpan.FromSeconds(10);
        _timer.Tick += handle_Tick;
        await LoadDataAsync();
        _timer.Start();
        IsLoading = false;
    }

    /// <summary>
    /// On the first render only, wraps this component in a DotNetObjectReference and passes it to
    /// the script function along with the table container id. The script can later call OnCtrlA
    /// through it, and the reference is kept so Dispose can release it.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            DotNetRef = DotNetObjectReference.Create(this);
            await JS.InvokeVoidAsync("registerCtrlAWithHoverOrFocus", "table_container", DotNetRef);
        }
    }

    /// <summary>
    /// Fetches the full data set, restarts the reload countdown and rebuilds the visible rows from
    /// the new data.
    /// </summary>
    private async Task LoadDataAsync()
    {
        _refactorData = await GardeniaDataService.RequestRefactorData();
        _tickCount = 0;
        RecalculateResults();
    }

    /// <summary>
    /// The timer fires every 10 seconds. A reload happens after _maxCount ticks, so 30 × 10 s = 300
    /// s, or 5 minutes. A failed reload stops the timer and shows the timeout dialog.
    /// </summary>
    private async void handle_Tick(Object sender, EventArgs e)
    {
        // async void matches the Tick event's signature. Because nothing awaits this handler, the
        // try/catch below is the only place a reload failure is handled.
        _tickCount++;
        // On success, StashAndLoad resets _tickCount, so the next reload comes another _maxCount
        // ticks later.
        if (_tickCount >= _maxCount)
        {
            try
            {
                await StashAndLoad();
            }
            catch (Exception)
            {
                _timer.Stop();
                await ShowTimeoutDialog();
            }
        }
    }

    /// <summary>
    /// Fetches fresh data and carries selection over from the old set before swapping it in. Items
    /// are matched on ElementId and ItemType together, so two entries that share an ElementId but
    /// differ in type keep separate selection. A selected item with no match in the response is
    /// dropped. Selection is read from the whole old set, including rows hidden by filters.
    /// </summary>
    private async Task StashAndLoad()
    {
        var response = await GardeniaDataService.RequestRefactorData();
        foreach (var selectedItem in _refactorData.RefactorableItems.Where(x => x.IsSelected).ToList())
        {
            var replaceItem = response.RefactorableItems.FirstOrDefault(x => x.ElementId == selectedItem.ElementId && x.ItemType == selectedItem.ItemType);
            if (replaceItem is not null)
                replaceItem.IsSelected = true;
        }
        // The swap happens only after selection has been copied. RecalculateResults then reapplies
        // the filters, which still deselects items that no longer match the search text.
        _refactorData = response;
        _tickCount = 0;
        RecalculateResults();
    }

    /// <summary>
    /// Opens a modal dialog with no header and no close button, which also ignores backdrop clicks
    /// and the Escape key, so none of those built-in ways can close it.
    /// </summary>
    private async Task ShowTimeoutDialog()
    {
        DialogOptions options = new()
        {
            Position = DialogPosition.Center,
            MaxWidth = MaxWidth.Large,
            BackdropClick = false,
            CloseOnEscapeKey = false,
            NoHeader = true,
            CloseButton = false,
            FullScreen = false,
            FullWidth = false,
        };
        await DialogService.ShowAsync<TimeoutDialog>("Error: Timeout", options);
    }

    /// <summary>
    /// Each of the seven change handlers follows the same pattern: store one setting in _refactor,
    /// then rebuild the results.
    /// </summary>
    private void SearchTextChanged(string value)
    {
        _refactor.SearchText = value;
        RecalculateResults();
    }

    /// <summary>
    /// A change to the replacement text alone still recalculates, because the preview and
    /// FutureValue depend on it.
    /// </summary>
    private void ReplaceTextChanged(string value)
    {
        _refactor.ReplaceText = value;
        RecalculateResults();
    }

    private void IgnoreCaseChanged(bool value)
    {
        _refactor.IgnoreCase = value;
        RecalculateResults();
    }

    private void SheetNumbersChanged(bool value)
    {
        _refactor.SheetNumbers = value;
        RecalculateResults();
    }

    private void SheetNamesChanged(bool value)
    {
        _refactor.SheetNames = value;
        RecalculateResults();
    }

    private void ViewNamesChanged(bool value)
    {
        _refactor.ViewNames = value;
        RecalculateResults();
    }

    private void ViewTitlesOnSheetChanged(bool value)
    {
        _refactor.ViewTitlesOnSheet = value;
        RecalculateResults();
    }

    /// <summary>
    /// Rebuilds the visible rows from the full data set in a fixed order: clear old previews, keep
    /// only search matches, drop switched-off types, compute previews, then sort. It works on a
    /// copied list so RemoveAll never touches _refactorData. The items themselves are shared, so
    /// resetting and deselecting here also change the stored items.
    /// </summary>
    private void RecalculateResults()
    {

        _filteredResultsLoading = true;
        // Marks the table as loading and requests a render before the work starts.
        StateHasChanged();

        var refactorList = _refactorData.RefactorableItems.ToList();

        // Clears previews from an earlier search on every item first, so switching to empty search
        // text leaves no stale highlight behind.
        refactorList.ForEach(ResetProps);

        if (!string.IsNullOrEmpty(_refactor.SearchText))
        {
            // Items that don't match the search are deselected before they are filtered out, so a
            // hidden row can't stay selected. With the search "A-1", "A-101" is kept and "B-201"
            // is deselected and removed. The type switches below only remove rows and keep their
            // selection, but RunRefactor reads _filteredResults and so never sends them.
            refactorList.Where(r => r.PropertyName.Contains(_refactor.SearchText, _refactor.StringComparison) == false).ToList().ForEach(nm => nm.IsSelected = false);
            refactorList = refactorList.Where(r => r.PropertyName.Contains(_refactor.SearchText, _refactor.StringComparison)).ToList();
        }

        if (_refactor.SheetNumbers == false)
        {
            refactorList.RemoveAll(x => x.ItemType == RefactorType.SheetNumber);
        }

        if (_refactor.SheetNames == false)
        {
            refactorList.RemoveAll(x => x.ItemType == RefactorType.SheetName);
        }

        if (_refactor.ViewNames == false)
        {
            refactorList.RemoveAll(x => x.ItemType == RefactorType.ViewName);
        }

        if (_refactor.ViewTitlesOnSheet == false)
        {
            refactorList.RemoveAll(x => x.ItemType == RefactorType.ViewTitleOnSheet);
        }

        // Previews are computed only for the rows that survived filtering.
        refactorList.ForEach(CalculateFutureValue);
        // Sorts by the enum order of ItemType, then by name with the default string comparer. The
        // row indexes used by Shift-click refer to this order.
        _filteredResults = refactorList.OrderBy(x => x.ItemType).ThenBy(x => x.PropertyName).ToList();
        _filteredResultsLoading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Fills the three preview strings for one item, and does nothing when the search text is
    /// empty. Regex.Escape makes the search text literal, so "A.1" matches only a real dot.
    /// Example: with the name "A-101 Plan", the search "10" and the replacement "20", the match is
    /// at index 2. HighlightText wraps "10" in a highlight span, FutureHighlightText puts "20" in a
    /// future-highlight span at the same place, and FutureValue becomes "A-201 Plan".
    /// </summary>
    private void CalculateFutureValue(RefactorableItem item)
    {
        if (string.IsNullOrEmpty(_refactor.SearchText))
            return;

        var escapedPattern = Regex.Escape(_refactor.SearchText);

        item.HighlightText = BuildHighlightMarkup(item.PropertyName, escapedPattern, "highlight", match => match.Value);

        item.FutureHighlightText = BuildHighlightMarkup(item.PropertyName, escapedPattern, "future-highlight", match => _refactor.ReplaceText);

        // The replacement goes through a MatchEvaluator, so text like "$1" in the replacement is
        // inserted as typed rather than read as a group reference. A null replacement deletes the
        // matches.
        item.FutureValue = Regex.Replace(item.PropertyName, escapedPattern, match =>
        {
            return _refactor.ReplaceText ?? "";
        }, _refactor.RegexOptions);
    }

    /// <summary>
    /// Walks the matches in order, copying the text between them and wrapping each match in a span
    /// with the given class. content decides what goes inside the span: the match itself or the
    /// replacement. Every piece is HTML-encoded, so characters such as &lt; or &amp; in a name
    /// display as text when the result is rendered as MarkupString.
    /// </summary>
    private string BuildHighlightMarkup(string input, string pattern, string cssClass, Func<Match, string> content)
    {
        var markup = new StringBuilder();
        int last = 0;
        foreach (var match in Regex.Matches(input, pattern, _refactor.RegexOptions).OrderBy(m => m.Index))
        {
            markup.Append(WebUtility.HtmlEncode(input.Substring(last, match.Index - last)));
            markup.Append("<span class=\"").Append(cssClass).Append("\">");
            markup.Append(WebUtility.HtmlEncode(content(match)));
            markup.Append("</span>");
            // last marks the end of the previous match. The final Substring appends whatever
            // follows the last match, or the whole input when nothing matched.
            last = match.Index + match.Length;
        }
        markup.Append(WebUtility.HtmlEncode(input.Substring(last)));
        return markup.ToString();
    }

    /// <summary>
    /// Clears the previews without touching IsSelected. Selection is handled separately in
    /// RecalculateResults.
    /// </summary>
    private void ResetProps(RefactorableItem item)
    {
        item.HighlightText = string.Empty;
        item.FutureValue = string.Empty;
        item.FutureHighlightText = string.Empty;
    }

    /// <summary>
    /// Affects only the visible rows. Items removed by filters keep their current selection state.
    /// </summary>
    private void SelectAll(bool isSelected)
    {
        if (isSelected)
            _filteredResults.ForEach(x => x.IsSelected = true);
        else
            _filteredResults.ForEach(x => x.IsSelected = false);

    }

    /// <summary>
    /// Sets _refactorClicked and renders first, which disables the button and shows the spinner
    /// before the request is sent. Only selected visible rows are sent. On success, the response
    /// becomes the new _refactorData and the reload countdown restarts. On failure, the old data
    /// stays, the button is re-enabled, the timeout dialog is shown and the timer keeps running.
    /// </summary>
    private async Task RunRefactor()
    {
        _refactorClicked = true;
        StateHasChanged();
        var request = new RefactorRequest
        {
            RefactorItems = _filteredResults.Where(r => r.IsSelected).ToList()
        };

        try
        {
            _refactorData = await GardeniaDataService.RunRefactor(request);
        }
        catch (Exception)
        {
            _refactorClicked = false;
            await ShowTimeoutDialog();
            return;
        }
        _tickCount = 0;
        _refactorClicked = false;
        RecalculateResults();
        StateHasChanged();
    }

    /// <summary>
    /// Stopping the timer prevents reloads after the page has been left; unhooking it and
    /// releasing the reference handed to script let the page go.
    /// </summary>
    public void Dispose()
    {
        _timer.Stop();
        _timer.Tick -= handle_Tick;
        DotNetRef?.Dispose();
    }

    private bool AnyItemSelected => _filteredResults.Any(r => r.IsSelected);

    /// <summary>
    /// Selection rules are as follows. A plain click selects only this row. Ctrl-click toggles the
    /// row, and Ctrl wins when Shift is also held. Shift-click with nothing selected toggles the
    /// row. Shift-click with a selection selects every row from the anchor to this one inclusive,
    /// leaving other selections as they are. Example: with the anchor at index 2, a Shift-click at
    /// index 5 selects rows 2, 3, 4 and 5.
    /// </summary>
    public void HandleRowClick(TableRowClickEventArgs<RefactorableItem> args)
    {
        var currentItem = args.Item;

        bool multiSelect = args.MouseEventArgs.CtrlKey;
        bool rangeSelect = args.MouseEventArgs.ShiftKey;

        if (!multiSelect && !rangeSelect) // only clicking, select this one, deselect the rest
        {
            _filteredResults.ForEach(x => x.IsSelected = false);
            currentItem.IsSelected = true;
            _lastItemSelected = currentItem;
            StateHasChanged();
            return;

        }

        if (multiSelect) // pressing ctrl, toggle this one
        {
            currentItem.IsSelected = !currentItem.IsSelected;
            // Deselecting a row leaves the previous anchor in place.
            if (currentItem.IsSelected)
                _lastItemSelected = currentItem;

            StateHasChanged();
            return;
        }

        if (!AnyItemSelected) // holding shift with nothing selected, toggle this one
        {
            currentItem.IsSelected = !currentItem.IsSelected;
            if (currentItem.IsSelected)
                _lastItemSelected = currentItem;

            StateHasChanged();
            return;
        }

        if (AnyItemSelected && rangeSelect)
        {
            // check if _lastItemSelected is not null
            if (_lastItemSelected is null)
                return;

            // check if currentItem is at the same index as the last item selected
            var lastIndex = _filteredResults.IndexOf(_lastItemSelected);
            var currentIndex = _filteredResults.IndexOf(currentItem);

            // When the anchor is not in the current list, for example because a filter removed it,
            // the click does nothing.
            if (lastIndex < 0)
                return;

            // Shift-clicking the anchor itself toggles it, like a Ctrl-click.
            if (currentIndex == lastIndex)
            {
                currentItem.IsSelected = !currentItem.IsSelected;
                _lastItemSelected = currentItem;
                StateHasChanged();
                return;
            }

            int start = 0;
            int end = 0;
            if (lastIndex < currentIndex)
            {
                start = lastIndex;
                end = currentIndex;
            }
            if (currentIndex < lastIndex)
            {
                start = currentIndex;
                end = lastIndex;
            }

            // The range is inclusive. Rows already selected stay selected, and nothing outside the
            // range is cleared.
            for (int i = start; i <= end; i++)
            {
                _filteredResults[i].IsSelected = true;
            }

            // The clicked row becomes the anchor for the next Shift-click, whichever direction the
            // range ran.
            _lastItemSelected = currentItem;
            StateHasChanged();
            return;
        }
    }

    /// <summary>
    /// Selected rows get a theme class chosen by the dark-mode flag read at startup. Unselected
    /// rows get no class.
    /// </summary>
    private string RowClassFunc(RefactorableItem item, int index)
    {
        if (_isDarkMode && item.IsSelected)
            return "mud-theme-primary";

        if (!_isDarkMode && item.IsSelected)
            return "yellow lighten-5";

        return "";
    }

    private async Task HandleKeyDown(KeyboardEventArgs e)
    {
        if (e.CtrlKey && e.Key == "a")
        {
            SelectAll(true);
            StateHasChanged();
        }
    }

    // JS Interop
    [JSInvokable]
    public void OnCtrlA()
    {
        // Called from script through the DotNetObjectReference registered in OnAfterRenderAsync.
        // The call does not come through a Blazor event callback, so StateHasChanged is needed to
        // redraw the rows.
        SelectAll(true);
        StateHasChanged();
    }
}
