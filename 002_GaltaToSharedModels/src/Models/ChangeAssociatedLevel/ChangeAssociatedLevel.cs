using System.Collections.Generic;

namespace GaltaTo.Shared.Models.ChangeAssociatedLevel
{
    public class ClientLevel
    {
        public string Name { get; set; }
        public double Elevation { get; set; }
        public string ElementId { get; set; }
    }

    public class SelectedView
    {
        public string Name { get; set; }
        public string ElementId { get; set; }
        public ClientLevel AssociatedLevel { get; set; }
    }

    public class InitialData
    {
        public SelectedView SelectedView { get; set; }
        public List<ClientLevel> AvailableLevels { get; set; }
    }

    /// <summary>
    /// The view and the start and target levels are named by element id, carried as strings.
    /// </summary>
    public class BeginChangeLevel
    {
        public string ViewElementId { get; set; }
        public string StartLevelElementId { get; set; }
        public string TargetLevelElementId { get; set; }
    }

    public class ChangeLevelResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
