/*
 * Forwards warnings, errors and exceptions about an operation object to AppLogger. The warning and
 * error methods turn the object into text with ToString, or use an empty string when it is null.
 * They then place that text before the message using a format string from the resources.
 */
using System;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Interop.res;

namespace Autodesk.Aec.Ifc.Interop
{
  public class OpLogger
  {
    /// <summary>
    /// Fallback format used when the resource string is null or empty. Placeholder 0 takes the
    /// object text and 1 the message, so object text "W1" and message "bad" give "W1:bad".
    /// </summary>
    private static string s_defaultWarningFormat = "{0}:{1}";
    private static string s_defaultErrorFormat = "{0}:{1}";
    private static string s_defaultExceptionFormat = "{0}:{1}";

    public static void LogAppWarning(OpObjectBase objOp, string strMsg)
    {
      string objGuid = objOp == null ? string.Empty : objOp.ToString();
      string strFormat = AecIfcInteropCommon.MSG_ERR_APP_WARNING;
      // An empty or missing resource string falls back to the default, not to formatting with an
      // empty pattern.
      if (String.IsNullOrEmpty(strFormat))
        strFormat = s_defaultWarningFormat;
      string strOut = String.Format(strFormat, objGuid, strMsg);
      AppLogger.LogWarning(strOut);
    }

    public static void LogAppError(OpObjectBase objOp, string strMsg)
    {
      string objGuid = objOp == null ? string.Empty : objOp.ToString();
      string strFormat = AecIfcInteropCommon.MSG_ERR_APP_ERROR;
      if (String.IsNullOrEmpty(strFormat))
        strFormat = s_defaultErrorFormat;

      string strOut = String.Format(strFormat, objGuid, strMsg);
      AppLogger.LogError(strOut);
    }

    public static void LogAppException(OpObjectBase objOp, Exception ex)
    {
      LogAppException(objOp, ex, LogSeverity.SeverityLevel.ERROR);
    }

    public static void LogAppException(OpObjectBase objOp, Exception ex, LogSeverity.SeverityLevel severity)
    {
        string strGuid = objOp == null ? string.Empty : objOp.ToString();
        string strFormat = AecIfcInteropCommon.MSG_ERR_APP_EXCEPTION;
        if (String.IsNullOrEmpty(strFormat))
            strFormat = s_defaultExceptionFormat;
        AppLogger.LogException(ex, severity);
    }

    public static void LogAppDebug(OpObjectBase objOp, string strMsg)
    {
    }
  }
}
