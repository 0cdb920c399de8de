using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace GaltaTo.Client.Components.RefactorNames
{
    /// <summary>
    /// Dialog shown after a timeout. Its only action shuts the whole app down, so any unsaved state
    /// is lost.
    /// </summary>
    public class TimeoutDialog : ComponentBase
    {
        /// <summary>
        /// Supplied by the dialog service when this component is shown as a dialog; it stays unset
        /// if the component is rendered any other way.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MudDialog>(0);
            __builder.AddAttribute(1, "DialogContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<MudStack>(2);
                __builder2.AddAttribute(3, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<MudText>(4);
                    __builder3.AddComponentParameter(5, "Typo", (object)Typo.h5);
                    __builder3.AddAttribute(6, "ChildContent", (RenderFragment)(__builder4 => __builder4.AddContent(7, "Error: Timeout")));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(8, "\r\n            ");
                    __builder3.OpenComponent<MudText>(9);
                    __builder3.AddAttribute(10, "ChildContent", (RenderFragment)(__builder4 => __builder4.AddMarkupContent(11, "\r\n                Name data may be out of sync.\r\n            ")));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.AddAttribute(12, "DialogActions", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<MudButton>(13);
                __builder2.AddComponentParameter(14, "Color", (object)Color.Primary);
                __builder2.AddComponentParameter(15, "OnClick", (object)EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(CloseApp)));
                __builder2.AddAttribute(16, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(17, "Close Window")));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Closing goes through the host app rather than the dialog instance, so the window closes
        /// instead of just the dialog. The method awaits nothing and finishes synchronously.
        /// </summary>
        private async Task CloseApp()
        {
            App.InitiateShutdownFromBlazor();
        }
    }
}
