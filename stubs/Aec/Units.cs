// Stand-in for AutoCAD Architecture's units (Autodesk.Aec and Autodesk.Aec.BaseInterface): the
// built-in units of the drawing setup and the unit types of property values.
namespace Autodesk.Aec
{
    public enum BuiltInUnit
    {
        Inches = 0, Feet, Millimeter, Centimeter, Decimeter, Meter,
        SquareInches, SquareFeet, SquareMillimeters, SquareCentimeters, SquareDecimeters, SquareMeters,
        CubicInches, CubicFeet, CubicMillimeters, CubicCentimeters, CubicDecimeters, CubicMeters
    }
}

namespace Autodesk.Aec.BaseInterface
{
    public enum BuiltInType
    {
        kBuiltInUnitTypeNone = 0,
        kBuiltInUnitTypeLength = 1,
        kBuiltInUnitTypeArea = 2,
        kBuiltInUnitTypeVolume = 3,
        kBuiltInUnitTypeAngular = 4
    }

    // The kind of quantity a value measures.
    public class UnitType
    {
        public UnitType()
        {
        }

        public UnitType(BuiltInType type)
        {
            Type = type;
        }

        public BuiltInType Type { get; set; }

        // The unit's name (as "Millimeters", "SquareFeet", "Degrees"), and whether it is a metric one.
        public string InternalName { get; set; } = string.Empty;

        public bool IsMetric => InternalName.IndexOf("meter", System.StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
