// Stand-in for AutoCAD's layouts and viewports (Autodesk.AutoCAD.DatabaseServices).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.PlottingServices;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class PlotSettings : DBObject
    {
        public string CurrentStyleSheet { get; internal set; }
    }

    public class Layout : PlotSettings
    {
        public string LayoutName { get; set; }

        public bool ModelType { get; internal set; }

        public ObjectId BlockTableRecordId { get; internal set; }

        // The viewports of the layout's block, in their order there: the paper space viewport
        // first, then the floating ones.
        public ObjectIdCollection GetViewports()
        {
            var viewports = new ObjectIdCollection();
            if (BlockTableRecordId.IsNull)
                return viewports;
            var block = (BlockTableRecord)Database.GetObjectInternal(BlockTableRecordId);
            foreach (var id in block)
                if (Database.GetObjectInternal(id) is Viewport)
                    viewports.Add(id);
            return viewports;
        }
    }

    public class LayoutManager
    {
        public static LayoutManager Current { get; } = new LayoutManager();

        private static Database Database => HostApplicationServices.WorkingDatabase;

        // The name of the current layout: the CTAB variable of the working drawing.
        public string CurrentLayout
        {
            get
            {
                object name;
                return Database.Variables.TryGetValue("CTAB", out name) ? name.ToString() : "Model";
            }
        }

        public ObjectId GetLayoutId(string name)
        {
            var layouts = (DBDictionary)Database.GetObjectInternal(Database.LayoutDictionaryId);
            return layouts.GetAt(name);
        }
    }

    // A viewport of a layout: its frame on the paper (centre, width, height) and the view it
    // shows (view centre and height in the view plane, target and direction).
    public class Viewport : Entity
    {
        public int Number { get; set; }

        public ObjectId VisualStyleId { get; set; }

        public Point3d CenterPoint { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public Point2d ViewCenter { get; set; }

        public double ViewHeight { get; set; }

        public Point3d ViewTarget { get; set; }

        public Vector3d ViewDirection { get; set; } = Vector3d.ZAxis;
    }

    public class PlotSettingsValidator
    {
        public static PlotSettingsValidator Current { get; } = new PlotSettingsValidator();

        // Sets the plot style table of the settings: one of the tables of the plot styles folder.
        public void SetCurrentStyleSheet(PlotSettings plotSettings, string plotStyleSheetName)
        {
            var tables = PlotConfigManager.ColorDependentPlotStyles.Cast<string>().Concat(PlotConfigManager.NamedPlotStyles.Cast<string>());
            if (!string.IsNullOrEmpty(plotStyleSheetName) && !tables.Contains(plotStyleSheetName, StringComparer.OrdinalIgnoreCase))
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "No plot style table " + plotStyleSheetName);
            plotSettings.CurrentStyleSheet = plotStyleSheetName;
        }
    }
}
