/*
 * Custom geometry operation kinds with explicit numeric values 0, 1 and 2.
 */
namespace Autodesk.Aec.Ifc.Interop
{
    public enum OpCustomGeometryOperationType
    {
        Replace = 0,
        AdditiveCutOpening = 1,
        Subtractive = 2
    }
}
