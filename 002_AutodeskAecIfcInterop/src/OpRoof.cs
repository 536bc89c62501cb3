/*
 * Exports an AEC roof as an IfcRoof and moves its shape type between the IFC roof and the
 * ShapeType property of the attribute property set. On the pass into the IFC object, setAttributes
 * reads the shape type first and then lets the base class fill the rest. On the reverse pass,
 * getAttributes writes the base attributes first and the shape type last.
 */
using System;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.res;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// AEC roof exported as IfcRoof; its shape type is kept in the attribute property set of the roof
    /// </summary>
    internal class OpRoof : OpElementBase
    {
        public static readonly string s_propIfcRoof = "IfcRoof";
        public static readonly string s_propDefShapeType = "ShapeType";

        protected override string IfcAttributePPSetString()
        {
            return s_propIfcRoof;
        }

        public OpRoof(ObjectId id, Matrix3d transformation)
            : base(id, transformation)
        {
        }

        public OpRoof(FwProductBase obj)
            : base(obj)
        {
        }

        protected override string ElementLabel
        {
            get { return AecIfcInteropCommon.ROOF; }
        }

        protected override kCounterType ElementCounterType
        {
            get { return kCounterType.OpRoof; }
        }

        protected override FwProductBase CreateFwObject(Entity entity, string guid, string name)
        {
            // The roof starts as NOTDEFINED; a stored shape type is applied later through
            // setAttributes.
            enumRoofType roofType = enumRoofType.NOTDEFINED;
            return new FwRoof(ref guid, ref name, ref roofType);
        }

        #region Attributes
        /// <summary>
        /// Sets the shape type of an IFC roof from the attribute property set of an AEC object
        /// </summary>
        public static void setRoofTypeAttribute(ObjectId idPPsetDef, DBObject aecObject, FwRoof fwRoof)
        {
            if (aecObject == null || aecObject.Database == null || fwRoof == null || !OpUtils.IsValidObjectId(idPPsetDef))
                return;

            string value = OpPropertySetUtils.GetPropertyData(aecObject.Database, aecObject, idPPsetDef, s_propDefShapeType) as string;
            enumRoofType roofType;
            // Every leading 'k' is removed and the name is matched case-insensitively, so a stored
            // "kX" or "x" both match a member X. An empty, missing or unmatched value falls back
            // to NOTDEFINED, so the roof never keeps an earlier shape type.
            if (!string.IsNullOrEmpty(value) && Enum.TryParse(value.TrimStart('k'), true, out roofType))
            {
                fwRoof.ShapeType = roofType;
            }
            else
            {
                fwRoof.ShapeType = enumRoofType.NOTDEFINED;
            }
        }

        /// <summary>
        /// Writes the shape type of an IFC roof into the attribute property set of an AEC object
        /// </summary>
        public static void getRoofTypeAttribute(ObjectId idPPsetDef, DBObject aecObject, FwRoof fwRoof)
        {
            if (aecObject == null || aecObject.Database == null || fwRoof == null || !OpUtils.IsValidObjectId(idPPsetDef))
                return;

            // The type is written without its leading 'k' characters, in the form that
            // setRoofTypeAttribute parses back with the same trimming.
            string value = fwRoof.ShapeType.ToString().TrimStart('k');
            OpPropertySetUtils.SetPropertyData(aecObject.Database, aecObject, idPPsetDef, s_propDefShapeType, value);
        }

        protected override void setAttributes(ObjectId idPPsetDef, DBObject aecObject, FwObjectBase fwObject)
        {
            setRoofTypeAttribute(idPPsetDef, aecObject, fwObject as FwRoof);
            base.setAttributes(idPPsetDef, aecObject, fwObject);
        }

        protected override void getAttributes(ObjectId idPPsetDef, DBObject aecObject, FwObjectBase fwObject)
        {
            base.getAttributes(idPPsetDef, aecObject, fwObject);
            // This runs after the base attributes, so if the base also writes a ShapeType
            // property, this value is the one kept.
            getRoofTypeAttribute(idPPsetDef, aecObject, fwObject as FwRoof);
        }
        #endregion
    }
}
