// Plain stand-in for the Revit API (the host program), not Revit: unit conversion; the internal length unit is the foot.
using System;

namespace Autodesk.Revit.DB
{
    public static partial class UnitUtils
    {
        private static double FeetPerUnit(DisplayUnitType unit)
        {
            switch (unit)
            {
                case DisplayUnitType.DUT_METERS: return 1 / 0.3048;
                case DisplayUnitType.DUT_CENTIMETERS: return 1 / 30.48;
                case DisplayUnitType.DUT_MILLIMETERS: return 1 / 304.8;
                case DisplayUnitType.DUT_DECIMAL_FEET:
                case DisplayUnitType.DUT_GENERAL: return 1;
                default: throw new ArgumentException("The unit cannot be converted.", nameof(unit));
            }
        }

        public static double ConvertToInternalUnits(double value, DisplayUnitType displayUnit) => value * FeetPerUnit(displayUnit);
        public static double ConvertFromInternalUnits(double value, DisplayUnitType displayUnit) => value / FeetPerUnit(displayUnit);
    }
}
