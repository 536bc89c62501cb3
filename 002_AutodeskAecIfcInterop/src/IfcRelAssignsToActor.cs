/*
 * Represents an IFC relation that assigns something to an actor, with a name, description, acting
 * role and an actor of untyped object type. The actor is reference-counted only when it is an
 * `IfcResource`: the setter releases the old one and takes the new one, and `Dispose` releases the
 * current one. The role is held by plain assignment.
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
    public class IfcRelAssignsToActor : IfcResource
    {
        public IfcRelAssignsToActor()
        {
        }

        /// <summary>
        /// Only an actor that is an `IfcResource` holds a reference, so any other actor object
        /// needs no release here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_disposed == true)
                return;
            if (disposing == true)
            {
                if (RelatingActor is IfcResource)
                {
                    IfcResource res = RelatingActor as IfcResource;
                    res.DelRef();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The actor is shared through the setter, which adds a reference, while the role is copied
        /// into a new `IfcRole` so that later edits stay separate.
        /// </summary>
        public IfcRelAssignsToActor(IfcRelAssignsToActor srcRelAssignsToActor)
        {
            Name = srcRelAssignsToActor.Name;
            Description = srcRelAssignsToActor.Description;
            RelatingActor = srcRelAssignsToActor.RelatingActor;
            if (srcRelAssignsToActor.Role != null)
                Role = new IfcRole(srcRelAssignsToActor.Role.Role, srcRelAssignsToActor.Role.UserDefinedRole, srcRelAssignsToActor.Role.Description);
        }

        private string name;
        [LocalizedDisplayNameAttribute("Name")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string description;
        [LocalizedDisplayNameAttribute("Description")]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// Typed as object, so the setter tests for `IfcResource` before touching reference counts.
        /// Assigning null or a non-resource value just releases the previous resource actor.
        /// </summary>
        private object relatingActor;
        [LocalizedDisplayNameAttribute("Actor")]
        [Editor(typeof(ActorEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public object RelatingActor
        {
            get { return relatingActor; }
            set 
            {
                if (relatingActor is IfcResource)
                {
                    IfcResource res = relatingActor as IfcResource;
                    res.DelRef();
                }
                relatingActor = value;
                if (relatingActor is IfcResource)
                {
                    IfcResource res = relatingActor as IfcResource;
                    res.AddRef();
                }
            }
        }

        /// <summary>
        /// Stored by plain assignment with no reference counting, unlike the actor.
        /// </summary>
        private IfcRole role;
        [LocalizedDisplayNameAttribute("ActingRole")]
        [Editor(typeof(RoleEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public IfcRole Role
        {
            get { return role; }
            set { role = value; }
        }

        /// <returns>A not-null ResErrInfo object if errors exist </returns>
        public override ResErrInfo Validate()
        {
            // Always returns null, so this relation never reports a validation error.
            return null;
        }
    }
}
