// Plain stand-in for the Revit API (the host program), not Revit: the enumerations the project uses.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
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

    /// <summary>
    /// Numbered 0 to 2 here, unlike Revit, where these values are negative.
    /// </summary>
    public enum BuiltInParameter { INVALID, VIEW_DISCIPLINE, VIEW_DETAIL_LEVEL }

    public enum StorageType { Integer = 1, Double = 2, String = 3 }

    public enum UnitType { UT_Custom = -1 }

    public enum DisplayUnitType { DUT_CUSTOM, DUT_METERS, DUT_MILLIMETERS, DUT_SQUARE_METERS }

    public enum ViewFamily { ThreeDimensional }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }
}
