/*
 * Describes a door style by door thickness, glass thickness, a wall-width adjustment flag and a
 * door type, on top of the frame values checked by its base. Equals compares these four values
 * first. It then hands over to the frame comparison, which in turn ends at the style name and
 * property-set comparison, so two door styles match only when every level agrees.
 */
using System;
using Autodesk.Aec.Arch.DatabaseServices;

namespace Autodesk.Aec.Ifc.Interop
{
    class OpDoorStyleFingerprint : OpFrameStyleFingerprintBase
    {
        double m_doorThickness;
        double m_glassThickness;
        bool m_adjustToWallWidth;
        DoorType m_doorType;

        public bool AdjustToWallWidth
        {
            get
            {
                return m_adjustToWallWidth;
            }
            set
            {
                m_adjustToWallWidth = value;
            }
        }

        public double DoorThickness
        {
            get
            {
                return m_doorThickness;
            }
            set
            {
                m_doorThickness = value;
            }
        }

        public double GlassThickness
        {
            get
            {
                return m_glassThickness;
            }
            set
            {
                m_glassThickness = value;
            }
        }

        public DoorType DoorType
        {
            get
            {
                return m_doorType;
            }
            set
            {
                m_doorType = value;
            }
        }

        public OpDoorStyleFingerprint(string styleName) : base(styleName)
        {
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            // The exact runtime type check keeps a door fingerprint from matching a window
            // fingerprint that shares the frame base, even when the frame values are equal.
            if (obj.GetType() != this.GetType())
                return false;

            OpDoorStyleFingerprint tmpFingerPrint = obj as OpDoorStyleFingerprint;
            if (tmpFingerPrint.m_adjustToWallWidth != this.AdjustToWallWidth)
                return false;

            // Door and glass thickness must match exactly, with no tolerance, so 0.05 and
            // 0.0500001 count as different styles.
            if (tmpFingerPrint.DoorThickness != this.DoorThickness)
                return false;

            if (tmpFingerPrint.GlassThickness != this.GlassThickness)
                return false;

            if (this.DoorType != tmpFingerPrint.DoorType)
                return false;

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Door type is left out of the hash, so doors that differ only in type share a hash
            // but still compare unequal.
            return (this.m_doorThickness.GetHashCode() ^ this.GlassThickness.GetHashCode() ^ this.m_adjustToWallWidth.GetHashCode() ^ base.GetHashCode());
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
