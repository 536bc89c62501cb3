/*
 * Wraps ole32 entry points for creating COM objects, resolving ProgIDs, class emulation, and
 * reaching the running object table and bind contexts.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Autodesk.AutoCAD.AcImpressionUI
{
    public static class OLE32
    {
        #region Functions

        /// <summary>
        /// PreserveSig false turns a failing HRESULT into a thrown exception and returns the
        /// created interface pointer as an object.
        /// </summary>
        [DllImport("ole32.dll", EntryPoint = "CoCreateInstance", ExactSpelling = true, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public static extern object CoCreateInstance([In, MarshalAs(UnmanagedType.LPStruct)] System.Guid rclsid, [MarshalAs(UnmanagedType.IUnknown)] object pUnkOuter, CLSCTX dwClsContext, [In, MarshalAs(UnmanagedType.LPStruct)] System.Guid riid);

        /// <summary>
        /// These return the raw HRESULT; no exception is thrown on failure, so callers must check
        /// it before using the out value.
        /// </summary>
        [DllImport("ole32.dll", EntryPoint = "ProgIDFromCLSID")]
        public static extern int ProgIDFromCLSID([In]  ref System.Guid clsid, [MarshalAs(UnmanagedType.LPWStr)]  out string lplpszProgID);

        [DllImport("ole32.dll", EntryPoint = "CoTreatAsClass")]
        public static extern int CoTreatAsClass([In] ref System.Guid clsidOld, [In] ref System.Guid clsidNew);

        [DllImport("ole32.dll", EntryPoint = "CoGetTreatAsClass")]
        public static extern int CoGetTreatAsClass([In] ref System.Guid clsidOld, out System.Guid clsidNew);

        /// <summary>
        /// The reserved argument must be zero, here and in CreateBindCtx.
        /// </summary>
        [DllImport("ole32.dll", EntryPoint = "GetRunningObjectTable")]
        public static extern int GetRunningObjectTable(uint reserved, out IRunningObjectTable ROT);

        [DllImport("ole32.dll", EntryPoint = "CreateBindCtx")]
        public static extern int CreateBindCtx(uint reserved, out IBindCtx ctx);

        #endregion
    }
}
