using System;

using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.FrameWork;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Helpers of the ATF import: how the imported objects are named in the ATF log, and the log of
    /// the objects translated from the ATF cache or falling back to the IFC framework (QUALENIX)
    /// </summary>
    internal static class OpAtfUtils
    {
        /// <summary>
        /// IFC type, step id and name of a node of the ATF cache
        /// </summary>
        public static string ObjectAsString(AecIfcCacheNode node)
        {
            if (node == null)
                return "null";
            return String.Format("{0} #{1} '{2}'", node.IfcType, node.StepId, node.Name);
        }

        /// <summary>
        /// IFC class, IFC line and name of an IFC object
        /// </summary>
        public static string ObjectAsString(FwObjectBase fwObject)
        {
            if (fwObject == null)
                return "null";
            return String.Format("{0} #{1} '{2}'", fwObject.GetOdIfcClassName(), fwObject.GetOdIfcLineNumber(), fwObject.Name);
        }

        public static void LogSuccessAtfTranslation(AecIfcCacheNode node)
        {
            AecAtfLogger.LogMessage($"  Object translated from ATF. Object:'({ObjectAsString(node)})'");
        }

        public static void LogSuccessAtfTranslation(FwObjectBase fwObject)
        {
            AecAtfLogger.LogMessage($"  Object translated from ATF. Object:'({ObjectAsString(fwObject)})'");
        }

        public static void LogQUALENIXFallback(string reason, AecIfcCacheNode node)
        {
            AecAtfLogger.LogWarning($"  {reason}. Falling back to QUALENIX. Object:'({ObjectAsString(node)})'");
        }

        public static void LogQUALENIXFallback(string reason, FwObjectBase fwObject)
        {
            AecAtfLogger.LogWarning($"  {reason}. Falling back to QUALENIX. Object:'({ObjectAsString(fwObject)})'");
        }
    }
}
