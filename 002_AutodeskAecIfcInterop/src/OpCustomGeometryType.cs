/*
 * Custom geometry kinds with explicit values 0 to 5, with NotDefined last at 5.
 */
namespace Autodesk.Aec.Ifc.Interop
{
    public enum OpCustomGeometryType
    {
        Opening = 0,
        Recess = 1,
        Clipping = 2,
        BuildingElementPart = 3,
        ActualBody = 4,
        NotDefined = 5
    }
}
