/*
 * Renders the project setup page, where the user picks a source model, the sheets on it to
 * replicate and the trades to apply, then starts the setup and moves to the status page. The
 * component builds its render tree by hand. While InitialLoad is true it shows a skeleton layout,
 * and once OnInitializedAsync has loaded the linked models and trade setting sets it switches to
 * the working layout. Selection state lives on the IsSelected flags of the sheet and trade objects
 * themselves, with one anchor item per list for shift-click ranges. The summary text, header
 * checkboxes and run-button guard are all computed from those flags on each render.
 * RunProjectSetup sends the selected trades and sheets through GardeniaDataService in two
 * requests, configure then start, before navigating away.
 */
using GaltaTo.Shared.Models;
using GaltaTo.Toolbar.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using ProjectSetupConfiguration = GaltaTo.Toolbar.Models.ProjectSetupConfiguration;

namespace GaltaTo.Client.Components.ProjectSetup;

/// <summary>
/// Routable at /ProjectSetup inside MainLayout; the class overrides BuildRenderTree itself, so
/// every frame and sequence number below is written by hand.
/// </summary>
[Route("/ProjectSetup")]
[Layout(typeof(MainLayout))]
public class Main : ComponentBase
{
    [Inject] private NavigationManager NavManager { get; set; }
    /// <summary>
    /// Supplies the linked models, the trade setting sets and the two setup requests made by
    /// RunProjectSetup.
    /// </summary>
    [Inject] private GardeniaDataService GardeniaDataService { get; set; }

    private DotNetObjectReference<Main> DotNetRef { get; set; }
    /// <summary>
    /// Filled once by LoadTradeSettingDataAsync; its count decides whether the trade setting set
    /// select is enabled.
    /// </summary>
    private List<TradeSettingSet> _tradeSettingSets { get; set; } = new();
    /// <summary>
    /// Wrappers around the trade settings of the chosen set, one per setting, each starting
    /// unselected; the list is replaced rather than edited whenever a set is chosen, so a reference
    /// held in _lastSelectedTrade stops matching any item.
    /// </summary>
    private List<SelectableTrade> Trades { get; set; } = new();
    /// <summary>
    /// True until OnInitializedAsync finishes; while true the sheet table shows its loading state
    /// and the model select is replaced by a progress bar.
    /// </summary>
    private bool _linkedModelsLoading = true;
    /// <summary>
    /// Chooses between the skeleton layout and the working layout in BuildRenderTree; it is cleared
    /// as the last step of OnInitializedAsync.
    /// </summary>
    private bool InitialLoad = true;

    private string _echoMessage = "Echo...";

    private string _echoResult = "";

    private List<LinkedModel> _linkedModels = new();

    /// <summary>
    /// Anchor rows for shift-click ranges: set by plain clicks, by ctrl or shift toggles that leave
    /// the row selected, and by each completed range.
    /// </summary>
    SelectableTrade _lastSelectedTrade;
    SelectableViewSheet _lastSelectedSheet;
    /// <summary>
    /// Set in RunProjectSetup when the chosen model is missing or carries the INTERNAL element id;
    /// its value becomes InternalModel and, while true, LinkedModel is left unset on the request.
    /// </summary>
    bool _sourceModelSelected;

    bool _selectAllSheets;
    /// <summary>
    /// Raised once a run starts; it disables the run button through GuardProjectSetup and swaps the
    /// button label for a spinner.
    /// </summary>
    bool _setupClicked;
    /// <summary>
    /// Read once from ThemeHelper during initialization; the row class functions use it to pick the
    /// highlight for selected rows.
    /// </summary>
    bool _isDarkMode;
    /// <summary>
    /// Filled by the reference capture on the sheet table in BuildSourceModelAndSheets.
    /// </summary>
    MudTable<SelectableViewSheet> _sheetsTable;
    /// <summary>
    /// The model whose sheets fill the sheet table; null when no model was loaded, in which case
    /// the sheet select-all does nothing and every sheet count is zero.
    /// </summary>
    LinkedModel _selectedLinkedModel;

    /// <summary>
    /// Emitted after either layout on every render, so these rules apply during loading as well;
    /// among them, text selection is turned off on labels, images, table cells, headings and
    /// paragraphs.
    /// </summary>
    private const string PageStyle =
        "<style>\n" +
        "    .bottom-action-bar {\n        background-color: green;\n    }\n\n" +
        "    .gardenia-height-100 {\n        height: calc(100vh - 120px);\n        overflow: hidden;\n    }\n\n" +
        "    label, img, td, th, h1, h2, h3, h4, h5, h6, p {\n        user-select: none;\n    }\n\n" +
        "    .disable-text-selection {\n        user-select: none;\n    }\n\n" +
        "    tr.selected-row > td {\n        background-color: #a87f02;\n    }\n\n\n" +
        "</style>";

