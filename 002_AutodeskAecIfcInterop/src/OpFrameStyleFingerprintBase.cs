/*
 * Holds frame and stop/sash widths and depths, a rectangular-profile flag and a profile id, shared
 * by the door and window style fingerprints. Each subclass compares its own fields first and then
 * calls this Equals. This Equals checks that the profiles are compatible and the four dimensions
 * match, then defers to the style name and property-set comparison.
 */
using System;

namespace Autodesk.Aec.Ifc.Interop
{
    abstract class OpFrameStyleFingerprintBase : OpStyleFingerprintBase
    {
        private double m_frameWidth;	//distance along the window for the width of the frame
        private double m_frameDepth;	//distance perpendicular to the window for the depth of the frame
        private double m_stopSashWidth;	//distance along the window for the width of the stopSash and sash
        private double m_stopSashDepth;	//distance perpendicular to the window for the depth of the stopsash and sash

        bool m_isProfileRectangular;
        /// <summary>
        /// Stays -1 until a profile id is assigned; Equals reads it together with IsRectangular to
        /// decide whether the profile can be matched at all.
        /// </summary>
        int m_fwProfileId = -1;

        public OpFrameStyleFingerprintBase(string styleName) : base(styleName)
        {

        }

        public bool IsRectangular
        {
            get
            {
                return m_isProfileRectangular;
            }
            set
            {
                m_isProfileRectangular = value;
            }
        }

        public double FrameWidth
        {
            set
            {
                m_frameWidth = value;
            }
            get
            {
                return m_frameWidth;
            }
        }

        public double FrameDepth
        {
            set
            {
                m_frameDepth = value;
            }
            get
            {
                return m_frameDepth;
            }
        }

        public double StopSashWidth
        {
            set
            {
                m_stopSashWidth = value;
            }
            get
            {
                return m_stopSashWidth;
            }
        }

        public double StopSashDepth
        {
            set
            {
                m_stopSashDepth = value;
            }
            get
            {
                return m_stopSashDepth;
            }
        }

        public int FrameworkProfileId
        {
            get
            {
                return m_fwProfileId;
            }
            set
            {
                m_fwProfileId = value;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (!(obj is OpFrameStyleFingerprintBase))
                return false;
            OpFrameStyleFingerprintBase tmpFingerPrint = obj as OpFrameStyleFingerprintBase;

            // An argument with no profile id and a non-rectangular profile never matches anything,
            // so such styles are never treated as the same.
            if((tmpFingerPrint.FrameworkProfileId == -1) && (!tmpFingerPrint.IsRectangular))
                return false;

            if(tmpFingerPrint.IsRectangular != this.IsRectangular)
                return false;

            // Ids may differ only when both profiles are rectangular: rectangular ids 3 and 7 go
            // on to the dimension checks, while non-rectangular ids 3 and 7 return false.
            if(tmpFingerPrint.FrameworkProfileId != this.FrameworkProfileId)
            {
                if (!tmpFingerPrint.IsRectangular || !this.IsRectangular)
                    return false;
            }

            // The four dimensions must match exactly; no tolerance is applied.
            if (tmpFingerPrint.FrameWidth != this.FrameWidth)
                return false;

            if (tmpFingerPrint.FrameDepth != this.FrameDepth)
                return false;

            if (tmpFingerPrint.StopSashDepth != this.StopSashDepth)
                return false;

            if (tmpFingerPrint.StopSashWidth != this.StopSashWidth)
                return false;

            return base.Equals(obj);

        }

        public override int GetHashCode()
        {
            // The profile id and rectangular flag stay out of the hash because rectangular frames
            // with different ids can still compare equal.
            return base.GetHashCode() ^ m_frameWidth.GetHashCode() ^ m_frameDepth.GetHashCode() ^ m_stopSashDepth.GetHashCode() ^ m_frameWidth.GetHashCode();
        }
    }
}
