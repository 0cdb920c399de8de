// Stand-in for the Revit API, which isn't rebuilt: the add-in interfaces, the application and
// document the host sets up, and the ribbon. The setters of ActiveUIDocument and the constructors
// are for the host.
namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1,
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, Autodesk.Revit.DB.CategorySet selectedCategories);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application)
        {
            Application = application;
        }

        public UIApplication Application { get; }
    }

    public class UIApplication
    {
        public UIApplication(Autodesk.Revit.ApplicationServices.Application application)
        {
            Application = application;
        }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }

        /// <summary>
        /// Null while no document is open.
        /// </summary>
        public UIDocument ActiveUIDocument { get; set; }
    }

    public class UIDocument
    {
        public UIDocument(Autodesk.Revit.DB.Document document)
        {
            Document = document;
        }

        public Autodesk.Revit.DB.Document Document { get; }
        public Autodesk.Revit.UI.Selection.Selection Selection { get; } = new Autodesk.Revit.UI.Selection.Selection();

        public Autodesk.Revit.DB.View ActiveView
        {
            get => Document.ActiveView;
            set => Document.ActiveView = value;
        }
    }

    public class UIControlledApplication
    {
        public UIControlledApplication(Autodesk.Revit.ApplicationServices.ControlledApplication controlledApplication)
        {
            ControlledApplication = controlledApplication;
        }

        public Autodesk.Revit.ApplicationServices.ControlledApplication ControlledApplication { get; }

        /// <summary>
        /// The stub adds no tab; Revit adds one to the ribbon.
        /// </summary>
        public void CreateRibbonTab(string tabName)
        {
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName) => new RibbonPanel();
    }

    public class RibbonPanel
    {
        /// <summary>
        /// The item is ignored here and nothing is returned, whereas Revit adds the button and
        /// returns a RibbonItem.
        /// </summary>
        public void AddItem(PushButtonData itemData)
        {
        }
    }

    public class PushButtonData
    {
        /// <summary>
        /// All four arguments are dropped in this stub; Revit keeps them as the button's name,
        /// text, assembly and command class.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
        }

        public string AvailabilityClassName { get; set; }

        /// <summary>
        /// An ImageSource in Revit; WPF isn't referenced here.
        /// </summary>
        public object LargeImage { get; set; }
        public object Image { get; set; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private ICollection<Autodesk.Revit.DB.ElementId> _elementIds = new List<Autodesk.Revit.DB.ElementId>();

        public ICollection<Autodesk.Revit.DB.ElementId> GetElementIds() => _elementIds.ToList();

        public void SetElementIds(ICollection<Autodesk.Revit.DB.ElementId> elementIds)
        {
            _elementIds = elementIds.ToList();
        }
    }
}
