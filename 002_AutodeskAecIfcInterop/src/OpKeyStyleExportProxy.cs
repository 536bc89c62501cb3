/*
 * Acts as a cache key for exported proxy styles built from a block id. It narrows the base
 * equality with a StyleId comparison and keeps the base hash code, which stays consistent because
 * every pair equal here is also equal under the base rule.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.Ifc.Interop.CacheManagement;

namespace Autodesk.Aec.Ifc.Interop
{
    public class OpKeyStyleExportProxy : OpKeyStyleExportBase
    {
        public OpKeyStyleExportProxy(ObjectId blockId) :
            base(blockId)
        {
        }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            OpKeyStyleExportProxy key = (OpKeyStyleExportProxy)obj;

            // object.Equals tolerates a null StyleId on either side.
            if (!object.Equals(StyleId, key.StyleId))
                return false;

            return true;
        }

        public static bool operator ==(OpKeyStyleExportProxy o1, OpKeyStyleExportProxy o2)
        {
            // Casting to object compares references, so this check does not call back into this
            // operator recursively.
            if ((object)o1 == null)
                return (object)o2 == null;

            return o1.Equals(o2);
        }

        public static bool operator !=(OpKeyStyleExportProxy o1, OpKeyStyleExportProxy o2)
        {
            return !(o1 == o2);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            string s = string.Format("{0}", base.ToString());

            return s;
        }
    }
}
