/*
 * Renders a MudBlazor dialog that reports a timeout and warns that name data may be out of sync.
 * It offers one button, and a click calls App.InitiateShutdownFromBlazor. The message goes in
 * DialogContent and the button in DialogActions.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace GaltaTo.Client.Components.RefactorNames
{
    public class TimeoutDialog : ComponentBase
    {
        /// <summary>
        /// Cascaded by MudBlazor when this component is opened through its dialog service.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudStack>(2);
                content.AddAttribute(3, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<MudText>(4);
                    stack.AddComponentParameter(5, "Typo", Typo.h5);
                    stack.AddAttribute(6, "ChildContent", (RenderFragment)(text => text.AddContent(7, "Error: Timeout")));
                    stack.CloseComponent();
                    stack.AddMarkupContent(8, "\r\n            ");
                    stack.OpenComponent<MudText>(9);
                    // Added as raw markup, so the line breaks and spaces around the message text
                    // are emitted exactly as written.
                    stack.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(11, "\r\n                Name data may be out of sync.\r\n            ")));
                    stack.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.AddAttribute(12, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(13);
                actions.AddComponentParameter(14, "Color", Color.Primary);
                // Passing this as the receiver makes the component re-render after the handler
                // completes.
                actions.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseApp));
                actions.AddAttribute(16, "ChildContent", (RenderFragment)(button => button.AddContent(17, "Close Window")));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Contains no await, so the returned task is already complete once the shutdown call
        /// returns.
        /// </summary>
        private async Task CloseApp()
        {
            App.InitiateShutdownFromBlazor();
        }
    }
}
