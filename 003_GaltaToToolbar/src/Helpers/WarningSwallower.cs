using Autodesk.Revit.DB;

namespace GaltaTo.Toolbar.Helpers;

/// <summary>
/// Deletes every warning of the transaction so that it commits without asking the user. Errors
/// are left to Revit.
/// </summary>
public class WarningSwallower : IFailuresPreprocessor
{
    public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
    {
        failuresAccessor.DeleteAllWarnings();
        return FailureProcessingResult.Continue;
    }
}
