/*
 * Declares sequential-layout structs passed by value to a COM export call, so field order here
 * fixes the unmanaged memory layout.
 */
using System.Runtime.InteropServices;

namespace Autodesk.AutoCAD.AcImpressionUI.ImpressionTypeLib
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Point3d
    {
        public double X;
        public double Y;
        public double Z;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ExportOptions2
    {
        public string styleName;
        public string drawingSpace;
        public string PlotSetting;
        public string fileName;
        public string searchPath;

        /// <summary>
        /// Marshaled inline as exactly two Point3d values rather than as a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Point3d[] ClipPoints;
    }
}
