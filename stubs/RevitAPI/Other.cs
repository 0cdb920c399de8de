// Stand-in for the Revit API, which isn't rebuilt: application services, events, attributes and
// exceptions. The constructors are for the host.
namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        public Application(string username, string loginUserId)
        {
            Username = username;
            LoginUserId = loginUserId;
        }

        public string Username { get; }
        public string LoginUserId { get; }
    }

    public class ControlledApplication
    {
        public ControlledApplication(string versionNumber)
        {
            VersionNumber = versionNumber;
        }

        public string VersionNumber { get; }

        /// <summary>
        /// Nothing in this stub raises this event; Revit raises it once application initialization
        /// finishes.
        /// </summary>
        public event EventHandler<Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs> ApplicationInitialized;
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class ApplicationInitializedEventArgs : EventArgs
    {
    }
}

namespace Autodesk.Revit.Attributes
{
    /// <summary>
    /// Only Manual is defined in this stub; Revit's enum also has ReadOnly.
    /// </summary>
    public enum TransactionMode
    {
        Manual = 1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }

        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class InternalException : Exception
    {
        public InternalException(string message) : base(message)
        {
        }
    }

    public class InvalidOperationException : Exception
    {
        public InvalidOperationException(string message) : base(message)
        {
        }
    }

    public class ArgumentException : Exception
    {
        public ArgumentException(string message) : base(message)
        {
        }
    }
}
