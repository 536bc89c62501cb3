/*
 * Marks a layered style fingerprint as a slab; it adds no fields of its own and leaves equality,
 * hashing and text to its base.
 */
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.AutoCAD.DatabaseServices;
using System;

namespace Autodesk.Aec.Ifc.Interop
{
    class OpSlabStyleFingerprint : OpLayeredStyleFingerprintBase
    {
        public OpSlabStyleFingerprint(string styleName) : base(styleName)
        {
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            else if (obj.GetType() != this.GetType())
            {
                // The exact type check stops a slab from matching another kind of layered
                // fingerprint whose base values are identical.
                return false;
            }
            else
            {
                return base.Equals(obj);
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
