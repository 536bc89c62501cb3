using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.Ifc.Interop.CacheManagement;

namespace Autodesk.Aec.Ifc.Interop
{
    public class OpKeyStyleExportWindow : OpKeyStyleExportBase
    {
        private double m_overallWidth;
        private double m_overallHeight;
        private double m_openingPercentage;
        private bool m_isMirrored;

        // Access methods...
        //

        /// <summary>
        /// Overall width of a Window table part.
        /// </summary>
        public double OverallWidth
        {
            get { return m_overallWidth; }
        }

        /// <summary>
        /// Height of a Window table part.
        /// </summary>
        public double OverallHeight
        {
            get { return m_overallHeight; }
        }

        /// <summary>
        /// Total area of openings in window.
        /// </summary>
        public double OpeningPercentage
        {
            get { return m_openingPercentage; }
        }

        /// <summary>
        /// Check if the window is right/left mirrowed by its flip state.
        /// </summary>
        public bool IsMirrored
        {
            get { return m_isMirrored; }
        }

        // Constructor:
        //
        public OpKeyStyleExportWindow(
            ObjectId styleId,
            double overallWidth,
            double overallHeight,
            double openingPercentage,
            bool isMirrored
        )
        :
            // Call the constructor of the OpKeyStyleExportBase base class...
            base(styleId)
        {

            // Set attributes....
            //
            m_overallWidth = overallWidth;
            m_overallHeight = overallHeight;
            m_openingPercentage = openingPercentage;
            m_isMirrored = isMirrored;
        }

        // Determine whether two instances are the same instance.
        //
        public override bool Equals(System.Object obj)
        {
            // If this and obj do not refer to the same type, then they are not equal:
            //
            if (!(base.Equals(obj)))
            {
                return false;
            }

            // Cast obj to an OpKeyStyleExportWindow:
            //
            OpKeyStyleExportWindow y = (OpKeyStyleExportWindow)obj;

            // Return true if the fields match:
            if (!(Object.Equals(this.StyleId, y.StyleId)))
            {
                return false;
            }
            if (!(this.OverallWidth.Equals(y.OverallWidth)))
            {
                return false;
            }
            if (!(this.OverallHeight.Equals(y.OverallHeight)))
            {
                return false;
            }
            if (!(this.OpeningPercentage.Equals(y.OpeningPercentage)))
            {
                return false;
            }
            if (!(this.IsMirrored.Equals(y.IsMirrored)))
            {
                return false;
            }
            return true;
        }

        // Determine whether two instances are the same instance.
        //
        public static bool operator ==(OpKeyStyleExportWindow o1, OpKeyStyleExportWindow o2)
        {
            if ((Object)o1 == null)
            {
                return (Object)o2 == null;
            }

            return o1.Equals(o2);
        }

        // Determine whether two instances are NOT the same instance.
        //
        public static bool operator !=(OpKeyStyleExportWindow o1, OpKeyStyleExportWindow o2)
        {
            return !(o1 == o2);
        }

        // Return a hash code we will use for when used in a data dictionary. Items
        // with the same hash code should be considered "equal".
        //
        public override int GetHashCode()
        {
            return base.GetHashCode() ^ this.OverallWidth.GetHashCode() ^ this.OverallHeight.GetHashCode() ^ this.OpeningPercentage.GetHashCode() ^ this.IsMirrored.GetHashCode();
        }

        // Provide a display string that we can use to identify this object.
        //
        public override string ToString()
        {
            return String.Format("{0} {1} {2} {3} {4}", base.ToString(), this.OverallWidth.ToString(), this.OverallHeight.ToString(), this.OpeningPercentage.ToString(), this.IsMirrored.ToString());
        }
    }
}
