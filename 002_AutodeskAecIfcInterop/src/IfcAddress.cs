/*
 * Holds one reference-counted postal address and keeps its count balanced: the Address setter
 * releases the old value before taking a reference on the new one, and Dispose releases whatever
 * is still held.
 */
using System;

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
    public class IfcAddress : IDisposable
    {
        private IfcPostalAddress address;
        [LocalizedDisplayNameAttribute("Address")]
        [Editor(typeof(PostalAddressEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public IfcPostalAddress Address
        {
            get { return address; }
            set 
            {
                // The old value is released before the new one is stored. Assigning the same
                // object therefore drops a reference and then takes it back, so its count ends
                // unchanged.
                if (address != null)
                    address.DelRef();
                address = value;
                if (address != null)
                    address.AddRef();
            }
        }

        public void Dispose()
        {
            if (address != null)
                address.DelRef();
        }
    }
}
