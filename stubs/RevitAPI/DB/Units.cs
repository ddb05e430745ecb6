// Plain stand-in for the Revit API (the host program), not Revit: unit conversion; the internal length unit is the foot.
using System;

namespace Autodesk.Revit.DB
{
    public static partial class UnitUtils
    {
        // feet (square feet for an area) in one unit
        private static double FeetPerUnit(DisplayUnitType unit)
        {
            switch (unit)
            {
                case DisplayUnitType.DUT_METERS: return 1 / 0.3048;
                case DisplayUnitType.DUT_MILLIMETERS: return 1 / 304.8;
                case DisplayUnitType.DUT_SQUARE_METERS: return 1 / (0.3048 * 0.3048);
                default: throw new ArgumentException("The unit cannot be converted.", nameof(unit));
            }
        }

        public static double ConvertToInternalUnits(double value, DisplayUnitType displayUnit) => value * FeetPerUnit(displayUnit);
        public static double ConvertFromInternalUnits(double value, DisplayUnitType displayUnit) => value / FeetPerUnit(displayUnit);
    }
}
