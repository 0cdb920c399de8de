using Autodesk.Revit.UI;

namespace GaltaTo.Toolbar.Components.Router;
public interface IWrappedExternalEvent : IExternalEventHandler
{
    // The name of the Route to be handled
    string RouteName { get; set; }

    // The actual ExternalEvent instance, created in the initialzier
    ExternalEvent ExternalEventInstance { get; set; }

    // A boolean indicating if the Execute() method has finished execution
    bool Ready { get; set; }

    // Where the output of the execution will ultimately end up being stored
    string Output { get; set; }
    /// <summary>
    /// Used by handlers that take request data; the load handler ignores Input.
    /// </summary>
    string ResourceId { get; set; }
    string Input { get; set; }
}
