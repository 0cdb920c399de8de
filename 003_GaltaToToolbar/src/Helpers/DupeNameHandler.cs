using Autodesk.Revit.DB;

namespace GaltaTo.Toolbar.Helpers;

/// <summary>
/// When copied types clash by name with types in the target, the target's types are kept.
/// </summary>
public class DupeNameHandler : IDuplicateTypeNamesHandler
{
    public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args)
    {
        return DuplicateTypeAction.UseDestinationTypes;
    }
}
