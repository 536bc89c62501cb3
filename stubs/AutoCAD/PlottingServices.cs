// Stand-in for AutoCAD's plot configuration (Autodesk.AutoCAD.PlottingServices): the plot style
// tables are the .ctb and .stb files of the plot styles folder. That folder is the one that the
// environment variable ACAD_PLOTSTYLES names, else "Plot Styles" beside the working drawing.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.PlottingServices
{
    public static class PlotConfigManager
    {
        public static StringCollection ColorDependentPlotStyles => GetPlotStyles("*.ctb");

        public static StringCollection NamedPlotStyles => GetPlotStyles("*.stb");

        private static StringCollection GetPlotStyles(string pattern)
        {
            var folder = Environment.GetEnvironmentVariable("ACAD_PLOTSTYLES");
            var drawing = HostApplicationServices.WorkingDatabase?.Filename;
            if (string.IsNullOrEmpty(folder) && drawing != null)
                folder = Path.Combine(Path.GetDirectoryName(drawing), "Plot Styles");

            var styles = new StringCollection();
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                styles.AddRange(Directory.GetFiles(folder, pattern).Select(Path.GetFileName).OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToArray());
            return styles;
        }
    }
}
