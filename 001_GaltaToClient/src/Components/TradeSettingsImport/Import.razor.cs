/*
 * Imports one trade setting set from a chosen .json file. On start the page loads the known sets
 * from GardeniaDataService. Picking a file reads and deserializes it, and if a known set has the
 * same name a message box asks whether to overwrite. The set is then saved through SaveSettings
 * and the page switches to a completion view. ClearAsync resets the upload state so another file
 * can be imported, and these same state fields decide what BuildRenderTree shows: the picker, the
 * picker with a spinner while a file is being handled, or the completion summary.
 */
using System.Text.Json;
using GaltaTo.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace GaltaTo.Client.Components.TradeSettingsImport;

[Layout(typeof(TradeSettingsImportLayout))]
[Route("/TradeSettingsImport")]
public class Main : ComponentBase
{
    [Inject] private IJSRuntime JS { get; set; }
    [Inject] private IDialogService DialogService { get; set; }
    [Inject] private GardeniaDataService GardeniaDataService { get; set; }

    /// <summary>
    /// Sets loaded at start; they are used to detect name clashes and SaveSettings extends them, so
    /// the list stays current across imports on this page.
    /// </summary>
    List<TradeSettingSet> _tradeSettingSets = new List<TradeSettingSet>();

    /// <summary>
    /// Parsed content of the chosen file; it is non-null whenever _importComplete is true, since
    /// that flag is set only after a successful parse and save.
    /// </summary>
    private TradeSettingSet? _uploadedTradeSettingSet = null;
    
    private bool _loaded;
    /// <summary>
    /// Set only after a set has been saved; ClearAsync resets it for the next import.
    /// </summary>
    private bool _importComplete;

    private MudBlazor.MudFileUpload<IReadOnlyList<IBrowserFile>>? _fileUpload;

    /// <summary>
    /// Set as soon as a file is chosen and cleared on a read failure or by ClearAsync; while it is
    /// set, the picker is disabled and shows a spinner with the file name.
    /// </summary>
    private IBrowserFile? _uploadFile = null;

    private readonly List<string> _fileNames = [];
    private string? _dragClass = DefaultDragClass;
    private const string DefaultDragClass = "relative rounded-lg border-2 border-dashed pa-4 mt-4 mud-width-full mud-height-full";

