// Stand-in for the IFC framework's common helpers (Autodesk.Aec.Ifc.Common): custom property set
// names, an incrementing name, angle math, the progress-report contract and the names that the
// plug-in aliases (UnitConverter, AecIfcSchemaDefinitions).
using System;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Aec.Ifc.Common
{
    public static class Globals
    {
        public const string CustomPsetPrefix = "AecIfc_";

        /// A property set of the user's own, not one of the standard Pset_/Qto_ sets of IFC.
        public static bool IsCustomPset(string name)
        {
            return !string.IsNullOrEmpty(name) && !name.StartsWith("Pset_", StringComparison.OrdinalIgnoreCase)
                && !name.StartsWith("Qto_", StringComparison.OrdinalIgnoreCase);
        }

        public static string GetDefaultCustomPsetName(string name) { return CustomPsetPrefix + name; }
    }

    /// A base text followed by a counter that ++ steps from its start up to its maximum ("name", "name2", ...).
    public class IncrementingString
    {
        public enum enFormatStyle { IntOnly, Seperator }

        private readonly string m_base;
        private readonly enFormatStyle m_style;
        private readonly uint m_max;
        private uint m_value;

        public IncrementingString(string baseText) : this(baseText, enFormatStyle.IntOnly, 1, uint.MaxValue) { }

        public IncrementingString(string baseText, enFormatStyle style, int start, uint max)
        {
            m_base = baseText ?? string.Empty;
            m_style = style;
            m_value = (uint)Math.Max(start, 0);
            m_max = max;
        }

        public uint Value { get { return m_value; } }

        public static IncrementingString operator ++(IncrementingString s)
        {
            var next = new IncrementingString(s.m_base, s.m_style, (int)s.m_value, s.m_max);
            if (next.m_value < next.m_max)
                next.m_value++;
            return next;
        }

        /// "Level (2)" with a separator, "Swap2" without (the first of those is the text alone).
        public override string ToString()
        {
            if (m_style == enFormatStyle.Seperator)
                return string.Format("{0} ({1})", m_base, m_value);
            return m_value <= 1 ? m_base : m_base + m_value;
        }
    }

    public static class MathConstants
    {
        /// Angle of the direction from one point to the other, in [0, 2π).
        public static double GetAngle(Point2d from, Point2d to)
        {
            double angle = Math.Atan2(to.Y - from.Y, to.X - from.X);
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        /// Angle of the direction from one point to the other, measured around the given normal.
        public static double GetAngle(Point3d from, Point3d to, Vector3d normal)
        {
            Vector3d direction = to - from;
            Vector3d refX = normal.GetPerpendicularVector();
            return refX.GetAngleTo(direction, normal);
        }
    }

    /// Reports the progress of a long operation.
    public interface IProgressReport
    {
    }

    /// Unit conversions of the framework (aliased by the property definitions).
    public static class UnitConverter
    {
    }

    /// Names of the IFC schemas that the framework knows (aliased by the dialog-less export).
    public static class AecIfcSchemaDefinitions
    {
    }
}
