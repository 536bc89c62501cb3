/*
 * Execute shows the export assignment dialog modally and returns only after the user closes it;
 * the controller keeps no state between calls.
 */
using Autodesk.Aec.Ifc.Interop.Views;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Ribbon;
using Autodesk.Windows;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.FrameWork;

namespace Autodesk.Aec.Ifc.Interop.Controllers
{
    public class OpResourceAssignmentController
    {
        public void Execute()
        {
            AecIfcDialogExportAssignment claw = new AecIfcDialogExportAssignment();
            claw.ShowDialog();
        }        
    }
}
