// Stand-in for AutoCAD's internal utilities (Autodesk.AutoCAD.Internal): the session's
// "more hide warning" flags and the visual style of the current viewport.
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Internal
{
    public static class Utils
    {
        private static readonly Dictionary<uint, bool> s_moreHideWarningDialogs = new Dictionary<uint, bool>();

        public static bool GetMoreHideWarningDialogs(uint type)
        {
            bool value;
            return s_moreHideWarningDialogs.TryGetValue(type, out value) && value;
        }

        public static void SetMoreHideWarningDialogs(uint type, bool value)
        {
            s_moreHideWarningDialogs[type] = value;
        }

        // The visual style of the viewport that CVPORT names in the working drawing.
        public static ObjectId GetCurrentViewportVisualStyleId()
        {
            var number = System.Convert.ToInt32(Application.GetSystemVariable("CVPORT"));
            var port = HostApplicationServices.WorkingDatabase.Objects.OfType<Viewport>().FirstOrDefault(vp => vp.Number == number);
            return port == null ? ObjectId.Null : port.VisualStyleId;
        }
    }
}
