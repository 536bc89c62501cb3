using System;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.FrameWork;

namespace Autodesk.Aec.Ifc.Interop.Controllers
{
    public delegate void PostExportEventHandler(object sender, EventArgs e);
    public delegate void PostExportXrefEventHandler(object sender, EventArgs e);
}
