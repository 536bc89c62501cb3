/*
 * Declares ProgressUpdateHandler, a void delegate with the standard sender and EventArgs
 * signature.
 */
using System;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;


namespace Autodesk.Aec.Ifc.Interop.Controllers
{
    public delegate void ProgressUpdateHandler(object sender, EventArgs evt);
}
