/*
 * Describes a window style by glass thickness, a wall-width adjustment flag and a window type, on
 * top of the frame fingerprint. Equals checks these three, then defers to the frame comparison and
 * finally to the style name and property sets.
 */
using Autodesk.Aec.Arch.DatabaseServices;
using System;

namespace Autodesk.Aec.Ifc.Interop
{
    class OpWindowStyleFingerprint : OpFrameStyleFingerprintBase
    {
        double m_glassThickness;
        bool m_adjustToWallWidth;
        WindowType m_windowType;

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

        public WindowType WindowType
        {
            get
            {
                return m_windowType;
            }
            set
            {
                m_windowType = value;
            }
        }

        public OpWindowStyleFingerprint(string styleName) : base(styleName)
        {

        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            // Requiring the exact type keeps a window from matching a door fingerprint that has
            // the same frame values.
            if (obj.GetType() != this.GetType())
                return false;
            OpWindowStyleFingerprint tmpFingerPrint = obj as OpWindowStyleFingerprint;
            if (tmpFingerPrint.m_adjustToWallWidth != this.AdjustToWallWidth)
                return false;

            // Glass thickness must match exactly, with no tolerance.
            if (tmpFingerPrint.GlassThickness != this.GlassThickness)
                return false;

            if (this.WindowType != tmpFingerPrint.WindowType)
                return false;

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Window type is left out of the hash, so windows that differ only in type share a
            // hash yet still compare unequal.
            return (this.m_glassThickness.GetHashCode() ^ this.m_adjustToWallWidth.GetHashCode() ^ base.GetHashCode());
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
