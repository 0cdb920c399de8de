/*
 * Renders the body of a MudBlazor confirmation dialog: a line of text, a Cancel button and a
 * filled confirm button. The caller sets the message, the confirm text and the confirm color
 * through parameters. Confirming closes the hosting dialog with an Ok result of true, while Cancel
 * closes it as canceled, so the caller tells the two apart through the dialog result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace GaltaTo.Client.Components.Shared;

public class ConfirmDeleteDialog : ComponentBase
{
    /// <summary>
    /// Supplied by the dialog host when the dialog is opened through a dialog service; both button
    /// handlers below call through it.
    /// </summary>
    [CascadingParameter] IMudDialogInstance MudDialog { get; set; }
    
    [Parameter] public string ContentText { get; set; }
    [Parameter] public string ButtonText { get; set; }
    
    [Parameter] public MudBlazor.Color Color { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudText>(2);
            content.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(4, ContentText)));
            content.CloseComponent();
        }));
        builder.AddAttribute(5, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(6);
            actions.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(8, "ChildContent", (RenderFragment)(button => button.AddContent(9, "Cancel")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(10);
            // Only the confirm button takes the caller's color; Cancel keeps the default look.
            actions.AddAttribute(11, "Color", Color);
            actions.AddAttribute(12, "Variant", Variant.Filled);
            actions.AddAttribute(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            actions.AddAttribute(14, "ChildContent", (RenderFragment)(button => button.AddContent(15, ButtonText)));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void Submit() => MudDialog.Close(DialogResult.Ok(true));
    private void Cancel() => MudDialog.Cancel();
}