    /// <summary>
    /// One shared placeholder fragment used for every header and body cell of the skeleton tables;
    /// it can be static because it reads no instance state.
    /// </summary>
    private static readonly RenderFragment SkeletonCell = builder => AddSkeleton(builder, 0);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each layout sits in its own region with a different sequence, so when InitialLoad flips,
        // the diff sees a different subtree and replaces the skeleton instead of matching its
        // frames against the working layout.
        if (InitialLoad)
        {
            builder.OpenRegion(0);
            BuildLoadingLayout(builder);
            builder.CloseRegion();
        }
        else
        {
            builder.OpenRegion(1);
            BuildProjectSetupLayout(builder);
            builder.CloseRegion();
        }

        builder.AddMarkupContent(2, PageStyle);
    }

    /// <summary>
    /// Mirrors the working layout's grid: two half-width papers and a full-width action row. The
    /// model select, sheet table, set select and trade table are drawn as skeleton placeholders,
    /// and a disabled button reads Loading Data.
    /// </summary>
    private void BuildLoadingLayout(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Spacing", 1);
        // Child content is built in nested lambdas, one builder per component level, and each
        // lambda numbers its own frames from 0.
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(0);
            grid.AddComponentParameter(1, "xs", 6);
            grid.AddComponentParameter(2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudPaper>(0);
                item.AddComponentParameter(1, "Class", "pa-2 pr-3 ml-1");
                item.AddComponentParameter(2, "Elevation", 1);
                item.AddComponentParameter(3, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudStack>(0);
                    paper.AddComponentParameter(1, "Spacing", 1);
                    paper.AddComponentParameter(2, "ChildContent", (RenderFragment)(stack =>
                    {
                        AddSectionTitle(stack, 0, "1. Select Source Model");
                        AddModelsLoading(stack, 1);
                        AddSectionTitle(stack, 2, "2. Select Sheets to Replicate");
                        // Passing null leaves the Class parameter off this placeholder table; the
                        // right-hand table passes its own class.
                        AddSkeletonTable(stack, 3, null, "height: calc(100vh - 282px)");
                    }));
                    paper.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            // Sequences continue at 3 and 6 rather than restarting, because all three MudItem
            // components are siblings in the same grid fragment.
            grid.OpenComponent<MudItem>(3);
            grid.AddComponentParameter(4, "xs", 6);
            grid.AddComponentParameter(5, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudPaper>(0);
                item.AddComponentParameter(1, "Class", "ma-0 pa-2 mr-1");
                item.AddComponentParameter(2, "Elevation", 2);
                item.AddComponentParameter(3, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudStack>(0);
                    paper.AddComponentParameter(1, "ChildContent", (RenderFragment)(stack =>
                    {
                        AddSectionTitle(stack, 0, "3. Select Trades");
                        AddSkeleton(stack, 1);
                        AddSkeletonTable(stack, 2, "ma-2 pa-2", "height: calc(100vh - 248px)");
                    }));
                    paper.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(6);
            grid.AddComponentParameter(7, "xs", 12);
            grid.AddComponentParameter(8, "Style", "");
            grid.AddComponentParameter(9, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudStack>(0);
                item.AddComponentParameter(1, "Row", true);
                item.AddComponentParameter(2, "Justify", Justify.FlexEnd);
                item.AddComponentParameter(3, "Class", "pr-2 pt-2");
                item.AddComponentParameter(4, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<MudButton>(0);
                    stack.AddComponentParameter(1, "Variant", Variant.Filled);
                    stack.AddComponentParameter(2, "Color", Color.Primary);
                    // Always disabled, because this layout exists only until the data has loaded.
                    stack.AddComponentParameter(3, "Disabled", true);
                    stack.AddComponentParameter(4, "Ripple", true);
                    stack.AddComponentParameter(5, "ChildContent", (RenderFragment)(button => AddProgressText(button, 0, " Loading Data...")));
                    stack.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Same grid shape as the loading layout. Each paper's content comes from a method group
    /// wrapped as a RenderFragment, so the methods below run with the stack's builder each time
    /// that content renders.
    /// </summary>
    private void BuildProjectSetupLayout(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Spacing", 1);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(0);
            grid.AddComponentParameter(1, "xs", 6);
            grid.AddComponentParameter(2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudPaper>(0);
                item.AddComponentParameter(1, "Class", "pa-2 pr-3 ml-1");
                item.AddComponentParameter(2, "Elevation", 1);
                item.AddComponentParameter(3, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudStack>(0);
                    paper.AddComponentParameter(1, "Spacing", 1);
                    paper.AddComponentParameter(2, "ChildContent", new RenderFragment(BuildSourceModelAndSheets));
                    paper.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(3);
            grid.AddComponentParameter(4, "xs", 6);
            grid.AddComponentParameter(5, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudPaper>(0);
                item.AddComponentParameter(1, "Class", "ma-0 pa-2 mr-1");
                item.AddComponentParameter(2, "Elevation", 2);
                item.AddComponentParameter(3, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudStack>(0);
                    paper.AddComponentParameter(1, "Spacing", 1);
                    paper.AddComponentParameter(2, "ChildContent", new RenderFragment(BuildTradeSelection));
                    paper.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(6);
            grid.AddComponentParameter(7, "xs", 12);
            grid.AddComponentParameter(8, "Style", "");
            grid.AddComponentParameter(9, "ChildContent", new RenderFragment(BuildActionBar));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Draws the model picker and the chosen model's sheet table. The loading branch uses sequence
    /// 1 and the select uses 2 to 11, so the two branches never share sequence numbers and
    /// switching between them is a plain replace.
    /// </summary>
    private void BuildSourceModelAndSheets(RenderTreeBuilder builder)
    {
        AddSectionTitle(builder, 0, "1. Select Source Model");

        if (_linkedModelsLoading)
        {
            AddModelsLoading(builder, 1);
        }
        else
        {
            builder.OpenComponent<MudSelect<LinkedModel>>(2);
            builder.AddComponentParameter(3, "Dense", true);
            builder.AddComponentParameter(4, "Typo", Typo.body2);
            builder.AddComponentParameter(5, "Label", "Select Source Model");
            builder.AddComponentParameter(6, "Variant", Variant.Outlined);
            // With no linked models the select is disabled and _selectedLinkedModel stays null.
            builder.AddComponentParameter(7, "Disabled", _linkedModels.Count < 1);
            builder.AddComponentParameter(8, "Value", _selectedLinkedModel);
            builder.AddComponentParameter(9, "Clearable", false);
            // Goes through SelectedModelChanged, which only swaps _selectedLinkedModel; the event
            // callback then re-renders this component, so the table picks up the new model's
            // sheets. Selection flags live on the sheet objects, so a model chosen again keeps the
            // rows it had selected.
            builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<LinkedModel>(this, SelectedModelChanged));
            builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(select =>
            {
                foreach (var linkedModel in _linkedModels)
                {
                    select.OpenComponent<MudSelectItem<LinkedModel>>(0);
                    select.AddComponentParameter(1, "Value", linkedModel);
                    select.AddComponentParameter(2, "ChildContent", (RenderFragment)(option => option.AddContent(0, linkedModel.Name)));
                    select.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        AddSectionTitle(builder, 12, "2. Select Sheets to Replicate");

        builder.OpenComponent<MudTable<SelectableViewSheet>>(13);
        // Null while no model is chosen.
        builder.AddComponentParameter(14, "Items", _selectedLinkedModel?.Sheets);
        builder.AddComponentParameter(15, "Loading", _linkedModelsLoading);
        builder.AddComponentParameter(16, "OnRowClick", EventCallback.Factory.Create<TableRowClickEventArgs<SelectableViewSheet>>(this, HandleSheetRowClick));
        // Rows are coloured from IsSelected and SelectOnRowClick is off, so which rows count as
        // selected is decided only by HandleSheetRowClick and the IsSelected flags.
        builder.AddComponentParameter(17, "RowClassFunc", new Func<SelectableViewSheet, int, string>(SheetRowClassFunc));
        builder.AddComponentParameter(18, "SelectOnRowClick", false);
        builder.AddComponentParameter(19, "RowClass", "cursor-pointer");
        builder.AddComponentParameter(20, "Bordered", true);
        builder.AddComponentParameter(21, "Class", "ma-2 pa-2");
        builder.AddComponentParameter(22, "Elevation", 1);
        builder.AddComponentParameter(23, "Dense", true);
        builder.AddComponentParameter(24, "Outlined", true);
        builder.AddComponentParameter(25, "FixedHeader", true);
        builder.AddComponentParameter(26, "Height", "calc(100vh - 314px)");
        builder.AddComponentParameter(27, "HeaderContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudTh>(0);
            header.AddComponentParameter(1, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudStack>(0);
                cell.AddComponentParameter(1, "Row", true);
                cell.AddComponentParameter(2, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<MudCheckBox<bool?>>(0);
                    // Bound to a nullable bool because AllSheetsSelected is null when no model is
                    // chosen; SelectAllSheets then returns without change.
                    stack.AddComponentParameter(1, "Value", AllSheetsSelected);
                    stack.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<bool?>(this, SelectAllSheets));
                    stack.CloseComponent();
                    stack.AddContent(3, "Number");
                }));
                cell.CloseComponent();
            }));
            header.CloseComponent();

            header.OpenComponent<MudTh>(2);
            header.AddComponentParameter(3, "ChildContent", Text("Name"));
            header.CloseComponent();
        }));
        // RowTemplate is a RenderFragment of the item type: for each sheet it returns a fragment
        // writing the number and name cells, each cell with its own nested builder.
        builder.AddComponentParameter(28, "RowTemplate", (RenderFragment<SelectableViewSheet>)(sheet => row =>
        {
            row.OpenComponent<MudTd>(0);
            row.AddComponentParameter(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, sheet.SheetNumber)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(2);
            row.AddComponentParameter(3, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, sheet.Name)));
            row.CloseComponent();
        }));
        builder.AddComponentParameter(29, "NoRecordsContent", NoRecords("<em>No available sheets found on this model.</em>"));
        // Stores the rendered table component instance in _sheetsTable.
        builder.AddComponentReferenceCapture(30, table => _sheetsTable = (MudTable<SelectableViewSheet>)table);
        builder.CloseComponent();
    }

    /// <summary>
    /// Draws the trade setting set picker and the trade table. Picking a set runs
    /// SelectedTradeSettingSetChanged, which rebuilds Trades, so every trade selection is lost when
    /// the set changes.
    /// </summary>
    private void BuildTradeSelection(RenderTreeBuilder builder)
    {
        AddSectionTitle(builder, 0, "3. Select Trades");

        builder.OpenComponent<MudSelect<TradeSettingSet>>(1);
        builder.AddComponentParameter(2, "Dense", true);
        builder.AddComponentParameter(3, "Typo", Typo.body2);
        builder.AddComponentParameter(4, "Label", "Select Trade Setting Set");
        builder.AddComponentParameter(5, "Variant", Variant.Outlined);
        builder.AddComponentParameter(6, "Disabled", _tradeSettingSets.Count < 1);
        builder.AddComponentParameter(7, "Value", _selectedTradeSettingSet);
        builder.AddComponentParameter(8, "Immediate", true);
        builder.AddComponentParameter(9, "Clearable", false);
        builder.AddComponentParameter(10, "Style", "min-width: 300px;");
        builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<TradeSettingSet>(this, SelectedTradeSettingSetChanged));
        builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(select =>
        {
            foreach (var tradeSettingSet in _tradeSettingSets)
            {
                select.OpenComponent<MudSelectItem<TradeSettingSet>>(0);
                select.AddComponentParameter(1, "Value", tradeSettingSet);
                // The null-conditional lets a null entry in the list render an empty option
                // instead of throwing.
                select.AddComponentParameter(2, "ChildContent", (RenderFragment)(option => option.AddContent(0, tradeSettingSet?.Name)));
                select.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTable<SelectableTrade>>(13);
        builder.AddComponentParameter(14, "Items", Trades);
        builder.AddComponentParameter(15, "Hover", true);
        builder.AddComponentParameter(16, "OnRowClick", EventCallback.Factory.Create<TableRowClickEventArgs<SelectableTrade>>(this, HandleTradeRowClick));
        builder.AddComponentParameter(17, "RowClassFunc", new Func<SelectableTrade, int, string>(TradeRowClassFunc));
        builder.AddComponentParameter(18, "SelectOnRowClick", false);
        builder.AddComponentParameter(19, "RowClass", "cursor-pointer");
        builder.AddComponentParameter(20, "Bordered", true);
        builder.AddComponentParameter(21, "Class", "ma-2 pa-2");
        builder.AddComponentParameter(22, "Elevation", 1);
        builder.AddComponentParameter(23, "Dense", true);
        builder.AddComponentParameter(24, "Outlined", true);
        builder.AddComponentParameter(25, "FixedHeader", true);
        builder.AddComponentParameter(26, "Height", "calc(100vh - 278px)");
        builder.AddComponentParameter(27, "HeaderContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudTh>(0);
            header.AddComponentParameter(1, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudStack>(0);
                cell.AddComponentParameter(1, "Row", true);
                cell.AddComponentParameter(2, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<MudCheckBox<bool>>(0);
                    // Plain bool here. AllTradesSelected is true for an empty Trades list, since
                    // TrueForAll over no items returns true, so the header box shows checked when
                    // there are no trades.
                    stack.AddComponentParameter(1, "Value", AllTradesSelected);
                    stack.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<bool>(this, SelectAllTrades));
                    stack.CloseComponent();
                    stack.AddContent(3, "Name");
                }));
                cell.CloseComponent();
            }));
            header.CloseComponent();

            header.OpenComponent<MudTh>(2);
            header.AddComponentParameter(3, "ChildContent", Text("Abbreviation"));
            header.CloseComponent();
        }));
        builder.AddComponentParameter(28, "RowTemplate", (RenderFragment<SelectableTrade>)(trade => row =>
        {
            row.OpenComponent<MudTd>(0);
            // Each row shows the wrapped setting's name and abbreviation; TradeSetting is set on
            // every wrapper built in this class.
            row.AddComponentParameter(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, trade.TradeSetting.Name)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(2);
            row.AddComponentParameter(3, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, trade.TradeSetting.Abbreviation)));
            row.CloseComponent();
        }));
        builder.AddComponentParameter(29, "NoRecordsContent", NoRecords("<em>No trades.</em>"));
        builder.CloseComponent();
    }

    /// <summary>
    /// Bottom bar with the selection summary on the left and the run button on the right. Both read
    /// the computed properties below on every render, so they follow each click without extra
    /// bookkeeping.
    /// </summary>
    private void BuildActionBar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "Justify", Justify.SpaceBetween);
        builder.AddComponentParameter(3, "Class", "pr-2 pt-2");
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(bar =>
        {
            bar.OpenComponent<MudStack>(0);
            bar.AddComponentParameter(1, "Spacing", 0);
            bar.AddComponentParameter(2, "style", "margin-left: 1em; margin-top: -0.5em");
            bar.AddComponentParameter(3, "ChildContent", (RenderFragment)(summary =>
            {
                summary.OpenElement(0, "span");
                summary.AddContent(1, ResultText);
                summary.CloseElement();

                // The preview appears only when a run is possible, that is, when at least one
                // sheet and one trade are selected and no run has started.
                if (!GuardProjectSetup)
                {
                    summary.OpenElement(2, "span");
                    summary.OpenElement(3, "em");
                    summary.AddContent(4, ResultPreviewText);
                    summary.CloseElement();
                    summary.CloseElement();
                }
            }));
            bar.CloseComponent();

            bar.OpenComponent<MudButton>(4);
            bar.AddComponentParameter(5, "Variant", Variant.Filled);
            bar.AddComponentParameter(6, "Color", Color.Primary);
            bar.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RunProjectSetup));
            // The button stays disabled until the selection is complete and again once a run
            // starts; RunProjectSetup checks the same guard, so a click that still arrives does
            // nothing.
            bar.AddComponentParameter(8, "Disabled", GuardProjectSetup);
            bar.AddComponentParameter(9, "Ripple", true);
            bar.AddComponentParameter(10, "ChildContent", (RenderFragment)(button =>
            {
                // While running, the button shows a spinner with Processing and returns early, so
                // the normal label frames at sequences 1 and 2 are not emitted.
                if (_setupClicked)
                {
                    AddProgressText(button, 0, "Processing...");
                    return;
                }

                button.OpenComponent<MudText>(1);
                button.AddComponentParameter(2, "ChildContent", Text("Run Project Setup"));
                button.CloseComponent();
            }));
            bar.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps plain text as a fragment; AddContent writes it as text, so titles and labels are not
    /// parsed as markup.
    /// </summary>
    private static RenderFragment Text(string text) => builder => builder.AddContent(0, text);

    /// <summary>
    /// Unlike Text, the string is written with AddMarkupContent and parsed as HTML; callers here
    /// pass fixed literals that contain em tags.
    /// </summary>
    private static RenderFragment NoRecords(string markup) => builder =>
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.subtitle1);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(0, markup)));
        builder.CloseComponent();
    };

    /// <summary>
    /// Each helper below opens a region at the caller's sequence, so its inner frames can number
    /// from 0 without clashing with the caller's other frames.
    /// </summary>
    private static void AddSectionTitle(RenderTreeBuilder builder, int sequence, string title)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddComponentParameter(2, "Class", "ml-3");
        builder.AddComponentParameter(3, "ChildContent", Text(title));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Placeholder shown while linked models load: a small italic caption over an indeterminate
    /// progress bar, inside a stack with a fixed 65px height.
    /// </summary>
    private static void AddModelsLoading(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Spacing", 0);
        builder.AddComponentParameter(2, "Style", "height: 65px;");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudText>(0);
            stack.AddComponentParameter(1, "ChildContent", (RenderFragment)(text =>
                text.AddMarkupContent(0, "<span style=\"font-size: 8pt;\"><em>Loading available models...</em></span>")));
            stack.CloseComponent();

            stack.OpenComponent<MudProgressLinear>(2);
            stack.AddComponentParameter(3, "Size", Size.Small);
            stack.AddComponentParameter(4, "Indeterminate", true);
            stack.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void AddSkeleton(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSkeleton>(0);
        builder.AddComponentParameter(1, "SkeletonType", SkeletonType.Rectangle);
        builder.AddComponentParameter(2, "Height", "35px");
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Static two-column placeholder table with ten body rows of skeleton cells. The loop reuses
    /// sequences 7 to 11 on every pass, which is the usual pattern for frames emitted in a loop
    /// without keys.
    /// </summary>
    private static void AddSkeletonTable(RenderTreeBuilder builder, int sequence, string cssClass, string style)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSimpleTable>(0);
        builder.AddComponentParameter(1, "Hover", true);
        builder.AddComponentParameter(2, "Bordered", true);
        // A null class leaves the parameter unset rather than passing null.
        if (cssClass != null)
        {
            builder.AddComponentParameter(3, "Class", cssClass);
        }
        builder.AddComponentParameter(4, "Elevation", 1);
        builder.AddComponentParameter(5, "Dense", true);
        builder.AddComponentParameter(6, "Outlined", true);
        builder.AddComponentParameter(7, "FixedHeader", true);
        builder.AddComponentParameter(8, "Style", style);
        builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(table =>
        {
            table.OpenElement(0, "thead");
            table.OpenElement(1, "tr");
            table.OpenComponent<MudTh>(2);
            table.AddComponentParameter(3, "ChildContent", SkeletonCell);
            table.CloseComponent();
            table.OpenComponent<MudTh>(4);
            table.AddComponentParameter(5, "ChildContent", SkeletonCell);
            table.CloseComponent();
            table.CloseElement();
            table.CloseElement();

            table.OpenElement(6, "tbody");
            for (int row = 0; row < 10; row++)
            {
                table.OpenElement(7, "tr");
                table.OpenComponent<MudTd>(8);
                table.AddComponentParameter(9, "ChildContent", SkeletonCell);
                table.CloseComponent();
                table.OpenComponent<MudTd>(10);
                table.AddComponentParameter(11, "ChildContent", SkeletonCell);
                table.CloseComponent();
                table.CloseElement();
            }
            table.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Spinner and text side by side, used both for the Loading Data button and for Processing on
    /// the run button.
    /// </summary>
    private static void AddProgressText(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(3, "Justify", Justify.SpaceBetween);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudProgressCircular>(0);
            stack.AddComponentParameter(1, "Size", Size.Small);
            stack.AddComponentParameter(2, "Indeterminate", true);
            stack.CloseComponent();

            stack.OpenComponent<MudText>(3);
            stack.AddComponentParameter(4, "ChildContent", Text(text));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Joins the two counts; 3 sheets and 2 trades give "3 sheet(s) selected. " then a space and "2
    /// trade(s) selected. ". Either part is empty when its count is zero.
    /// </summary>
    private string ResultText => $"{SelectedSheetText} {SelectedTradesText}";
        
    /// <summary>
    /// The number of sheets to be made is sheets times trades: 4 selected sheets and 3 selected
    /// trades give Creating 12 Sheets.
    /// </summary>
    private string ResultPreviewText => $"Creating {NumberOfSelectedSheets * NumberOfSelectedTrades} Sheets";

    private string SelectedSheetText
    {
        get
        {
            if (!AtLeastOneSheetSelected)
            {
                return string.Empty;
            }

            return $"{NumberOfSelectedSheets} sheet(s) selected. ";
        }
    }

    private string SelectedTradesText
    {
        get
        {
            if (!AtLeastOneTradeSelected)
            {
                return string.Empty;
            }

            return $"{NumberOfSelectedTrades} trade(s) selected. ";
        }
    }

    /// <summary>
    /// Zero when no model is chosen, since AtLeastOneSheetSelected checks for a null model before
    /// Sheets is read.
    /// </summary>
    private int NumberOfSelectedSheets
    {
        get
        {
            if (!AtLeastOneSheetSelected) return 0;
            return _selectedLinkedModel.Sheets.Count(x => x.IsSelected);
        }
    }

    private int NumberOfSelectedTrades
    {
        get
        {
            if (!AtLeastOneTradeSelected) return 0;
            return Trades.Count(x => x.IsSelected);
        }
    }

    /// <summary>
    /// TrueForAll over an empty list is true, so with no trades this reports all selected.
    /// </summary>
    private bool AllTradesSelected
    {
        get { return Trades.TrueForAll(x => x.IsSelected); }
    }

    /// <summary>
    /// Null when no model is chosen; otherwise true only when every sheet of the model is selected,
    /// and also true for a model with no sheets.
    /// </summary>
    private bool? AllSheetsSelected
    {
        get
        {
            return _selectedLinkedModel?.Sheets.TrueForAll(x => x.IsSelected);
        }
    }

    /// <summary>
    /// Toggle for the header checkbox. If every trade is already selected, all are cleared;
    /// otherwise all are selected, so a partly selected list becomes fully selected.
    /// </summary>
    public void SelectAllTrades(bool isSelected)
    {
        if (AllTradesSelected)
        {
            Trades.ForEach(x => { x.IsSelected = false; });
            StateHasChanged();
            return;
        }

        Trades.ForEach(x => { x.IsSelected = true; });

        StateHasChanged();
    }

    /// <summary>
    /// Same toggle for sheets, guarded so a missing model or a model with no sheets changes
    /// nothing. Example: with 2 of 5 sheets selected, AllSheetsSelected is false and all 5 become
    /// selected; a second call clears all 5.
    /// </summary>
    public void SelectAllSheets(bool? isSelected)
    {
        if (_selectedLinkedModel == null)
        {
            return;
        } 
        if (!_selectedLinkedModel.Sheets.Any())
        {
            return;
        }

        if (AllSheetsSelected == true)
        {
            _selectedLinkedModel.Sheets.ForEach(x => x.IsSelected = false);
            StateHasChanged();
            return;
        }

        _selectedLinkedModel.Sheets.ForEach(x => x.IsSelected = true);

        StateHasChanged();
    }

    /// <summary>
    /// Selected rows get the primary theme class in dark mode and a pale yellow class otherwise;
    /// unselected rows get an empty class.
    /// </summary>
    private string SheetRowClassFunc(SelectableViewSheet item, int index)
    {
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

    private string TradeRowClassFunc(SelectableTrade item, int index)
    {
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

    /// <summary>
    /// Desktop-style selection for sheets. A plain click makes the row the only selection and the
    /// new anchor, and ctrl toggles the row and keeps the others. Shift with nothing selected
    /// toggles the row. Shift with a selection marks every row between the anchor and the clicked
    /// row, inclusive, without clearing rows outside that span.
    /// </summary>
    public void HandleSheetRowClick(TableRowClickEventArgs<SelectableViewSheet> args)
    {
        //When item is clicked, check if ctrl and shift are clicked
        var item = args.Item;
        var sheets = _selectedLinkedModel?.Sheets;

        if (!args.MouseEventArgs.CtrlKey && !args.MouseEventArgs.ShiftKey)
        {
            sheets.ForEach(x => x.IsSelected = false);
            item.IsSelected = true;
            _lastSelectedSheet = item;
            StateHasChanged();
            return;
        } 
        
        // Ctrl is checked before shift, so a ctrl-shift click behaves as a ctrl toggle. Toggling a
        // row off leaves the anchor where it was.
        if (args.MouseEventArgs.CtrlKey)
        {
            // Toggle selection of this item
            item.IsSelected = !item.IsSelected;
            if (item.IsSelected)
            {
                _lastSelectedSheet = item;
            }
            StateHasChanged();
            return;
        }

        if (!sheets.Any(x => x.IsSelected))
        {
            // Toggle selection of this item
            item.IsSelected = !item.IsSelected;

            if (item.IsSelected)
            {
                _lastSelectedSheet = item;
            }

            StateHasChanged();
            return;
        }

        // Reaching here means shift is held and at least one sheet is selected, since the earlier
        // branches returned for every other case.
        if (sheets.Any(x => x.IsSelected) && args.MouseEventArgs.ShiftKey)
        {
            if (_lastSelectedSheet == null)
            {
                return; // No previous selection exists
            }

            // IndexOf gives -1 if the anchor is not in this list, for example after the model
            // changed; the range then starts at the first row.
            int lastSelectedIndex = sheets.IndexOf(_lastSelectedSheet);
            // The clicked row comes from the bound list, so its index is found.
            int currentSelectedIndex = sheets.IndexOf(item);

            // A shift-click on the anchor itself toggles just that row.
            if (currentSelectedIndex == lastSelectedIndex)
            {
                item.IsSelected = !item.IsSelected;
                _lastSelectedSheet = item;
                StateHasChanged();
                return;
            }

            int start = 0;
            int end = 0;

            // Orders the two indices. Example: anchor at index 5 and click at index 2 give start 2
            // and end 5, so rows 2, 3, 4 and 5 are selected and the clicked row becomes the
            // anchor.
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

            // Math.Max turns a start of -1 into 0; rows in the span are only set, never cleared.
            for (int i = Math.Max(start, 0); i <= end; i++)
            {
                sheets[i].IsSelected = true;
            }

            _lastSelectedSheet = item;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Same selection rules as HandleSheetRowClick, applied to Trades, with AtLeastOneTradeSelected
    /// standing in for the sheet Any check.
    /// </summary>
    public void HandleTradeRowClick(TableRowClickEventArgs<SelectableTrade> args)
    {
        //When item is clicked, check if ctrl and shift are clicked
        var item = args.Item;

        if (!args.MouseEventArgs.CtrlKey && !args.MouseEventArgs.ShiftKey)
        {
            Trades.ForEach(x => x.IsSelected = false);
            item.IsSelected = true;
            _lastSelectedTrade = item;
            StateHasChanged();
            return;
        } 
        
        if (args.MouseEventArgs.CtrlKey)
        {
            // Toggle selection of this item
            item.IsSelected = !item.IsSelected;
            if (item.IsSelected)
            {
                _lastSelectedTrade = item;
            }
            StateHasChanged();
            return;
        }


        if (!AtLeastOneTradeSelected)
        {
            // Toggle selection of this item
            item.IsSelected = !item.IsSelected;

            if (item.IsSelected)
            {
                _lastSelectedTrade = item;
            }

            StateHasChanged();
            return;
        }

        // Only shift-clicks with an existing selection reach this branch.
        if (AtLeastOneTradeSelected && args.MouseEventArgs.ShiftKey)
        {
            if (_lastSelectedTrade == null)
            {
                return; // No previous selection exists
            }

            // A new trade setting set rebuilds Trades, so an old anchor gives -1 here and the
            // range starts at the first row.
            int lastSelectedIndex = Trades.IndexOf(_lastSelectedTrade);
            int currentSelectedIndex = Trades.IndexOf(item);

            if (currentSelectedIndex == lastSelectedIndex)
            {
                item.IsSelected = !item.IsSelected;
                _lastSelectedTrade = item;
                StateHasChanged();
                return;
            }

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

            // As for sheets: an anchor at index 1 and a click at index 4 select trades 1 to 4 and
            // leave the others as they were.
            for (int i = Math.Max(start, 0); i <= end; i++)
            {
                Trades[i].IsSelected = true;
            }

            _lastSelectedTrade = item;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Drives the summary text, the shift branches in HandleTradeRowClick and the run guard.
    /// </summary>
    public bool AtLeastOneTradeSelected => Trades.Count(x => x.IsSelected) >= 1;
    public bool AtLeastOneSheetSelected
    {
        get
        {
            if (_selectedLinkedModel == null) return false;
            return _selectedLinkedModel.Sheets.Count(x => x.IsSelected) >= 1;
        }
    }

    /// <summary>
    /// True blocks the run. A run needs at least one trade, at least one sheet on the chosen model,
    /// and no run already started.
    /// </summary>
    public bool GuardProjectSetup => !AtLeastOneTradeSelected || !AtLeastOneSheetSelected || _setupClicked;
    /// <summary>
    /// Starts as the first loaded set, then follows the set select.
    /// </summary>
    private TradeSettingSet _selectedTradeSettingSet { get; set; }

    /// <summary>
    /// Blazor renders once when this method first awaits, while InitialLoad is still true and the
    /// skeleton shows; after the method finishes it renders again with the working layout.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Trade setting sets load alongside the linked model request, and both are in before the
        // loaded layout, which reads them, first renders.
        var tradeSettingsLoad = Task.Run(LoadTradeSettingDataAsync);
            
        _linkedModels = await GardeniaDataService.RequestLinkedModels();
        await tradeSettingsLoad;

        _isDarkMode = ThemeHelper.IsDarkMode();

        // Exactly one model is selected outright; with none, _selectedLinkedModel stays null and
        // the select is disabled.
        if (_linkedModels.Count == 1)
        {
            _selectedLinkedModel = _linkedModels.First();
        }

        // Example: Structure, Architecture, MEP picks Architecture; Site, Shell has no match and
        // picks Shell.
        if (_linkedModels.Count > 1)
        {
            //Default to the first model that has arch in the name
            if (_linkedModels.Any(l => l.Name.Contains("arch", StringComparison.InvariantCultureIgnoreCase)))
            {
                _selectedLinkedModel = _linkedModels.First(l =>
                    l.Name.Contains("arch", StringComparison.InvariantCultureIgnoreCase));
            }
            else
            {
                //Default to the second linked model
                _selectedLinkedModel = _linkedModels[1];
            }

        }

        // Both flags are cleared only after the default model is set, so the first working render
        // already shows that model's sheets.
        _linkedModelsLoading = false;

        InitialLoad = false;
    }

    /// <summary>
    /// Contains no await, so it runs to completion on the thread given by Task.Run. It loads the
    /// sets, picks the first, and builds unselected Trades from its settings; with no sets, Trades
    /// stays the empty list from the field initializer.
    /// </summary>
    private async Task LoadTradeSettingDataAsync()
    {
        _tradeSettingSets = new List<TradeSettingSet>();

        _tradeSettingSets = GardeniaDataService.LoadTradeSettingSets();

        if (_tradeSettingSets.Count > 0)
        {
            _selectedTradeSettingSet = _tradeSettingSets.First();

            Trades = _selectedTradeSettingSet.TradeSettings
                .Select(x => new SelectableTrade { TradeSetting = x, IsSelected = false })
                .ToList();
        }
    }

    /// <summary>
    /// The previous model's sheet flags are left as they are; the counts and RunProjectSetup read
    /// only the newly chosen model's sheets.
    /// </summary>
    private async Task SelectedModelChanged(LinkedModel linkedModel)
    {
        _selectedLinkedModel = linkedModel;
    }

    /// <summary>
    /// Wraps each trade setting of the new set afresh with IsSelected false, so all trade
    /// selections reset.
    /// </summary>
    private async Task SelectedTradeSettingSetChanged(TradeSettingSet tradeSettingSet)
    {
        _selectedTradeSettingSet = tradeSettingSet;

        Trades = _selectedTradeSettingSet.TradeSettings
            .Select(x => new SelectableTrade { TradeSetting = x, IsSelected = false })
            .ToList();
            
    }

    /// <summary>
    /// Starts the setup once. The guard stops a second run, and setting _setupClicked then calling
    /// StateHasChanged before the first await lets the button go disabled and show Processing while
    /// the requests are in flight.
    /// </summary>
    private async Task RunProjectSetup()
    {

        if (GuardProjectSetup)
        {
            return;
        }

        _setupClicked = true;

        StateHasChanged();

        // A missing model, or one whose element id is INTERNAL, is sent as the internal model.
        if (_selectedLinkedModel is null || _selectedLinkedModel.ElementId == "INTERNAL")
        {
            _sourceModelSelected = true;
        }

        // Only the selected trade settings and the selected sheet wrappers go into the request.
        var configureProjectSetup = new
            ConfigureProjectSetup()
            {
                SelectedTrades = Trades
                    .Where(t => t.IsSelected)
                    .Select(t => t.TradeSetting)
                    .ToList(),
                SelectedSheets = _selectedLinkedModel?.Sheets.Where(s => s.IsSelected).ToList()

            };

        configureProjectSetup.InternalModel = _sourceModelSelected;

        if (!_sourceModelSelected)
        {
            configureProjectSetup.LinkedModel = _selectedLinkedModel;
        }

        // The configure request returns the configuration that the start request then takes, so
        // these two calls must run in this order.
        var configuration = await GardeniaDataService.ConfigureProjectSetupRequest(configureProjectSetup);

        await GardeniaDataService.StartProjectSetupRequest(configuration);

        // Navigation happens only after both requests have completed.
        NavManager.NavigateTo("/Status");
    }
}
