/*
 * Contract for objects that check themselves and return the outcome as ResErrInfo.
 */
namespace Autodesk.Aec.Ifc.Interop
{
    public interface IValid
    {
        ResErrInfo Validate();
    }
}