    private bool ImportInProgress => _uploadedTradeSettingSet is not null && !_importComplete;
    private bool AlreadyUploadedFile => _uploadFile is not null;
    private bool DisableUpload => AlreadyUploadedFile;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Until initial loading finishes, only the style block below is emitted.
        if (_loaded)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(2);
                grid.AddAttribute(3, "xs", 12);
                grid.AddAttribute(4, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudStack>(5);
                    item.AddAttribute(6, "AlignItems", (AlignItems?)AlignItems.Center);
                    item.AddAttribute(7, "Justify", (Justify?)Justify.Center);
                    item.AddAttribute(8, "Spacing", 4);
                    item.AddAttribute(9, "Style", "width: calc(100vw); height: calc(100vh - 120px)");
                    item.AddAttribute(10, "ChildContent", (RenderFragment)(stack =>
                    {
                        // The completion view replaces the picker; the return skips the picker
                        // markup in this fragment.
                        if (_importComplete)
                        {
                            stack.OpenComponent<MudText>(11);
                            stack.AddAttribute(12, "Typo", Typo.h5);
                            stack.AddAttribute(13, "ChildContent", (RenderFragment)(text => text.AddContent(14, "Import Complete!")));
                            stack.CloseComponent();

                            stack.OpenComponent<MudChip<string>>(15);
                            stack.AddAttribute(16, "Label", (bool?)true);
                            stack.AddAttribute(17, "Color", (Color?)Color.Primary);
                            stack.AddAttribute(18, "ChildContent", (RenderFragment)(chip =>
                            {
                                chip.OpenComponent<MudStack>(19);
                                chip.AddAttribute(20, "Row", true);
                                chip.AddAttribute(21, "ChildContent", (RenderFragment)(row =>
                                {
                                    row.OpenElement(22, "span");
                                    row.AddContent(23, _uploadedTradeSettingSet.Name);
                                    row.CloseElement();
                                    row.OpenElement(24, "span");
                                    row.AddContent(25, "(");
                                    // For example, a file named "Alpha" with three entries renders
                                    // as "Alpha (3 settings)".
                                    row.AddContent(26, _uploadedTradeSettingSet.TradeSettings.Count);
                                    row.AddContent(27, " settings) ");
                                    row.CloseElement();
                                }));
                                chip.CloseComponent();
                            }));
                            stack.CloseComponent();

                            stack.OpenComponent<MudButton>(28);
                            stack.AddAttribute(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAsync));
                            stack.AddAttribute(30, "Variant", Variant.Filled);
                            stack.AddAttribute(31, "ChildContent", (RenderFragment)(button => button.AddContent(32, "Import Another")));
                            stack.CloseComponent();
                            return;
                        }

                        stack.OpenComponent<MudFileUpload<IBrowserFile>>(33);
                        // Blocks a second pick while a file is being handled; a read error or
                        // ClearAsync enables it again.
                        stack.AddAttribute(34, "Disabled", DisableUpload);
                        stack.AddAttribute(35, "OnFilesChanged", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnInputFileChanged));
                        stack.AddAttribute(36, "Hidden", true);
                        stack.AddAttribute(37, "AppendMultipleFiles", true);
                        stack.AddAttribute(38, "Accept", ".json");
                        stack.AddAttribute(39, "InputClass", "file-upload-input");
                        stack.AddAttribute(40, "ActivatorContent", (RenderFragment)(activator =>
                        {
                            activator.OpenComponent<MudButton>(41);
                            activator.AddAttribute(42, "Variant", Variant.Filled);
                            activator.AddAttribute(43, "Color", Color.Primary);
                            activator.AddAttribute(44, "ChildContent", (RenderFragment)(button =>
                            {
                                // While a file is being handled, the activator shows a spinner and
                                // the file name instead of the prompt text.
                                if (AlreadyUploadedFile)
                                {
                                    button.OpenComponent<MudStack>(45);
                                    button.AddAttribute(46, "Row", true);
                                    button.AddAttribute(47, "ChildContent", (RenderFragment)(row =>
                                    {
                                        row.OpenComponent<MudProgressCircular>(48);
                                        row.AddAttribute(49, "Indeterminate", true);
                                        row.AddAttribute(50, "Size", Size.Small);
                                        row.CloseComponent();
                                        row.OpenElement(51, "span");
                                        row.AddContent(52, _uploadFile.Name);
                                        row.CloseElement();
                                    }));
                                    button.CloseComponent();
                                    return;
                                }

                                button.AddMarkupContent(53, "<span>Select Trade Setting File (.json)</span>");
                            }));
                            activator.CloseComponent();
                        }));
                        stack.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        // Emitted on every render, both before and after loading; besides the scroll and hover
        // classes, it turns off text selection for labels, images, table cells, headings and
        // paragraphs.
        builder.AddMarkupContent(54, """
            <style>
                .gardenia-full-height-scroll {
                    height: calc(100vh - 250px);
                    overflow-y: scroll;
                }

                .edit-icon {
                    visibility: hidden;
                }

                .trade-setting-row:hover {
                    cursor: pointer;
                }

                .trade-setting-row:hover * {
                    cursor: pointer;
                }

                .trade-setting-row:hover .edit-icon {
                    visibility: visible;
                }

                label, img, td, th, h1, h2, h3, h4, h5, h6, p {
                    user-select: none;
                }
            </style>
            """);
    }

    protected override async Task OnInitializedAsync()
    {
        // _loaded is set only after the known sets are in place, and the picker renders only then,
        // so duplicate checks never run before loading.
        await LoadInitialDataAsync();
        _loaded = true;
    }

    private async Task LoadInitialDataAsync()
    {
        _tradeSettingSets = new List<TradeSettingSet>();
        _tradeSettingSets = GardeniaDataService.LoadTradeSettingSets();
        
    }
    private async Task OnInputFileChanged(InputFileChangeEventArgs e)
    {
        // Only the first file is used, even though the upload component appends multiple files; an
        // empty selection does nothing.
        var files = e.GetMultipleFiles();
        if(files.Count == 0)
            return;

        _uploadFile = files[0];

        try
        {
            // Reads at most 1,048,576 bytes; a larger file makes the stream throw while reading,
            // which lands in the catch below just like a parse error.
            await using (var stream = _uploadFile.OpenReadStream(1048576))
            using (var reader = new StreamReader(stream))
            {
                var fileText = await reader.ReadToEndAsync();
                // A file holding only null is no set, and is handled like any other bad file.
                _uploadedTradeSettingSet = JsonSerializer.Deserialize<TradeSettingSet>(fileText)
                    ?? throw new JsonException("The file holds no trade setting set.");
                
            }
        }
        catch (Exception ex)
        {
            // A bad file only resets _uploadFile, which re-enables the picker; nothing is saved
            // and _importComplete stays false.
            Console.WriteLine("Error reading JSON file: " + ex.Message);
            _uploadFile = null;
            return;
        }

        // Names are compared with ordinal, case-sensitive string equality, so "Alpha" and "alpha"
        // count as different sets.
        if (_tradeSettingSets.Any(tss => tss.Name == _uploadedTradeSettingSet.Name))
        {
            // The box has only Overwrite and Skip buttons, because CancelText is null.
            var result = await DialogService.ShowMessageBox(new MessageBoxOptions()
            {
                Title = "Duplicate Trade Setting Set `" + _uploadedTradeSettingSet.Name + "`",
                Message = "Warning! Trade setting set with that name already exists. Would you like to overwrite or skip import?",
                YesText = "Overwrite",
                NoText = "Skip",
                CancelText = null,
            });
            // ShowMessageBox yields true for Overwrite, false for Skip and null if the box is
            // closed some other way; only true saves, and both other outcomes clear the state and
            // leave the page on the picker.
            if (result is true)
            {
                await SaveSettings();
            }
            else
            {
                await ClearAsync();
                return;
            }
        }
        else
        {
            await SaveSettings();
        }

        // Reached after either save path, and switches the render to the completion view.
        _importComplete = true;
    }

    /// <summary>
    /// On a name match, only TradeSettings of the existing object is replaced and that object is
    /// saved, so its other properties are kept. Otherwise the uploaded set is saved as parsed and
    /// joins the known sets, so importing it again asks first.
    /// </summary>
    private async Task SaveSettings()
    {
        if (_tradeSettingSets.Any(tss => tss.Name == _uploadedTradeSettingSet.Name))
        {
            // The Any check above guarantees a match; if several known sets share the name, only
            // the first is updated.
            var originalTradeSettingSet = _tradeSettingSets.First(tss => tss.Name == _uploadedTradeSettingSet.Name);
            originalTradeSettingSet.TradeSettings = _uploadedTradeSettingSet.TradeSettings;
            GardeniaDataService.SaveTradeSettingSet(originalTradeSettingSet);
        }
        else
        {
            // The object returned by the service joins the list, not the uploaded instance.
            _tradeSettingSets.Add(GardeniaDataService.SaveTradeSettingSet(_uploadedTradeSettingSet));
        }
    }

    private async Task ClearAsync()
    {
        // _fileUpload may be null, in which case a completed task is awaited instead.
        await (_fileUpload?.ClearAsync() ?? Task.CompletedTask);
        _fileNames.Clear();
        ClearDragClass();
        // Clearing the set together with _importComplete and _uploadFile returns the render to the
        // plain picker.
        _uploadedTradeSettingSet = null;
        _importComplete = false;
        _uploadFile = null;
    }

    private void SetDragClass()
    {
        // Appends the primary border class, giving for example "... mud-height-full
        // mud-border-primary"; ClearDragClass restores the default string.
        _dragClass = $"{DefaultDragClass} mud-border-primary";
    }

    private void ClearDragClass()
    {
        _dragClass = DefaultDragClass;
    }

    private void UploadJsonFile()
    {
    }
}
