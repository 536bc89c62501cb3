/*
 * Records the owning user of an IFC entity as a reference-counted person-and-organization. The
 * setter keeps the count balanced by releasing the previous user before taking a reference on the
 * new one.
 */
using Autodesk.Aec.Ifc.Interop.CacheManagement;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using eg = Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.GraphicsInterface;
using pe = Autodesk.AutoCAD.PlottingServices;
using page = Autodesk.AutoCAD.PlottingServices;

using System.ComponentModel;
using System.Windows.Forms;

using Autodesk.Aec.Ifc.FrameWork;

using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.Interop.CacheManagement;

using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Interop.res;


namespace Autodesk.Aec.Ifc.Interop
{
    public class IfcOwnerHistory
    {
        private IfcPersonAndOrganization owningUser;
        [LocalizedDisplayNameAttribute("OwningUser")]
        [Editor(typeof(PersonAndOrganizationEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public IfcPersonAndOrganization OwningUser
        {
            get { return owningUser; }
            set 
            {
                // Release the old user before storing the new one. Assigning null only releases,
                // which leaves the owner history without a user.
                if (owningUser != null)
                    owningUser.DelRef();
                owningUser = value;
                if (owningUser != null)
                    owningUser.AddRef();
            }
        }
    }
}
