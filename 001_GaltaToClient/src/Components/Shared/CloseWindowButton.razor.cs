/*
 * Renders a filled, secondary-colored MudButton with a close icon and the text "Close Window", and
 * passes a click to App.InitiateShutdownFromBlazor. The button has no parameters or state of its
 * own, so every instance looks and acts the same.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace GaltaTo.Client.Components.Shared;

public class CloseWindowButton : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddAttribute(1, "Variant", Variant.Filled);
        builder.AddAttribute(2, "StartIcon", Icons.Material.Filled.Close);
        builder.AddAttribute(3, "Color", Color.Secondary);
        builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseWindow));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(button => button.AddMarkupContent(6, "Close Window")));
        builder.CloseComponent();
    }

    private void CloseWindow()
    {
        App.InitiateShutdownFromBlazor();
    }
}
