/*
 * Root of the style fingerprints: a style name plus a list of property-set fingerprints. Every
 * subclass Equals shown here finishes by calling this one, so each comparison ends by checking the
 * name and the property sets.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections.Generic;

namespace Autodesk.Aec.Ifc.Interop
{
    public abstract class OpStyleFingerprintBase
    {
        private string m_stylename;
        IList<OpPSetFingerPrint> m_propSets;
        public OpStyleFingerprintBase(string styleName)
        {
            // The incoming name is passed through OpUtils.RemoveIncrementedName before it is
            // stored, while the StyleName setter stores its value as given.
            m_stylename = OpUtils.RemoveIncrementedName(styleName);
            m_propSets = new List<OpPSetFingerPrint>();
        }
        public string StyleName
        {
            get
            {
                return m_stylename;
            }
            set
            {
                m_stylename = value;
            }
        }

        public IList<OpPSetFingerPrint> PropertSetFingerprint
        {
            get
            {
                return m_propSets;
            }
            set
            {
                m_propSets = value;
            }
        }
        public override bool Equals(object obj)
        {
            // A null argument fails this type test, so the method returns false.
            if (!(obj is OpStyleFingerprintBase))
                return false;
            OpStyleFingerprintBase tmpFingerPrint = obj as OpStyleFingerprintBase;
            if (!tmpFingerPrint.StyleName.Equals(this.StyleName))
                return false;

            if (tmpFingerPrint.PropertSetFingerprint.Count != this.PropertSetFingerprint.Count)
                return false;

            if (tmpFingerPrint.PropertSetFingerprint.Count == this.PropertSetFingerprint.Count)
            {
                bool hasAll = true;
                // Order is ignored: each property set of the argument only needs to be found
                // somewhere in this list of the same length, using the property set's own
                // equality.
                foreach (OpPSetFingerPrint ps in tmpFingerPrint.PropertSetFingerprint)
                {
                    if (!this.PropertSetFingerprint.Contains(ps))
                        hasAll = false;
                }
                if (!hasAll)
                    return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Hashing only the name keeps equal fingerprints on equal hashes, because fingerprints
            // that compare equal always share the name.
            return m_stylename.GetHashCode();
        }

        public override string ToString()
        {
            return m_stylename;
        }
    }
}
