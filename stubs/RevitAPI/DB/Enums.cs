// Plain stand-in for the Revit API (the host program), not Revit: the enumerations the project uses.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_GenericModel = -2000151,
        OST_Rooms = -2000160,
        OST_Windows = -2000014,
        OST_Doors = -2000023,
        OST_Stairs = -2000120,
        OST_Walls = -2000011,
        OST_Roofs = -2000035,
        OST_Floors = -2000032,
        OST_Mass = -2003400,
        OST_Views = -2000279,
        OST_Materials = -2000700,
        OST_Lines = -2000051,
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        VIEW_DISCIPLINE = -1005101,
        VIEW_DETAIL_LEVEL = -1005102,
        VIEW_NAME = -1005112,
        ELEM_TYPE_PARAM = -1002052,
        ALL_MODEL_MARK = -1001203,
    }

    public enum StorageType { None, Integer, Double, String, ElementId }

    public enum UnitType { UT_Undefined = -2, UT_Custom = -1, UT_Length = 0, UT_Area = 1, UT_Volume = 2, UT_Angle = 3, UT_Number = 4 }

    public enum DisplayUnitType { DUT_UNDEFINED = -2, DUT_CUSTOM = -1, DUT_METERS = 0, DUT_CENTIMETERS = 1, DUT_MILLIMETERS = 2, DUT_DECIMAL_FEET = 3, DUT_GENERAL = 4, DUT_SQUARE_METERS = 12 }

    public enum ViewFamily { Invalid = 0, ThreeDimensional = 102, FloorPlan = 109 }

    public enum ViewType { Undefined = 0, FloorPlan = 1, ThreeD = 4, DrawingSheet = 6 }

    public enum ViewDetailLevel { Undefined = 0, Coarse = 1, Medium = 2, Fine = 3 }

    public enum TransactionStatus { Uninitialized = 0, Started = 1, RolledBack = 2, Committed = 3, Pending = 4, Error = 5, Proceed = 6 }
}
