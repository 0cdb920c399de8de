/*
 * Bridges HTTP requests from the client app to Revit external events. The constructor adds one
 * instance of each handler to a static list, and each request names a handler by its RouteName in
 * the eventName URL parameter. The router copies either the POST body or the resource id into the
 * handler, raises its external event and polls Ready until Revit has run Execute. It then sends
 * Output back and resets Ready and Output. A per-handler semaphore lets only one request use a
 * given handler at a time, while requests for different handlers can run together.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.UI;
using GaltaTo.Toolbar.Components.ChangeAssociatedLevel.EventHandlers;
using GaltaTo.Toolbar.Components.CopyFromLinkedModel.EventHandlers;
using GaltaTo.Toolbar.Components.CreateParentView.EventHandlers;
using GaltaTo.Toolbar.Components.Echo;
using GaltaTo.Toolbar.Components.License.EventHandlers;
using GaltaTo.Toolbar.Components.ProjectSetup.EventHandlers;
using GaltaTo.Toolbar.Components.RefactorNames.EventHandlers;
using GaltaTo.Toolbar.Components.TradeSettings.EventHandlers;
using WatsonWebserver.Core;
using HttpMethod = WatsonWebserver.Core.HttpMethod;

namespace GaltaTo.Toolbar.Components.Router;

public class EventRouter
{
    /// <summary>
    /// Lookups take the first handler whose RouteName matches, so route names must be unique within
    /// this list.
    /// </summary>
    public static List<IWrappedExternalEvent> WrappedEvents { get; set; } = new();

    /// <summary>
    /// One gate per handler instance, created on first use with a count of one.
    /// </summary>
    private static readonly ConcurrentDictionary<IWrappedExternalEvent, SemaphoreSlim> Gates = new();

    public EventRouter()
    {
        CompileRoutes();
    }

    /// <summary>
    /// Each handler's constructor creates its external event, so every route can be raised as soon
    /// as this method finishes.
    /// </summary>
    private void CompileRoutes()
    {
        WrappedEvents.Add(new BeginLevelChangeEventHandler());
        WrappedEvents.Add(new LoadChangeAssociatedLevelEventHandler());
        WrappedEvents.Add(new GetAvailableChildSheetsEventHandler());
        WrappedEvents.Add(new RunCreateParentViewEventHandler());
        WrappedEvents.Add(new EchoEventHandler());
        WrappedEvents.Add(new LoadLinkedModelsEventHandler());
        WrappedEvents.Add(new LoadLinkedModelSheetsEventHandler());
        WrappedEvents.Add(new LoadViewTemplatesEventHandler());
        WrappedEvents.Add(new GetLastHeartbeatEventHandler());
        WrappedEvents.Add(new ConfigureProjectSetupEventHandler());
        WrappedEvents.Add(new StartProjectSetupEventHandler());
        WrappedEvents.Add(new RequestRefactorDataEventHandler());
        WrappedEvents.Add(new RunRefactorEventHandler());
        WrappedEvents.Add(new BeginCopyFromLinkedModelEventHandler());
        WrappedEvents.Add(new GetLicenseStatusEventHandler());
        WrappedEvents.Add(new ResetLicenseEventHandler());
        WrappedEvents.Add(new RefetchLicenseClaimsEventHandler());
        WrappedEvents.Add(new LoginWithCredentialsEventHandler());
    }


    public async Task RouteRequestAsync(HttpContextBase ctx)
    {
        System.Console.WriteLine("Received request");
        //get name parameter from inbound request
        var eventName = ctx.Request.Url.Parameters["eventName"];

        // Using DefaultIfEmpty(null) with FirstOrDefault yields null both for an empty list and
        // for an unknown name, and either case gets the "Event not found" reply.
        var thisEvent = WrappedEvents.DefaultIfEmpty(null)
            .FirstOrDefault(x => x.RouteName == eventName);

        if (thisEvent == null)
        {
            await ctx.Response
                .Send("Event not found");
            return;
        }

        // The handler's Input, Output and Ready serve one request at a time.
        var gate = Gates.GetOrAdd(thisEvent, _ => new SemaphoreSlim(1));
        // The gate is awaited before try, so the finally block releases it only after it was
        // actually acquired.
        await gate.WaitAsync();
        try
        {
            //Check if request was POST
            if (ctx.Request.Method == HttpMethod.POST)
            {
                System.Console.WriteLine("Received POST request");
                //set in object from inbound request
                thisEvent.Input = ctx.Request.DataAsString;
            }

            // Raise only queues the event. Revit runs the handler's Execute later, when it is
            // ready to process external events.
            thisEvent.ExternalEventInstance.Raise();

            // The loop has no time limit and blocks this thread in 10 ms sleeps. It ends only when
            // Execute's finally block sets Ready.
            while (!thisEvent.Ready)
            {
                System.Threading.Thread.Sleep(10);
            }

            System.Console.WriteLine("Received event out data: " + thisEvent.Output);
            await ctx.Response.Send(thisEvent.Output);
        }
        finally
        {
            // Input is not cleared here, so a later GET on the same handler runs Execute with the
            // previous POST body still in Input.
            thisEvent.Ready = false;
            thisEvent.Output = string.Empty;
            gate.Release();
        }
    }

    public async Task RouteResourceRequestAsync(HttpContextBase ctx)
    {
        //get name parameter from inbound request
        var eventName = ctx.Request.Url.Parameters["eventName"];
        // No request body is copied on this route; the handler receives the resource id through
        // ResourceId instead.
        var resourceId = ctx.Request.Url.Parameters["resourceId"];

        var thisEvent = WrappedEvents.DefaultIfEmpty(null)
            .FirstOrDefault(x => x.RouteName == eventName);

        if (thisEvent == null)
        {
            await ctx.Response
                .Send("Event not found");
            return;
        }


        var gate = Gates.GetOrAdd(thisEvent, _ => new SemaphoreSlim(1));
        await gate.WaitAsync();
        try
        {
            thisEvent.ResourceId = resourceId;

            // Raising, polling and sending run inside Task.Run, so the blocking sleep occupies a
            // thread-pool thread instead of the request's continuation.
            await Task.Run(async () =>
            {
                thisEvent.ExternalEventInstance.Raise();

                while (!thisEvent.Ready)
                {
                    System.Threading.Thread.Sleep(10);
                }

                System.Console.WriteLine("Received event out data: " + thisEvent.Output);
                await ctx.Response.Send(thisEvent.Output);
            });
        }
        finally
        {
            thisEvent.Ready = false;
            thisEvent.Output = string.Empty;
            gate.Release();
        }
    }
}
