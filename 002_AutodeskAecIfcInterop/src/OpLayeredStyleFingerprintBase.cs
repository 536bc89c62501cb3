/*
 * Defines the fingerprint for styles built from material layers. It holds the layer material
 * names, the per-layer offsets, an offset line, and a flag for dependence on the instance.
 * Equality and hashing are defined on these values so that fingerprints can serve as dictionary
 * keys. The hash mixes in only part of what Equals compares, so equal fingerprints always hash
 * alike.
 */
using System;

namespace Autodesk.Aec.Ifc.Interop
{
    abstract class OpLayeredStyleFingerprintBase: OpStyleFingerprintBase
    {
        string[] m_materialLayer;
        double[] m_offsetMaterialLayer;
        double m_offsetline;
        /// <summary>
        /// When set, this fingerprint equals only other fingerprints that also have the flag set,
        /// whatever their layers.
        /// </summary>
        bool m_dependsOnInstance;

        public OpLayeredStyleFingerprintBase(string styleName) : base(styleName)
        {

        }

        public bool DependsOnInstance
        {
            get
            {
                return m_dependsOnInstance;
            }
            set
            {
                m_dependsOnInstance = value;
            }
        }

        public string[] MaterialLayer
        {
            get
            {
                return m_materialLayer;
            }
            set
            {
                // Copies the array, so a later change to the caller's array cannot change this
                // fingerprint or its hash while it is a dictionary key. A null value throws on
                // value.Length.
                m_materialLayer = new string[value.Length];
                Array.Copy(value, m_materialLayer, value.Length);
            }
        }

        public double[] OffsetMaterialLayer
        {
            get
            {
                return m_offsetMaterialLayer;
            }
            set
            {
                m_offsetMaterialLayer = new double[value.Length];
                Array.Copy(value, m_offsetMaterialLayer, value.Length);
            }
        }

        public double OffsetLine
        {
            get
            {
                return m_offsetline;
            }
            set
            {
                m_offsetline = value;
            }
        }

        /// <summary>
        /// Checks in this order: the instance flag, the offset line, the layer count and names in
        /// order, the offsets, and then base.Equals. For example, layers {"Brick","Air"} with
        /// offsets {0,100} against the same names with offsets {0,90} fail at the offset step.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (!(obj is OpLayeredStyleFingerprintBase))
                return false;

            OpLayeredStyleFingerprintBase tmpFingerPrint = obj as OpLayeredStyleFingerprintBase;

            // If either flag is set, the result depends only on whether both are set, and all
            // other fields are skipped.
            if (this.m_dependsOnInstance || tmpFingerPrint.m_dependsOnInstance)
            {
                if (this.m_dependsOnInstance && tmpFingerPrint.m_dependsOnInstance)
                    return true;
                else
                    return false;
            }

            if (this.OffsetLine != tmpFingerPrint.OffsetLine)
                return false;

            if (MaterialLayer.Length != tmpFingerPrint.MaterialLayer.Length)
            {
                return false;
            }
            else
            {
                bool allTheSame = true;
                for (int i = 0; i < MaterialLayer.Length; i++)
                {
                    // string.Equals compares ordinally, so names that differ only in case count as
                    // different layers.
                    if (!this.MaterialLayer[i].Equals(tmpFingerPrint.MaterialLayer[i]))
                    {
                        allTheSame = false;
                        break;
                    }
                }
                if (!allTheSame)
                {
                    return false;
                }
            }

            bool allOffsetSame = true;
            for (int i = 0; i < OffsetMaterialLayer.Length; i++)
            {
                if (this.OffsetMaterialLayer[i] != tmpFingerPrint.OffsetMaterialLayer[i])
                {
                    allOffsetSame = false;
                }
            }
            if (!allOffsetSame)
            {
                return false;
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Every instance-dependent fingerprint returns the same hash, true.GetHashCode(),
            // which is consistent with Equals treating them all as equal.
            if(this.m_dependsOnInstance)
            {
                return m_dependsOnInstance.GetHashCode();
            }
            int retHashCode = base.GetHashCode() ^ m_offsetline.GetHashCode();
            // Only the first layer name and the first offset are mixed in. Fingerprints that
            // differ only in later layers therefore share a hash, and Equals tells them apart.
            if (this.MaterialLayer.Length > 0)
                retHashCode = retHashCode ^ this.m_materialLayer[0].GetHashCode();
            if(this.OffsetMaterialLayer.Length > 0)
                retHashCode = retHashCode ^ this.m_offsetMaterialLayer[0].GetHashCode();
            return retHashCode;
        }

        public override string ToString()
        {
            string retStr = base.ToString();
            // Appends one line per layer, giving its material name and offset, after the base
            // text.
            for (int i = 0; i < m_materialLayer.Length; i++)
            {
                retStr += String.Format("{0} {1} {2}", System.Environment.NewLine, m_materialLayer[i], m_offsetMaterialLayer[i].ToString());
            }
            return retStr;
        }
    }
}
