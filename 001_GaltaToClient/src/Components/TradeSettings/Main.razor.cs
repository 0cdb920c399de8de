/*
 * A routable Blazor page for viewing and editing trade setting sets, built as a hand-written
 * render tree instead of Razor markup. OnInitializedAsync loads every saved set through
 * GardeniaDataService and selects the first one, then fetches the model's view templates, which
 * feed the template dropdowns in the plan columns. The toolbar switches between a set selector and
 * a rename field, and offers create, duplicate, export, rename and delete actions; each of these
 * writes through the data service and most of them reload the whole list. The grid edits
 * TradeSetting objects in the selected set's own list and saves the entire set whenever a cell
 * edit is committed.
 */
using GaltaTo.Client.Components.Shared;
using GaltaTo.Shared.Models;
using GaltaTo.Toolbar.Models;
using LiteDB;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace GaltaTo.Client.Components.TradeSettings
{
    [Layout(typeof(TradeSettingsLayout))]
    [Route("/TradeSettings")]
    public class Main : ComponentBase
    {
        /// <summary>
        /// Each icon constant is inner SVG markup, passed as the Icon parameter of MudBlazor
        /// buttons and menus.
        /// </summary>
        private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
        private const string CancelIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\" opacity=\".87\"/><path d=\"M12 2C6.47 2 2 6.47 2 12s4.47 10 10 10 10-4.47 10-10S17.53 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8zm3.59-13L12 10.59 8.41 7 7 8.41 10.59 12 7 15.59 8.41 17 12 13.41 15.59 17 17 15.59 13.41 12 17 8.41z\"/>";
        private const string SaveIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm2 16H5V5h11.17L19 7.83V19zm-7-7c-1.66 0-3 1.34-3 3s1.34 3 3 3 3-1.34 3-3-1.34-3-3-3zM6 6h9v4H6z\"/>";
        private const string MoreIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 8c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm0 2c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0 6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"/>";
        private const string DownloadIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M19,9h-4V3H9v6H5l7,7L19,9z\"/></g>";
        private const string ImportIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M14 2H6c-1.1 0-1.99.9-1.99 2L4 20c0 1.1.89 2 1.99 2H18c1.1 0 2-.9 2-2V8l-6-6zm4 18H6V4h7v5h5v11zM8 15.01l1.41 1.41L11 14.84V19h2v-4.16l1.59 1.59L16 15.01 12.01 11z\"/>";
        private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
        private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

        /// <summary>
        /// Written out as raw markup at the end of every render, whether or not data has loaded.
        /// The .trade-setting-row selector matches the RowClass given to the grid, so the hover
        /// rules apply to grid rows.
        /// </summary>
        private const string PageStyles =
            "<style>\n" +
            "    .gardenia-full-height-scroll {\n" +
            "        height: calc(100vh - 250px);\n" +
            "        overflow-y: scroll;\n" +
            "    }\n\n" +
            "    .edit-icon {\n" +
            "        visibility: hidden;\n" +
            "    }\n\n" +
            "    .trade-setting-row:hover {\n" +
            "        cursor: pointer;\n" +
            "    }\n\n" +
            "    .trade-setting-row:hover * {\n" +
            "        cursor: pointer;\n" +
            "    }\n\n" +
            "    .trade-setting-row:hover .edit-icon {\n" +
            "        visibility: visible;\n" +
            "    }\n\n" +
            "    label, img, td, th, h1, h2, h3, h4, h5, h6, p {\n" +
            "        user-select: none;\n" +
            "    }\n" +
            "</style>";

        /// <summary>
        /// Supplied by dependency injection before OnInitializedAsync runs, so they can be used
        /// from the first load onward.
        /// </summary>
        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private GardeniaDataService GardeniaDataService { get; set; }

        /// <summary>
        /// The sets shown in the selector. LoadInitialDataAsync replaces the list each time it
        /// runs, and NewBlankSet appends to it in place.
        /// </summary>
        private List<TradeSettingSet> _tradeSettingSets = new List<TradeSettingSet>();
        /// <summary>
        /// Both flags start true so the grid shows its loading bar until the set load and the view
        /// template load have each finished.
        /// </summary>
        private bool _loadingTradeSettings = true;
        private bool _loadingViewTemplates = true;
        private bool LoadingData => _loadingTradeSettings || _loadingViewTemplates;

        /// <summary>
        /// Template names for the three plan kinds. Each list begins with "&lt;None&gt;" and the
        /// names already used in saved sets, and LoadModelViewTemplates appends the model's
        /// templates. A list can therefore hold duplicates, which AddPlanColumn removes when it
        /// renders the options.
        /// </summary>
        private List<string> _availableFloorPlanTemplates = new List<string>();
        private List<string> _availableCeilingPlanTemplates = new List<string>();
        private List<string> _availableStructuralPlanTemplates = new List<string>();

        private List<GardeniaViewTemplate> _modelViewTemplates = new List<GardeniaViewTemplate>();

        /// <summary>
        /// Holds rename state. StartName is the name when renaming began and BoundValue follows the
        /// text field; NameChanged drives whether Save is disabled. Revert copies BoundValue into
        /// StartName, after which NameChanged is false.
        /// </summary>
        class EditableTradeSettingSetName
        {
            public ObjectId TradeSettingSetId;
            public bool NameChanged => StartName != BoundValue;
            public void Revert() => StartName = BoundValue;
            public string StartName = string.Empty;
            public string BoundValue = string.Empty;
        }

        /// <summary>
        /// Stays null until BeginEditTradeSettingSetName first runs. The rename controls that read
        /// it are rendered only after _renameTradeSettingSet is set, and that flag is set after
        /// this property is assigned.
        /// </summary>
        private EditableTradeSettingSetName _editableTradeSettingSetName { get; set; }

        /// <summary>
        /// Sequence numbers are fixed literals, which lets the renderer diff the tree; each nested
        /// RenderFragment lambda gets its own builder scope, so numbering restarts at 0 inside it.
        /// A Skeleton placeholder is shown until _loaded becomes true.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (_loaded)
            {
                builder.OpenComponent<MudGrid>(0);
                builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(0);
                    grid.AddComponentParameter(1, "xs", 12);
                    grid.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudStack>(0);
                        item.AddComponentParameter(1, "AlignItems", (AlignItems?)AlignItems.Center);
                        item.AddComponentParameter(2, "Justify", (Justify?)Justify.FlexStart);
                        item.AddComponentParameter(3, "Spacing", 2);
                        item.AddAttribute(4, "ChildContent", (RenderFragment)RenderPageContent);
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                // Sequence 2 differs from the MudGrid's 0, so the diff treats switching from
                // skeleton to content as one frame being replaced by another.
                builder.OpenComponent<Skeleton>(2);
                builder.CloseComponent();
            }

            builder.AddMarkupContent(3, PageStyles);
        }

        /// <summary>
        /// The toolbar is always rendered. Below it exactly one of three blocks appears, because
        /// the conditions cannot overlap: no sets at all gives an alert with create buttons, sets
        /// with none selected gives a prompt, and a selected set gives the grid.
        /// </summary>
        private void RenderPageContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Row", true);
            builder.AddComponentParameter(2, "AlignItems", (AlignItems?)AlignItems.Center);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderToolbar);
            builder.CloseComponent();

            if (_selectedTradeSettingSet == null && _tradeSettingSets.Count == 0)
            {
                builder.OpenComponent<MudAlert>(4);
                builder.AddComponentParameter(5, "Variant", Variant.Outlined);
                builder.AddComponentParameter(6, "Severity", Severity.Warning);
                builder.AddAttribute(7, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.OpenComponent<MudStack>(0);
                    alert.AddAttribute(1, "ChildContent", (RenderFragment)(stack =>
                    {
                        AddText(stack, 0, Typo.body1, "No trade setting sets available.");
                        // Both buttons route into the same creation flows as the toolbar's add
                        // menu and the default set loader, so an empty page can be populated
                        // without the toolbar.
                        AddButton(stack, 10, "Start From Blank", EventCallback.Factory.Create<MouseEventArgs>(this, NewBlankSet));
                        AddButton(stack, 20, "Load Default GaltaTo Setting Set", EventCallback.Factory.Create<MouseEventArgs>(this, NewDefaultSet));
                    }));
                    alert.CloseComponent();
                }));
                builder.CloseComponent();
            }

            if (_selectedTradeSettingSet == null && _tradeSettingSets.Count > 0)
            {
                builder.OpenComponent<MudAlert>(8);
                builder.AddComponentParameter(9, "Variant", Variant.Outlined);
                builder.AddComponentParameter(10, "Severity", Severity.Warning);
                builder.AddAttribute(11, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.OpenComponent<MudStack>(0);
                    alert.AddAttribute(1, "ChildContent", (RenderFragment)(stack =>
                    {
                        AddText(stack, 0, Typo.body1, "No trade setting set is selected.");
                        AddText(stack, 10, Typo.body2, "Please select one above.");
                    }));
                    alert.CloseComponent();
                }));
                builder.CloseComponent();
            }

            if (_selectedTradeSettingSet != null)
            {
                // A region gives RenderTradeSettingGrid its own sequence space, so its numbers 0
                // to 23 do not clash with the numbers used in this method.
                builder.OpenRegion(12);
                RenderTradeSettingGrid(builder);
                builder.CloseRegion();
            }
        }

        /// <summary>
        /// Renders the add menu, then either rename mode or normal mode. In rename mode the method
        /// returns early, so the set selector and the actions menu disappear, and the selection
        /// cannot change until the rename is saved or cancelled.
        /// </summary>
        private void RenderToolbar(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.OpenComponent<MudMenu>(1);
            builder.AddComponentParameter(2, "Icon", AddIcon);
            // Creating a set is blocked while a rename is in progress, since the rename targets
            // whichever set is selected.
            builder.AddComponentParameter(3, "Disabled", _renameTradeSettingSet);
            builder.AddComponentParameter(4, "Color", Color.Primary);
            builder.AddComponentParameter(5, "Variant", Variant.Filled);
            builder.AddComponentParameter(6, "AriaLabel", "New Trade Settings Set");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(menu =>
            {
                AddMenuItem(menu, 0, null, EventCallback.Factory.Create<MouseEventArgs>(this, NewBlankSet), "New Blank Set");
                AddMenuItem(menu, 10, null, EventCallback.Factory.Create<MouseEventArgs>(this, DuplicateSet), "Duplicate Current Set");
            }));
            builder.CloseComponent();
            builder.CloseElement();

            if (_renameTradeSettingSet)
            {
                builder.OpenComponent<MudTextField<string>>(8);
                builder.AddComponentParameter(9, "Variant", Variant.Outlined);
                builder.AddComponentParameter(10, "Label", "Rename " + _editableTradeSettingSetName.StartName);
                builder.AddComponentParameter(11, "Style", "min-width: 300px;");
                builder.AddComponentParameter(12, "Immediate", true);
                builder.AddComponentParameter(13, "Value", _editableTradeSettingSetName.BoundValue);
                // With Immediate set, the value updates on each keystroke rather than on blur.
                // Save's enabled state therefore tracks typing; for example, typing the starting
                // name back in disables Save again.
                builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { _editableTradeSettingSetName.BoundValue = value; }));
                builder.CloseComponent();

                AddTooltipIconButton(builder, 20, "Cancel Rename", CancelIcon, false, CancelEditName);
                AddTooltipIconButton(builder, 30, "Save Name", SaveIcon, !_editableTradeSettingSetName.NameChanged, SaveName);
                return;
            }

            // Sequence numbers jump to 40 so this branch cannot reuse numbers that the rename
            // branch used at 8 to 30.
            builder.OpenComponent<MudSelect<TradeSettingSet>>(40);
            builder.AddComponentParameter(41, "Dense", true);
            builder.AddComponentParameter(42, "Typo", Typo.body2);
            builder.AddComponentParameter(43, "Label", "Select Trade Setting Set");
            builder.AddComponentParameter(44, "Variant", Variant.Outlined);
            // The selector is disabled when no sets exist, but it is still rendered, so _mudSelect
            // is captured even in the empty state that NewDefaultSet and NewBlankSet start from.
            builder.AddComponentParameter(45, "Disabled", _tradeSettingSets.Count < 1);
            builder.AddComponentParameter(46, "Value", _selectedTradeSettingSet);
            builder.AddComponentParameter(47, "Immediate", true);
            builder.AddComponentParameter(48, "Clearable", false);
            builder.AddComponentParameter(49, "Style", "min-width: 300px;");
            builder.AddComponentParameter(50, "ValueChanged", EventCallback.Factory.Create<TradeSettingSet>(this, SelectedTradeSettingSetChanged));
            builder.AddAttribute(51, "ChildContent", (RenderFragment)(select =>
            {
                foreach (var tradeSettingSet in _tradeSettingSets)
                {
                    select.OpenComponent<MudSelectItem<TradeSettingSet>>(0);
                    select.AddComponentParameter(1, "Value", tradeSettingSet);
                    // The option text is the set's Name, so sets that share a name look the same
                    // in the list.
                    select.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, tradeSettingSet?.Name)));
                    select.CloseComponent();
                }
            }));
            // The captured instance is used by the create, duplicate and delete handlers to force
            // the selector to re-render after the set list changes.
            builder.AddComponentReferenceCapture(52, value => _mudSelect = (MudSelect<TradeSettingSet>)value);
            builder.CloseComponent();

            builder.OpenElement(60, "div");
            builder.OpenComponent<MudMenu>(61);
            builder.AddComponentParameter(62, "Icon", MoreIcon);
            builder.AddComponentParameter(63, "Variant", Variant.Outlined);
            builder.AddComponentParameter(64, "Color", Color.Primary);
            builder.AddComponentParameter(65, "AriaLabel", "Actions");
            builder.AddAttribute(66, "ChildContent", (RenderFragment)(menu =>
            {
                AddMenuItem(menu, 0, DownloadIcon, EventCallback.Factory.Create<MouseEventArgs>(this, DownloadJsonFile), "Export Current Set");

                menu.OpenComponent<MudMenuItem>(10);
                menu.AddComponentParameter(11, "Icon", ImportIcon);
                // This item navigates to a separate import page through Href rather than running a
                // handler here.
                menu.AddComponentParameter(12, "Href", "/TradeSettingsImport");
                menu.AddAttribute(13, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Import Set From File")));
                menu.CloseComponent();

                AddMenuItem(menu, 20, EditIcon, EventCallback.Factory.Create<MouseEventArgs>(this, BeginEditTradeSettingSetName), "Rename");
                AddMenuItem(menu, 30, DeleteIcon, EventCallback.Factory.Create<MouseEventArgs>(this, DeleteTradeSettingSet), "Delete");
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Items is the selected set's own TradeSettings list, so grid edits change those objects
        /// in place and CommitChanges then saves the whole set. The id matches the element id
        /// passed to the scrollToBottom script, and the grid reference is captured for AddRow.
        /// </summary>
        private void RenderTradeSettingGrid(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDataGrid<TradeSetting>>(0);
            builder.AddComponentParameter(1, "id", "TradeSettingsMudGrid");
            builder.AddComponentParameter(2, "Loading", LoadingData);
            builder.AddComponentParameter(3, "LoadingProgressColor", Color.Secondary);
            builder.AddComponentParameter(4, "ReadOnly", false);
            builder.AddComponentParameter(5, "Hover", true);
            builder.AddComponentParameter(6, "FixedHeader", true);
            builder.AddComponentParameter(7, "RowClass", "trade-setting-row");
            builder.AddComponentParameter(8, "EditMode", (DataGridEditMode?)DataGridEditMode.Cell);
            // Clicking a row puts its cells into edit mode. Because CanCancelEdit is false, the
            // grid does not offer a cancel option for edits.
            builder.AddComponentParameter(9, "EditTrigger", (DataGridEditTrigger?)DataGridEditTrigger.OnRowClick);
            builder.AddComponentParameter(10, "MultiSelection", false);
            builder.AddComponentParameter(11, "SelectOnRowClick", false);
            builder.AddComponentParameter(12, "CanCancelEdit", false);
            builder.AddComponentParameter(13, "CanceledEditingItem", EventCallback.Factory.Create<TradeSetting>(this, CanceledEdit));
            builder.AddComponentParameter(14, "CommittedItemChanges", EventCallback.Factory.Create<TradeSetting>(this, CommitChanges));
            builder.AddComponentParameter(15, "Items", _selectedTradeSettingSet?.TradeSettings);
            builder.AddComponentParameter(16, "Height", "calc(100vh - 250px)");
            builder.AddComponentParameter(17, "Style", "max-width: calc(100vw - 25px);");
            builder.AddAttribute(18, "Columns", (RenderFragment)RenderColumns);
            builder.AddAttribute(19, "NoRecordsContent", (RenderFragment)RenderNoRecordsContent);
            builder.AddComponentReferenceCapture(20, value => tradeSettingGrid = (MudDataGrid<TradeSetting>)value);
            builder.CloseComponent();

            // The spacer pushes the floating add button to the right edge of the row.
            builder.OpenComponent<MudStack>(21);
            builder.AddComponentParameter(22, "Row", true);
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudSpacer>(0);
                stack.CloseComponent();

                stack.OpenComponent<MudFab>(1);
                stack.AddComponentParameter(2, "Color", Color.Primary);
                stack.AddComponentParameter(3, "StartIcon", AddIcon);
                stack.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddRow));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Sequence numbers step by 10 because each helper uses several numbers from its start
        /// value: AddPropertyColumn uses up to +2 and AddPlanColumn up to +4. The three plan
        /// columns differ only in the accessor delegates, the template list and the display
        /// options.
        /// </summary>
        private void RenderColumns(RenderTreeBuilder builder)
        {
            AddPropertyColumn(builder, 0, ts => ts.Name, "Name");
            AddPropertyColumn(builder, 10, ts => ts.Abbreviation, "Abbreviation");

            AddPlanColumn(builder, 20, "Floor Plan", ViewPlanSettingType.FloorPlan, 0, "Create Floor Plan",
                ts => ts.FloorPlan, (ts, value) => ts.FloorPlan = value,
                ts => ts.FloorPlanViewTemplate, (ts, value) => ts.FloorPlanViewTemplate = value,
                ts => ts.HideFloorPlanViewTitle, (ts, value) => ts.HideFloorPlanViewTitle = value,
                () => _availableFloorPlanTemplates, false);

            AddPlanColumn(builder, 30, "Ceiling Plan (RCP)", ViewPlanSettingType.ReflectedCeilingPlan, 1, "Create RCP",
                ts => ts.ReflectedCeilingPlan, (ts, value) => ts.ReflectedCeilingPlan = value,
                ts => ts.ReflectedCeilingPlanViewTemplate, (ts, value) => ts.ReflectedCeilingPlanViewTemplate = value,
                ts => ts.HideReflectedCeilingPlanViewTitle, (ts, value) => ts.HideReflectedCeilingPlanViewTitle = value,
                () => _availableCeilingPlanTemplates, false);

            // Only this column passes true for showTemplateText, so only its dropdown options get
            // explicit child text; the other two give the select items a Value alone.
            AddPlanColumn(builder, 40, "Structural Plan", ViewPlanSettingType.StructuralPlan, 0, "Create Structural Plan",
                ts => ts.StructuralPlan, (ts, value) => ts.StructuralPlan = value,
                ts => ts.StructuralPlanViewTemplate, (ts, value) => ts.StructuralPlanViewTemplate = value,
                ts => ts.HideStructuralPlanViewTitle, (ts, value) => ts.HideStructuralPlanViewTitle = value,
                () => _availableStructuralPlanTemplates, true);

            // The final column has no title and holds only a delete button for its row.
            builder.OpenComponent<TemplateColumn<TradeSetting>>(50);
            builder.AddComponentParameter(51, "Sortable", false);
            builder.AddAttribute(52, "CellTemplate", (RenderFragment<CellContext<TradeSetting>>)(context => cell =>
            {
                cell.OpenComponent<MudStack>(0);
                cell.AddComponentParameter(1, "Row", true);
                cell.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<MudIconButton>(0);
                    stack.AddComponentParameter(1, "Class", "delete-icon");
                    stack.AddComponentParameter(2, "Size", Size.Small);
                    stack.AddComponentParameter(3, "Variant", Variant.Text);
                    stack.AddComponentParameter(4, "Icon", DeleteIcon);
                    stack.AddComponentParameter(5, "Color", Color.Error);
                    // The lambda captures context.Item, so each row's button deletes that row's
                    // TradeSetting after confirmation.
                    stack.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteTradeSetting(context.Item)));
                    stack.CloseComponent();
                }));
                cell.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds one plan column from delegates, so one code path serves floor, ceiling and
        /// structural plans. Read mode shows a ViewPlanSettingCard, and edit mode shows a create
        /// switch; the template select and the hide-title switch appear only while the create flag
        /// is on. The column itself uses sequence to sequence+4.
        /// </summary>
        private void AddPlanColumn(RenderTreeBuilder builder, int sequence, string title, ViewPlanSettingType cardType, int elevation, string createLabel,
            Func<TradeSetting, bool> getCreate, Action<TradeSetting, bool> setCreate,
            Func<TradeSetting, string> getTemplate, Action<TradeSetting, string> setTemplate,
            Func<TradeSetting, bool> getHideTitle, Action<TradeSetting, bool> setHideTitle,
            Func<List<string>> availableTemplates, bool showTemplateText)
        {
            builder.OpenComponent<TemplateColumn<TradeSetting>>(sequence);
            builder.AddComponentParameter(sequence + 1, "Title", title);
            builder.AddComponentParameter(sequence + 2, "Sortable", false);
            builder.AddAttribute(sequence + 3, "CellTemplate", (RenderFragment<CellContext<TradeSetting>>)(context => cell =>
            {
                cell.OpenComponent<ViewPlanSettingCard>(0);
                cell.AddComponentParameter(1, "CardType", cardType);
                cell.AddComponentParameter(2, "Item", context.Item);
                cell.CloseComponent();
            }));
            builder.AddAttribute(sequence + 4, "EditTemplate", (RenderFragment<CellContext<TradeSetting>>)(context => cell =>
            {
                // The item is taken once per edit render and captured by every delegate below, so
                // each control writes to the row being edited.
                var item = context.Item;

                cell.OpenComponent<MudPaper>(0);
                cell.AddComponentParameter(1, "Outlined", true);
                cell.AddComponentParameter(2, "Class", "ma-2 pa-2");
                cell.AddComponentParameter(3, "Elevation", elevation);
                cell.AddAttribute(4, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudStack>(0);
                    paper.AddComponentParameter(1, "Spacing", 0);
                    paper.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
                    {
                        // The setter writes straight to the item. The EventCallback is created
                        // with this component as receiver, so the page re-renders and the template
                        // controls appear or vanish as the switch flips.
                        AddSwitch(stack, 0, createLabel, getCreate(item), value => setCreate(item, value));

                        if (getCreate(item))
                        {
                            stack.OpenComponent<MudSelect<string>>(10);
                            stack.AddComponentParameter(11, "Dense", true);
                            stack.AddComponentParameter(12, "Typo", Typo.body2);
                            stack.AddComponentParameter(13, "Label", "Template");
                            stack.AddComponentParameter(14, "Variant", Variant.Filled);
                            stack.AddComponentParameter(15, "Disabled", _tradeSettingSets.Count < 1);
                            stack.AddComponentParameter(16, "Clearable", false);
                            stack.AddComponentParameter(17, "Value", getTemplate(item));
                            stack.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => setTemplate(item, value)));
                            stack.AddAttribute(19, "ChildContent", (RenderFragment)(options =>
                            {
                                // The delegate is called at render time, so lists that were
                                // replaced or appended after this column was defined are still
                                // picked up. For example, "<None>","A","A","B" becomes the options
                                // "<None>","A","B" in default string order.
                                foreach (var template in availableTemplates().Distinct().Order())
                                {
                                    options.OpenComponent<MudSelectItem<string>>(0);
                                    options.AddComponentParameter(1, "Value", template);
                                    if (showTemplateText)
                                    {
                                        options.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, template)));
                                    }
                                    options.CloseComponent();
                                }
                            }));
                            stack.CloseComponent();

                            AddSwitch(stack, 20, "Hide View Title", getHideTitle(item), value => setHideTitle(item, value));
                        }
                    }));
                    paper.CloseComponent();
                }));
                cell.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The grid shows this content when the selected set's list is empty; the button adds the
        /// first row.
        /// </summary>
        private void RenderNoRecordsContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddComponentParameter(1, "Variant", Variant.Filled);
            builder.AddComponentParameter(2, "Severity", Severity.Info);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(alert =>
            {
                alert.OpenComponent<MudStack>(0);
                alert.AddAttribute(1, "ChildContent", (RenderFragment)(stack =>
                {
                    AddText(stack, 0, Typo.body1, "No trade settings have been added to this set yet.");
                    AddButton(stack, 10, "Add One Now", EventCallback.Factory.Create<MouseEventArgs>(this, AddRow));
                }));
                alert.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The property is passed as an Expression so the grid column can read the value and also
        /// bind edits back to it.
        /// </summary>
        private static void AddPropertyColumn(RenderTreeBuilder builder, int sequence, Expression<Func<TradeSetting, string>> property, string title)
        {
            builder.OpenComponent<PropertyColumn<TradeSetting, string>>(sequence);
            builder.AddComponentParameter(sequence + 1, "Property", property);
            builder.AddComponentParameter(sequence + 2, "Title", title);
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses sequence to sequence+4. The callback's receiver is this page, so a change
        /// re-renders the page as well as the switch.
        /// </summary>
        private void AddSwitch(RenderTreeBuilder builder, int sequence, string label, bool value, Action<bool> valueChanged)
        {
            builder.OpenComponent<MudSwitch<bool>>(sequence);
            builder.AddComponentParameter(sequence + 1, "Color", Color.Success);
            builder.AddComponentParameter(sequence + 2, "Label", label);
            builder.AddComponentParameter(sequence + 3, "Value", value);
            builder.AddComponentParameter(sequence + 4, "ValueChanged", EventCallback.Factory.Create<bool>(this, valueChanged));
            builder.CloseComponent();
        }

        private static void AddText(RenderTreeBuilder builder, int sequence, Typo typo, string text)
        {
            builder.OpenComponent<MudText>(sequence);
            builder.AddComponentParameter(sequence + 1, "Typo", typo);
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
        }

        private static void AddButton(RenderTreeBuilder builder, int sequence, string text, EventCallback<MouseEventArgs> onClick)
        {
            builder.OpenComponent<MudButton>(sequence);
            builder.AddComponentParameter(sequence + 1, "OnClick", onClick);
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
        }

        /// <summary>
        /// The icon is optional; when it is skipped, sequence+1 is simply unused, and the numbers
        /// stay ascending, which the diff needs.
        /// </summary>
        private static void AddMenuItem(RenderTreeBuilder builder, int sequence, string icon, EventCallback<MouseEventArgs> onClick, string text)
        {
            builder.OpenComponent<MudMenuItem>(sequence);
            if (icon != null)
            {
                builder.AddComponentParameter(sequence + 1, "Icon", icon);
            }
            builder.AddComponentParameter(sequence + 2, "OnClick", onClick);
            builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
        }

        /// <summary>
        /// The inner button sits in the tooltip's own child fragment, so its numbering starts again
        /// at 0.
        /// </summary>
        private void AddTooltipIconButton(RenderTreeBuilder builder, int sequence, string tooltip, string icon, bool disabled, Action onClick)
        {
            builder.OpenComponent<MudTooltip>(sequence);
            builder.AddComponentParameter(sequence + 1, "Text", tooltip);
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudIconButton>(0);
                content.AddComponentParameter(1, "Icon", icon);
                content.AddComponentParameter(2, "Color", Color.Primary);
                content.AddComponentParameter(3, "Size", Size.Medium);
                content.AddComponentParameter(4, "Disabled", disabled);
                content.AddComponentParameter(5, "Variant", Variant.Outlined);
                content.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The first load awaits nothing asynchronous, so it finishes synchronously, and _loaded is
        /// already true by the first render. That render happens at the await of the template load,
        /// which shows the page with the grid still in its loading state until the templates
        /// arrive.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadInitialDataAsync();
            _loaded = true;
            await LoadModelViewTemplates();
        }

        /// <summary>
        /// Replaces the set list and selects the first set when there is one. The template lists
        /// are rebuilt here from the saved sets, and the model templates are appended again once
        /// the initial load has fetched them.
        /// </summary>
        private async Task LoadInitialDataAsync()
        {
            // The list is replaced outright, so any set objects or selection held elsewhere point
            // to objects that are no longer in _tradeSettingSets.
            _loadingTradeSettings = true;
            _tradeSettingSets = new List<TradeSettingSet>();

            _tradeSettingSets = GardeniaDataService.LoadTradeSettingSets();

            // When no sets exist, the selection is left as it was; DeleteTradeSettingSet clears it
            // beforehand so a deleted set is not kept selected.
            if (_tradeSettingSets.Count > 0)
            {
                // Every call selects the first set and overwrites the current choice; DuplicateSet
                // reassigns the selection afterward to point at the new copy.
                _selectedTradeSettingSet = _tradeSettingSets.First();
            }

            _availableFloorPlanTemplates = new List<string>();
            _availableCeilingPlanTemplates = new List<string>();
            _availableStructuralPlanTemplates = new List<string>();

            _availableFloorPlanTemplates.AddRange(GetAllExistingFloorPlanTemplates(_tradeSettingSets));
            _availableCeilingPlanTemplates.AddRange(GetAllExistingCeilingPlanTemplates(_tradeSettingSets));
            _availableStructuralPlanTemplates.AddRange(GetAllExistingStructuralPlanTemplates(_tradeSettingSets));
            // On the first call the view template flag is still true, so this is skipped and
            // OnInitializedAsync loads the templates later. On later calls (new default set,
            // duplicate, delete) the flag is false, and the model templates are fetched again to
            // refill the freshly rebuilt lists.
            if (!_loadingViewTemplates) await LoadModelViewTemplates();

            _loadingTradeSettings = false;
        }

        /// <summary>
        /// Routes each model template into a list by its ViewType string: "FloorPlan",
        /// "CeilingPlan" and "EngineeringPlan" feed the floor, ceiling and structural lists. It
        /// appends rather than replaces, so it relies on the caller having rebuilt the lists first.
        /// </summary>
        private async Task LoadModelViewTemplates()
        {
            _loadingViewTemplates = true;

            _modelViewTemplates = await GardeniaDataService.LoadViewTemplates();

            var floorPlanTemplates = _modelViewTemplates.Where(x => x.ViewType == "FloorPlan").Select(x => x.Name);
            var ceilingPlanTemplates = _modelViewTemplates.Where(x => x.ViewType == "CeilingPlan").Select(x => x.Name);
            var structuralPlanTemplates = _modelViewTemplates.Where(x => x.ViewType == "EngineeringPlan").Select(x => x.Name);

            _availableFloorPlanTemplates.AddRange(floorPlanTemplates);
            _availableCeilingPlanTemplates.AddRange(ceilingPlanTemplates);
            _availableStructuralPlanTemplates.AddRange(structuralPlanTemplates);

            _loadingViewTemplates = false;
        }

        /// <summary>
        /// The new row is not saved here; it is saved when an edit on it is committed.
        /// StateHasChanged renders the row before the grid is told to edit it. Neither the scroll
        /// nor the edit request is awaited, so the method returns at once.
        /// </summary>
        private void AddRow()
        {
            var blankTradeSetting = new TradeSetting();
            // With no set selected, nothing is added and the blank TradeSetting is discarded.
            if (_selectedTradeSettingSet == null) return;

            if (_selectedTradeSettingSet.TradeSettings == null)
            {
                _selectedTradeSettingSet.TradeSettings = new List<TradeSetting>();
            }

            _selectedTradeSettingSet.TradeSettings.Add(blankTradeSetting);

            StateHasChanged();

            Task.Run(() =>
            {
                ScrollToBottom();
            });

            tradeSettingGrid.SetEditingItemAsync(blankTradeSetting);
        }

        /// <summary>
        /// The dialog label puts the abbreviation in brackets before the name: Abbreviation "EL"
        /// with Name "Electrical" shows "(EL) Electrical". After confirmation the row is removed by
        /// reference and the whole set is saved again.
        /// </summary>
        private async Task DeleteTradeSetting(TradeSetting tradeSetting)
        {
            var confirm = await ConfirmDelete("(" + tradeSetting.Abbreviation + ") " + tradeSetting.Name);
            if (!confirm) return;

            _selectedTradeSettingSet.TradeSettings.Remove(tradeSetting);
            GardeniaDataService.SaveTradeSettingSet(_selectedTradeSettingSet);
        }

        /// <summary>
        /// Set by the grid's reference capture, so it is null until the grid has rendered once;
        /// AddRow uses it.
        /// </summary>
        private MudDataGrid<TradeSetting> tradeSettingGrid;
        /// <summary>
        /// The set currently shown. The grid's Items and every save handler work on this object.
        /// </summary>
        TradeSettingSet _selectedTradeSettingSet;
        /// <summary>
        /// Stays false until the set list has loaded, which keeps BuildRenderTree on the skeleton.
        /// </summary>
        bool _loaded;

        void StartedEditing(object element)
        {
            Console.WriteLine("Started Editing Cell");
        }

        /// <summary>
        /// Bound to CanceledEditingItem and only writes a console line. Values already written into
        /// the item stay in the in-memory list.
        /// </summary>
        void CanceledEdit(object element)
        {
            Console.WriteLine("Cancel called");
        }

        /// <summary>
        /// Bound to CommittedItemChanges; the factory overload that takes an action without
        /// parameters drops the committed item. It saves the entire selected set, not just the
        /// changed row.
        /// </summary>
        void CommitChanges()
        {
            Console.WriteLine("Called");
            if (_selectedTradeSettingSet == null) return;
            GardeniaDataService.SaveTradeSettingSet(_selectedTradeSettingSet);
        }

        /// <summary>
        /// Starts from "&lt;None&gt;" and adds the floor plan template name of every row in every
        /// set, skipping sets whose list is null or empty. Distinct keeps the first occurrence, so
        /// "&lt;None&gt;" stays first: sets holding ["A","B"] and ["B"] give
        /// ["&lt;None&gt;","A","B"].
        /// </summary>
        private List<string> GetAllExistingFloorPlanTemplates(List<TradeSettingSet> allTradeSettingSets)
        {
            List<string> resultTemplates = new List<string>() { "<None>" };

            foreach (var tradeSettingSet in allTradeSettingSets)
            {
                if (tradeSettingSet.TradeSettings == null || tradeSettingSet.TradeSettings.Count == 0)
                {
                    continue;
                }

                List<string> apiTemplates = tradeSettingSet.TradeSettings.Select(ts => ts.FloorPlanViewTemplate).ToList();
                resultTemplates.AddRange(apiTemplates);
            }

            return resultTemplates.Distinct().ToList();
        }

        /// <summary>
        /// Same pattern as the floor plan version, reading ReflectedCeilingPlanViewTemplate.
        /// </summary>
        private List<string> GetAllExistingCeilingPlanTemplates(List<TradeSettingSet> tradeSettingSets)
        {
            List<string> resultTemplates = new List<string>() { "<None>" };

            foreach (var tradeSettingSet in tradeSettingSets)
            {
                if (tradeSettingSet.TradeSettings == null || tradeSettingSet.TradeSettings.Count == 0)
                {
                    continue;
                }

                List<string> apiTemplates = tradeSettingSet.TradeSettings.Select(ts => ts.ReflectedCeilingPlanViewTemplate).ToList();
                resultTemplates.AddRange(apiTemplates);
            }

            return resultTemplates.Distinct().ToList();
        }

        /// <summary>
        /// Same pattern again, reading StructuralPlanViewTemplate.
        /// </summary>
        private List<string> GetAllExistingStructuralPlanTemplates(List<TradeSettingSet> tradeSettingSets)
        {
            List<string> resultTemplates = new List<string>() { "<None>" };

            foreach (var tradeSettingSet in tradeSettingSets)
            {
                if (tradeSettingSet.TradeSettings == null || tradeSettingSet.TradeSettings.Count == 0)
                {
                    continue;
                }

                List<string> apiTemplates = tradeSettingSet.TradeSettings.Select(ts => ts.StructuralPlanViewTemplate).ToList();
                resultTemplates.AddRange(apiTemplates);
            }

            return resultTemplates.Distinct().ToList();
        }

        /// <summary>
        /// Changing the selection switches the grid's Items to the new set's list on the next
        /// render.
        /// </summary>
        private async Task SelectedTradeSettingSetChanged(TradeSettingSet tradeSettingSet)
        {
            _selectedTradeSettingSet = tradeSettingSet;
            StateHasChanged();
        }

        private void BeginEditTradeSettingSetName()
        {
            // Both names start equal, so NameChanged is false and Save stays disabled until the
            // text differs. The stored id is not read by SaveName, which renames whatever set is
            // selected.
            var tsSet = _selectedTradeSettingSet;
            if (tsSet == null) return;
            _editableTradeSettingSetName = new EditableTradeSettingSetName()
            {
                TradeSettingSetId = tsSet.TradeSettingSetId,
                StartName = tsSet.Name,
                BoundValue = tsSet.Name
            };
            _renameTradeSettingSet = true;
            StateHasChanged();
        }

        /// <summary>
        /// Returns true only when the dialog yields a result that is neither null nor canceled;
        /// closing the dialog with its close button counts as a cancel.
        /// </summary>
        private async Task<bool> ConfirmDelete(string itemName)
        {
            var parameters = new DialogParameters<ConfirmDeleteDialog>();
            parameters.Add(x => x.ContentText, "Do you really want to delete '" + itemName + "'? This process cannot be undone.");
            parameters.Add(x => x.ButtonText, "Delete");
            parameters.Add(x => x.Color, Color.Error);
            var options = new DialogOptions() { CloseButton = true, MaxWidth = MaxWidth.Large };
            var dialog = await DialogService.ShowAsync<ConfirmDeleteDialog>("Delete", parameters, options);
            var result = await dialog.Result;
            if (result == null) return false;
            if (result.Canceled) return false;

            return true;
        }

        /// <summary>
        /// Toggles the toolbar between rename mode and normal mode, and disables the add menu while
        /// set.
        /// </summary>
        private bool _renameTradeSettingSet = false;
        private MudSelect<TradeSettingSet> _mudSelect;

        /// <summary>
        /// The new name is written onto the selected set object and persisted. Copying BoundValue
        /// into StartName makes NameChanged false before rename mode closes.
        /// </summary>
        private void SaveName()
        {
            _selectedTradeSettingSet.Name = _editableTradeSettingSetName.BoundValue;
            GardeniaDataService.SaveTradeSettingSet(_selectedTradeSettingSet);
            _editableTradeSettingSetName.StartName = _editableTradeSettingSetName.BoundValue;
            _renameTradeSettingSet = false;
            StateHasChanged();
        }

        /// <summary>
        /// The set's Name was never touched while editing, so leaving rename mode is enough to
        /// discard the typed value.
        /// </summary>
        private void CancelEditName()
        {
            _editableTradeSettingSetName.Revert();
            _renameTradeSettingSet = false;
            StateHasChanged();
        }

        /// <summary>
        /// After the full reload, the first set is selected, which need not be the new default one.
        /// ForceRender makes the selector show the replaced item list.
        /// </summary>
        private async Task NewDefaultSet()
        {
            GardeniaDataService.CreateDefaultTradeSettingSet();
            await LoadInitialDataAsync();
            _mudSelect.ForceRender(true);
        }

        private async Task NewBlankSet()
        {
            // Whatever the dialog returns is turned into the name with ToString.
            var dialog = await DialogService.ShowAsync<NewTradeSetDialog>();
            var result = await dialog.Result;
            if (result.Canceled) return;

            var newTradeSettingSet = new TradeSettingSet
            {
                Name = result.Data.ToString(),
                TradeSettings = new List<TradeSetting>()
            };

            // The saved item returned by the service is appended without a full reload, so the
            // template lists are not rebuilt here.
            var dbItem = GardeniaDataService.SaveTradeSettingSet(newTradeSettingSet);

            _tradeSettingSets.Add(dbItem);
            // The first re-render shows the list with the new item; the second, below, shows the
            // new selection.
            StateHasChanged();

            // The lookup is by name, and First takes the earliest match, so if an older set
            // already has this name, that older set is selected.
            _selectedTradeSettingSet = _tradeSettingSets.First(x => x.Name == newTradeSettingSet.Name);

            StateHasChanged();
            _mudSelect.ForceRender(true);
        }

        private async Task DuplicateSet()
        {
            if (_selectedTradeSettingSet == null) return;
            var dialog = await DialogService.ShowAsync<NewTradeSetDialog>();
            var result = await dialog.Result;
            if (result.Canceled) return;

            var newTradeSettings = new List<TradeSetting>();

            // A null settings list is treated as empty, so duplicating an empty set still creates
            // a set with an empty list.
            foreach (var item in _selectedTradeSettingSet.TradeSettings ?? new List<TradeSetting>())
            {
                // Each row is copied into a new TradeSetting property by property, so later edits
                // to the copy do not change the source set's objects.
                var newTradeSetting = new TradeSetting()
                {
                    Name = item.Name,
                    Abbreviation = item.Abbreviation,
                    FloorPlanViewTemplate = item.FloorPlanViewTemplate,
                    ReflectedCeilingPlanViewTemplate = item.ReflectedCeilingPlanViewTemplate,
                    StructuralPlanViewTemplate = item.StructuralPlanViewTemplate,
                    FloorPlan = item.FloorPlan,
                    ReflectedCeilingPlan = item.ReflectedCeilingPlan,
                    StructuralPlan = item.StructuralPlan,
                    HideFloorPlanViewTitle= item.HideFloorPlanViewTitle,
                    HideReflectedCeilingPlanViewTitle=item.HideReflectedCeilingPlanViewTitle,
                    HideStructuralPlanViewTitle= item.HideStructuralPlanViewTitle,
                    Discipline = item.Discipline
                };
                newTradeSettings.Add(newTradeSetting);
            }

            var newTradeSettingSet = new TradeSettingSet
            {
                Name = result.Data.ToString(),
                TradeSettings = newTradeSettings
            };

            GardeniaDataService.SaveTradeSettingSet(newTradeSettingSet);
            // Reloading rebuilds the set list and the template lists, then selects the first set,
            // which the next line replaces by a lookup on name; duplicate names resolve to the
            // earliest match.
            await LoadInitialDataAsync();

            _selectedTradeSettingSet = _tradeSettingSets.First(x => x.Name == newTradeSettingSet.Name);

            StateHasChanged();
            _mudSelect.ForceRender(true);
        }

        /// <summary>
        /// The selection is cleared before the reload, so if no set remains, the page shows the
        /// empty-state alert; otherwise the reload selects the first remaining set.
        /// </summary>
        private async Task DeleteTradeSettingSet()
        {
            if (_selectedTradeSettingSet == null) return;
            var confirm = await ConfirmDelete(_selectedTradeSettingSet.Name);
            if (!confirm) return;

            GardeniaDataService.DeleteTradeSettingSet(_selectedTradeSettingSet.TradeSettingSetId);
            _selectedTradeSettingSet = null;
            await LoadInitialDataAsync();
            StateHasChanged();
            _mudSelect.ForceRender(true);
        }

        [JSInvokable]
        void ScrollToBottom()
        {
            // The id is the one given to the grid in RenderTradeSettingGrid; the interop call is
            // not awaited.
            JS.InvokeVoidAsync("scrollToBottom", "TradeSettingsMudGrid");
        }

        [JSInvokable]
        private async Task DownloadJsonFile()
        {
            // With no set selected, nothing is exported. The set is serialized with
            // System.Text.Json and base64 encoded, so the bytes cross JS interop as a plain
            // string.
            if (_selectedTradeSettingSet == null) return;
            // Serialize the object into a JSON string
            var jsonString = System.Text.Json.JsonSerializer.Serialize(_selectedTradeSettingSet, new JsonSerializerOptions { WriteIndented = true });

            // Encode the JSON string as a base64 string
            var jsonBytes = Encoding.UTF8.GetBytes(jsonString);
            var base64String = Convert.ToBase64String(jsonBytes);

            // The file name is the set's name plus an extension: a set named "Electrical"
            // downloads as "Electrical.json".
            var fileName = _selectedTradeSettingSet.Name + ".json";

            // Call the JavaScript function to download the file
            await JS.InvokeVoidAsync("downloadTradeSettings", fileName, "application/json", base64String);
        }
    }
}
