/*
 * Contract that produces an OpStyleFingerprintBase from a FwStyleBase, from an ObjectId, or,
 * through GenerateFingerPrintATF, from no argument.
 */
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec.Ifc.Interop
{
    public interface IStyleFingerprintAdapter
    {
        OpStyleFingerprintBase GenerateFingerPrint(FwStyleBase fwstyle);
        OpStyleFingerprintBase GenerateFingerPrint(ObjectId objid);

        OpStyleFingerprintBase GenerateFingerPrintATF();
    }

}
