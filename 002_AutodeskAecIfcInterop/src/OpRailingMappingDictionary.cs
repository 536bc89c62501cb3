using System.Collections.Generic;
using Autodesk.Aec.Ifc.FrameWork;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Maps the names of the exported railing styles to their IFC railing types, so that the
    /// railings of one style share one type (cached by OpRailingExportCacheManager)
    /// </summary>
    public class OpRailingMappingDictionary : Dictionary<string, FwStyleBase>
    {
    }
}
