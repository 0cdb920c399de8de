/*
 * Shows the progress of a project setup by polling GardeniaDataService.GetProjectSetupState every
 * 500 ms from a DispatcherTimer tick and replacing StateBox with each successful result. When a
 * result reports Complete, the tick handler detaches itself, stops the timer and triggers a
 * one-time celebration that calls the JavaScript function playAudio. Dispose also detaches and
 * stops the timer, so polling ends when the component is removed.
 */
using System.Windows.Threading;
using GaltaTo.Client.Components.Shared;
using GaltaTo.Toolbar.Models;
using Humanizer;
using Humanizer.Localisation;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;

namespace GaltaTo.Client.Components.ProjectSetup
{
    public partial class Status : ComponentBase, IDisposable
    {
        [Inject]
        private IJSRuntime JS { get; set; }
        [Inject]
        private GardeniaDataService GardeniaDataService { get; set; }

        private DispatcherTimer _timer = new();
        public ProjectSetupStateBox StateBox = new ProjectSetupStateBox();
        private TimeSpan _elapsedTime = TimeSpan.Zero;
        private bool _firstHeartbeat;
        private DateTime _initializedAt;
        private bool _celebrateTriggered;

        /// <summary>
        /// Success once setup completes, Primary while it is still running.
        /// </summary>
        private Color _color =>
            StateBox.Complete
                ? Color.Success
                : Color.Primary;

        protected override async Task OnInitializedAsync()
        {
            _initializedAt = DateTime.UtcNow;

            // Tick does not wait for the previous async poll to finish, so polls slower than 500
            // ms can overlap.
            _timer.Interval = TimeSpan.FromMilliseconds(500d);
            _timer.Tick += handle_Tick;
            _timer.Start();
        }

        private async void handle_Tick(object? sender, EventArgs e)
        {
            // Updated before polling, so elapsed time still advances on ticks whose poll fails.
            _elapsedTime = DateTime.UtcNow - _initializedAt;

            // Replaced wholesale each tick; the markup reads ProjectName, PercentComplete and
            // LastMessage from whatever this returns. A failed poll is skipped and the next tick
            // asks again; a poll that finishes after one that saw completion is dropped.
            ProjectSetupStateBox state;
            try
            {
                state = await GardeniaDataService.GetProjectSetupState();
            }
            catch (Exception)
            {
                return;
            }

            if (StateBox.Complete)
            {
                return;
            }

            StateBox = state;

            if (!_firstHeartbeat)
            {
                _firstHeartbeat = true;
            }

            if (StateBox.Complete)
            {
                // Detaching here and again in Dispose does no harm, since removing a handler that
                // is no longer attached to an event does nothing.
                _timer.Tick -= handle_Tick;
                _timer.Stop();

                Celebrate();
            }

            StateHasChanged();
        }

        public void Dispose()
        {
            _timer.Tick -= handle_Tick;
            _timer.Stop();
        }

        private void Celebrate()
        {
            // Makes sure the audio plays at most once per component instance.
            if (_celebrateTriggered)
            {
                return;
            }

            _celebrateTriggered = true;

            PlayAudio();
        }

        [JSInvokable]
        private void PlayAudio()
        {
            JS.InvokeVoidAsync("playAudio");
        }
    }
}
