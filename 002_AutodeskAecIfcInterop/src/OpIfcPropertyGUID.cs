/*
 * Ties a property set handler to the set named GUID by passing that name, a definition id and an
 * object to OpIfcPropertyBase, adding no members of its own.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.PropertyData.DatabaseServices;

using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Interop.res;
using DictionaryPropertySetDefinitions = Autodesk.Aec.PropertyData.DatabaseServices.DictionaryPropertySetDefinitions;
using UnitConverter = Autodesk.Aec.Ifc.Common.UnitConverter;

namespace Autodesk.Aec.Ifc.Interop
{
    internal class OpIfcPropertyGUID : OpIfcPropertyBase
    {
        /// <summary>
        /// Name given to the base constructor, the same for every instance.
        /// </summary>
        public static readonly string s_propSetName = "GUID";
        public OpIfcPropertyGUID(ObjectId propSetDefId,  DBObject aecObject)
            : base(propSetDefId, aecObject, s_propSetName)
        {
        }
    }
}
