/*
 * Declares a counter contract: a kCounterType tag, an Initialize step, Increment and GetValue
 * returning int counts, and GetIncrementedName returning a string.
 */
using System;

using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Customized;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.Aec.Ifc.Interop.CacheManagement;

namespace Autodesk.Aec.Ifc.Interop
{
    public interface ICounter
    {
        kCounterType GetCounterType();
        void Initialize();
        int Increment();
        int GetValue();
        String GetIncrementedName();
    }
}
