/*
 * Bundles the values entered in the export dialog as event arguments: an IFC file name, project
 * name, project number and an OpDwgRepository. The constructor copies each into a public field.
 */
using System;

using Autodesk.Aec.Ifc.Common;

namespace Autodesk.Aec.Ifc.Interop.Views
{
    public class AecIfcDialogExportDataEnteredEvent : EventArgs
    {
        public String m_ifcFileName;
        public String m_ProjectName;
        public String m_ProjectNumber;
        public OpDwgRepository m_DwgRep;

        public AecIfcDialogExportDataEnteredEvent(String ifcFileName, String projectName, String projectNumber, OpDwgRepository dwgRep)
        {
            m_ifcFileName = ifcFileName;
            m_ProjectName = projectName;
            m_ProjectNumber = projectNumber;
            m_DwgRep = dwgRep;
        }
    }
}
