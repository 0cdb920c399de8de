// Stand-in for the Revit API, which isn't rebuilt: the enums the project's code names.
namespace Autodesk.Revit.DB;

public enum BuiltInCategory
{
    INVALID = -1,
    OST_TitleBlocks = -2000280,
    OST_Levels = -2000240,
    OST_RvtLinks = -2001352,
    OST_Views = -2000279,
    OST_Sheets = -2003100,
    OST_RoomTags = -2000480,
    OST_GenericAnnotation = -2000150,
    OST_TextNotes = -2000300,
    OST_Dimensions = -2000260,
    OST_RevisionClouds = -2006060,
    OST_AreaTags = -2005020,
    OST_DoorTags = -2000460,
    OST_WindowTags = -2000450,
}

public enum BuiltInParameter
{
    INVALID = -1,
    ID_PARAM = -1002100,
    VIEW_SCALE = -1005100,
    PLAN_VIEW_LEVEL = -1005110,
    VIEW_DESCRIPTION = -1005114,
    VIEWER_DETAIL_NUMBER = -1005201,
    VIEWPORT_DETAIL_NUMBER = -1005250,
}

public enum ViewType
{
    Undefined = 0,
    FloorPlan = 1,
    CeilingPlan = 2,
    DrawingSheet = 4,
    EngineeringPlan = 115,
    AreaPlan = 116,
}

public enum ViewDuplicateOption
{
    Duplicate,
    AsDependent,
    WithDetailing,
}

public enum ViewportPositioning
{
    DefinedPositions,
    ViewOrigin,
}
