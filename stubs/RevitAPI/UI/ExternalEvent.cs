// Stand-in for the Revit API, which isn't rebuilt: external events.
// The host sets ExternalEvent.HostApplication to the UIApplication it has set up. Raise returns at
// once; one thread of the stand-in runs the raised handlers one at a time, in the order raised,
// with that UIApplication, as Revit runs them. An exception in a handler is written to the
// console and doesn't stop that thread. An event raised again before its handler starts runs once.
using System.Collections.Concurrent;

namespace Autodesk.Revit.UI;

public class ExternalEvent
{
    private static readonly BlockingCollection<ExternalEvent> Raised = new BlockingCollection<ExternalEvent>();
    private readonly IExternalEventHandler _handler;
    private int _pending;

    static ExternalEvent()
    {
        new Thread(Run) { IsBackground = true, Name = "Revit API stand-in" }.Start();
    }

    private ExternalEvent(IExternalEventHandler handler)
    {
        _handler = handler;
    }

    public static UIApplication HostApplication { get; set; }

    public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

    public void Raise()
    {
        if (Interlocked.Exchange(ref _pending, 1) == 0)
        {
            Raised.Add(this);
        }
    }

    private static void Run()
    {
        foreach (var raised in Raised.GetConsumingEnumerable())
        {
            Interlocked.Exchange(ref raised._pending, 0);
            try
            {
                raised._handler.Execute(HostApplication);
            }
            catch (Exception e)
            {
                Console.WriteLine("External event " + raised._handler.GetName() + " failed: " + e);
            }
        }
    }
}
