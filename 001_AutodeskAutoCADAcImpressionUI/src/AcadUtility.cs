using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsSystem;
using Autodesk.AutoCAD.PlottingServices;
using Autodesk.AutoCAD.Ribbon;
using Autodesk.AutoCAD.Windows;
using Autodesk.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Exception = Autodesk.AutoCAD.Runtime.Exception;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using View = Autodesk.AutoCAD.GraphicsSystem.View;


namespace Autodesk.AutoCAD.AcImpressionUI
{
    //Provides utility routines to access to AutoCAD.
    static class AcadUtility
    {
        #region Layout utility routines.

        //Provides callback for OpenLayout routines.

        public delegate void OpenLayoutHandler(Layout layout);

        //Gets the specified plot style table of specified layout from the drawing.

        public static string GetPlotStyleTable(string layoutName)
        {
            if (string.IsNullOrEmpty(layoutName))
                return null;

            var layoutId = LayoutManager.Current.GetLayoutId(layoutName);
            return GetPlotStyleTable(layoutId);
        }

        //Gets the specified plot style table of specified layout from the drawing.

        public static string GetPlotStyleTable(ObjectId layoutId)
        {
            if (layoutId.IsNull)
                return null;

            //Access the database.

            var db = WorkingDatabase;
            var trans = db.TransactionManager.StartTransaction();
            Layout layout = null;
            string styleTable = null;

            try
            {
                //The layout to be accessed.

                layout = (Layout)trans.GetObject(layoutId, OpenMode.ForRead);

                //Access the plot style table of the layout.

                if (layout != null)
                    styleTable = layout.CurrentStyleSheet;
                // Any exception is swallowed and the transaction is disposed without commit, so
                // the method returns null.
                trans.Commit();
            }
            catch
            {
            }
            finally
            {
                trans.Dispose();
            }

            return styleTable;
        }

        //Opens the specified layout in the drawing with specified mode and handler.

        public static void OpenLayout(string layoutName, OpenMode mode, OpenLayoutHandler handler)
        {
            if (string.IsNullOrEmpty(layoutName))
                return;

            var layoutId = LayoutManager.Current.GetLayoutId(layoutName);
            OpenLayout(layoutId, mode, handler);
        }

        //Opens the specified layout in the drawing with specified mode and handler.

        public static void OpenLayout(ObjectId layoutId, OpenMode mode, OpenLayoutHandler handler)
        {
            if (layoutId.IsNull)
                return;

            //Access the database.
            var db = WorkingDatabase;
            var trans = db.TransactionManager.StartTransaction();
            Layout layout = null;

            try
            {
                //Open the layout.

                layout = (Layout)trans.GetObject(layoutId, mode);

                //Call the handler if necessary.
                if (handler != null)
                    handler(layout);
                // The handler runs inside the transaction; if it throws, its changes are not
                // committed and the caller gets no signal.
                trans.Commit();
            }
            catch
            {
            }
            finally
            {
                trans.Dispose();
            }
        }

        //Gets the name of the layout in the drawing.

        public static string GetLayoutName(ObjectId layoutId)
        {
            string layoutName = null;

            //Read the layout name.

            OpenLayout(layoutId, OpenMode.ForRead, delegate (Layout layout)
            {
                // This runs only if the layout opened, so the name stays null on failure.
                layoutName = layout.LayoutName;
            });

            return layoutName;
        }

        //Saves the working database into the file with the given file name that must be full path if it isn't located in the current directory.

        public static void SaveWorkingDatabase(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return;

            //Access the database.

            var db = WorkingDatabase;

            //A document should be locked.

            using (ActiveDocument.LockDocument())
                db.SaveAs(fileName, false, DwgVersion.Current, null);
        }

        //Modifys and sets data to extension dictionary of the specified object.

        public static void SetDataToExtensionDictionary(ObjectId id, string recordName, TypedValue value)
        {
            //Verify id,recordName,and value.

            if (id == ObjectId.Null || string.IsNullOrEmpty(recordName) || value.TypeCode == -9999)
                return;

            //Access the database and start a transaction.

            var db = WorkingDatabase;
            DBObject obj = null;
            var trans = db.TransactionManager.StartTransaction();

            //Document is locked before adding an DBObject to database.

            DocumentLock documentLock = null;

            try
            {
                // The document is locked before the object is opened for write. The finally block
                // releases the lock even on the early return below.
                documentLock = ActiveDocument.LockDocument();

                //Open the object in write mode.

                obj = trans.GetObject(id, OpenMode.ForWrite);
                if (obj == null)
                    return;

                //Create extension dictionary for the object if it doesn't exist.

                if (obj.ExtensionDictionary == ObjectId.Null)
                    obj.CreateExtensionDictionary();

                //Open the extension dictionary of the object in write mode.

                var extensionDictionary = (DBDictionary)trans.GetObject(obj.ExtensionDictionary, OpenMode.ForWrite);

                //Create new record and add into the extension dictionary.

                var record = new Xrecord();
                // The record holds exactly one value, and the reader returns only the first
                // element. SetAt replaces any existing entry with the same name.
                record.Data = new ResultBuffer(new TypedValue[] {value});
                record.MergeStyle = DuplicateRecordCloning.Replace;
                extensionDictionary.SetAt(recordName, record);

                //Add it to transaction.

                trans.AddNewlyCreatedDBObject(record, true);
                trans.Commit();
            }
            catch
            {
            }
            finally
            {
                if (documentLock != null)
                    documentLock.Dispose();
                trans.Dispose();
            }
        }

        //Gets the instance of required data from extension dictionary of the specified object.

        public static TypedValue GetDataFromExtensionDictionary(ObjectId id, string recordName)
        {
            //Verfy the id and recordName.

            var value = new TypedValue(-9999, new object());
            if (id == ObjectId.Null || string.IsNullOrEmpty(recordName))
                return value;

            //Access the database and start a transaction.

            var db = WorkingDatabase;
            DBObject obj = null;
            var trans = db.TransactionManager.StartTransaction();

            try
            {
                //Open the object in read mode.

                obj = trans.GetObject(id, OpenMode.ForRead);

                //Verify if the object has an extension dictionary.

                if (obj.ExtensionDictionary == ObjectId.Null)
                    return value;

                //Open the extension dictionary of the object in read mode.

                var extensionDictionary = (DBDictionary)trans.GetObject(obj.ExtensionDictionary, OpenMode.ForRead);
                if (extensionDictionary == null)
                    return value;

                //Verify if the extension dictionary contains an entry with the name specified as an argument.

                var entryID = extensionDictionary.GetAt(recordName);
                if (entryID == ObjectId.Null)
                    return value;

                //Open the extension dictionary value found.

                var stockInfo = (Xrecord)trans.GetObject(entryID, OpenMode.ForRead);
                // If the record has no data, the exception is swallowed and the marker value is
                // returned.
                value = stockInfo.Data.AsArray()[0];
                trans.Commit();
            }
            catch
            {
            }
            finally
            {
                trans.Dispose();
            }

            return value;
        }

        #endregion


        #region A series of AutoCAD-oriented utility routines.


        //Gets the document.

        public static Document ActiveDocument
        {
            get { return Application.DocumentManager.MdiActiveDocument; }
        }

        //Gets the current layout name.

        public static string CurrentLayoutName => LayoutManager.Current.CurrentLayout;

        //Gets the working database.

        public static Database WorkingDatabase
        {
            get
            {
                var db = HostApplicationServices.WorkingDatabase;
                return db;
            }
        }

        //Gets the id of current layout.

        public static ObjectId CurrentLayoutId => GetLayoutId(CurrentLayoutName);

        //Gets editor object.

        public static Editor ActiveEditor => Application.DocumentManager.MdiActiveDocument.Editor;

        //Gets current display size of document.

        public static Size CurrentDisplaySize => ActiveDocument.GraphicsManager.DisplaySize;

        //Sets style sheet of specified layout.

        public static void SetCurrentStyleSheet(string layoutName, string fileName)
        {
            if (string.IsNullOrEmpty(layoutName))
                return;
            // The layout is opened for write because the validator changes its plot settings.
            OpenLayout(layoutName, OpenMode.ForWrite, delegate (Layout layout)
            {
                PlotSettingsValidator.Current.SetCurrentStyleSheet(layout, fileName);
            });
        }

        //Gets all layouts in the working database.

        public static ObjectIdCollection GetAllLayouts()
        {
            //Create a object collection to store all layouts.

            var collection = new ObjectIdCollection();

            //Access the database.

            var db = WorkingDatabase;
            var trans = db.TransactionManager.StartTransaction();

            try
            {
                //Access the layout dictionary of the working database.

                var dictionary = (DBDictionary)trans.GetObject(db.LayoutDictionaryId, OpenMode.ForRead);
                if (dictionary != null)
                    //Enumerate all enttries of the dictionary.
                    foreach (var entry in dictionary)
                        //Check if it isn't the model layout of the database 
                        if (!entry.Key.Equals("Model", StringComparison.OrdinalIgnoreCase))
                        {
                            var layoutId = entry.Value;
                            if (!layoutId.IsNull)
                                collection.Add(layoutId);
                        }
                trans.Commit();
            }
            catch
            {
            }
            finally
            {
                trans.Dispose();
            }

            return collection;
        }

        //Gets the object ID of specified layout with specified name.

        public static ObjectId GetLayoutId(string name)
        {
            //Specify the default object id.

            var id = ObjectId.Null;

            //Access the database.

            var db = WorkingDatabase;
            var trans = db.TransactionManager.StartTransaction();

            try
            {
                //Open the layout dictionary in that active document and check if contains the required layout.

                var dictionary = (DBDictionary)trans.GetObject(db.LayoutDictionaryId, OpenMode.ForRead);
                if (dictionary != null)
                    //Enumerate all entries in the dictionary.
                    foreach (var entry in dictionary)
                        //Check if matches the required layout name.
                        if (entry.Key.Equals(name, StringComparison.OrdinalIgnoreCase))
                            id = entry.Value;
                trans.Commit();
            }
            catch
            {
            }
            finally
            {
                trans.Dispose();
            }

            return id;
        }

        //Gets an array that contains all plot style table in the application folder.

        public static string[] GetAllPlotStyleTables()
        {
            string[] styles = null;

            var stringCollection = PlotConfigManager.ColorDependentPlotStyles;
            // Null, not an empty array, is returned when no tables are found.
            if (stringCollection != null && stringCollection.Count > 0)
            {
                styles = new string[stringCollection.Count];
                PlotConfigManager.ColorDependentPlotStyles.CopyTo(styles, 0);
            }

            return styles;
        }

        //Gets an array that contains all named plot style in the application folder.

        public static string[] GetAllNamedPlotStyles()
        {
            string[] styles = null;

            var stringCollection = PlotConfigManager.NamedPlotStyles;
            // Null, not an empty array, is returned when no named styles are found.
            if (stringCollection != null && stringCollection.Count > 0)
            {
                styles = new string[stringCollection.Count];
                PlotConfigManager.NamedPlotStyles.CopyTo(styles, 0);
            }

            return styles;
        }

        //Invokes the specified form in a modal state.

        public static DialogResult ShowModalDialog(Form formToShow)
        {
            // A null or disposed form yields Cancel without showing anything.
            if (formToShow == null || formToShow.IsDisposed)
                return DialogResult.Cancel;

            //Show the form in a modal state.

            return Application.ShowModalDialog(formToShow);
        }

        //Updates the views of the current document.

        public static void UpdateScreen()
        {
            Application.UpdateScreen();
        }

        //Gets a Boolean value that indicates whether more hide warning is requested.

        public static bool GetMoreHideWarningDialogs(uint type)
        {
            return Internal.Utils.GetMoreHideWarningDialogs(type);
        }

        //Set the specified type of "more hide warning" hidden.

        public static void SetMoreHideWarningDialogs(uint type, bool value)
        {
            Internal.Utils.SetMoreHideWarningDialogs(type, value);
        }

        //Gets the matrix that represents the transformation from the world space into the view port space (device space).

        public static Matrix3d GetCurrentWorldToDeviceMatrix()
        {
            //Create a view to wrap the current viewport.

            var view = new View();
            var manager = ActiveDocument.GraphicsManager;
            var device = manager.CreateAutoCADOffScreenDevice();
            // The off-screen device is sized to the display so the matrix maps to on-screen
            // pixels. Update must run before the matrix is read.
            device.OnSize(manager.DisplaySize);
            var viewportNumber = GetCurrentViewportNumber();
            manager.SetViewFromViewport(view, viewportNumber);

            //Add the view into the device.

            device.Add(view);
            device.Update();
            var result = view.WorldToDeviceMatrix;
            device.EraseAll();

            view.Dispose();
            device.Dispose();

            return result;
        }

        //Gets the display window information of the current viewport.

        public static Point3d[] GetDispalyWindowInfo()
        {
            var result = new Point3d[2];

            //Access the views of the drawing.

            var view = new View();
            var manager = ActiveDocument.GraphicsManager;
            manager.SetViewFromViewport(view, GetCurrentViewportNumber());

            //Calculate the direction of current view.

            var target = view.Target;
            var position = view.Position;
            var vector = target - position;
            var viewDir = vector.GetNormal();

            //Calculate the right direction and up direction of current view.

            var view_up = view.UpVector;
            var up = view_up.GetNormal();
            // The direction from eye to target crossed with up gives the screen-right vector. For
            // example, a view direction of (0, 0, -1) with up (0, 1, 0) gives (1, 0, 0).
            var left_right = viewDir.CrossProduct(up);
            var normalized_left_right = left_right.GetNormal();
            var normalized_up = up;
            var normalized_left_right_dir = normalized_left_right;
            var view_height = view.FieldHeight;
            var view_width = view.FieldWidth;
            view.Dispose();

            // Half the field width along the right vector plus half the height along the up vector
            // reaches from the target to a corner. For example, target (0, 0, 0) with width 40,
            // height 20, right (1, 0, 0) and up (0, 1, 0) gives corners (-20, -10, 0) and (20, 10,
            // 0).
            var dir = 0.5 * (view_width * normalized_left_right_dir + view_height * normalized_up);
            result[0] = target - dir;
            result[1] = target + dir;

            return result;
        }

        //Gets the select window area of the current viewport.

        public static Point3d[] GetSelectWindowInfo()
        {
            // The ribbon stays disabled while the user picks points. Every return path re-enables
            // it.
            if (RibbonControl != null)
                RibbonControl.IsEnabled = false;

            var editor = ActiveEditor;

            //Access transformation info from UCS to WCS.

            var transfMat = editor.CurrentUserCoordinateSystem;

            //Make users select specified region in current UCS.

            PromptPointOptions options;
            PromptPointResult point_res;

            options = new PromptPointOptions(StringTable.SelectWindowString1);
            point_res = editor.GetPoint(options);
            if (point_res.Status != PromptStatus.OK)
            {
                if (RibbonControl != null)
                    RibbonControl.IsEnabled = true;

                return null;
            }

            var point1 = point_res.Value;
            // Picked points are in the current UCS and are converted to WCS before any device
            // mapping.
            var wcsPoint1 = point1.TransformBy(transfMat);

            // The first point is the base of the rubber-band box for the second pick.
            var options2 = new PromptCornerOptions(StringTable.SelectWindowString2, point_res.Value);
            point_res = editor.GetCorner(options2);
            if (point_res.Status != PromptStatus.OK)
            {
                if (RibbonControl != null)
                    RibbonControl.IsEnabled = true;
                return null;
            }

            //Get points in coordinate of WCS.

            var point2 = point_res.Value;
            var wcsPoint2 = point2.TransformBy(transfMat);
            editor.WriteMessage("\n");

            //Get a matrix to transform points from world to device.

            var world2Device = GetCurrentWorldToDeviceMatrix();
            // The inverse maps the adjusted device corners back to world coordinates.
            var device2World = world2Device.Inverse();

            //Get points in coordinate of device from WCS.

            var dvcPoint1 = wcsPoint1.TransformBy(world2Device);
            var dvcPoint2 = wcsPoint2.TransformBy(world2Device);

            //Adjust the selected points to get legal points.

            var maxX = Math.Max(dvcPoint1.X, dvcPoint2.X);
            // Device Y runs opposite to the names here: the first point takes the smaller device X
            // with the larger device Y, the second the larger X with the smaller Y, so the pair is
            // the same whichever way the user dragged. For example, device points (300, 50) and
            // (100, 200) become (100, 200) and (300, 50). Z is set to 0, so depth from the picked
            // points is dropped.
            var minY = Math.Max(dvcPoint1.Y, dvcPoint2.Y);
            var minX = Math.Min(dvcPoint1.X, dvcPoint2.X);
            var maxY = Math.Min(dvcPoint1.Y, dvcPoint2.Y);
            var tempPoint1 = new Point3d(minX, minY, 0);
            var tempPoint2 = new Point3d(maxX, maxY, 0);

            //Get points in coordinate of WCS from device.

            var result1 = tempPoint1.TransformBy(device2World);
            var result2 = tempPoint2.TransformBy(device2World);
            if (RibbonControl != null)
                RibbonControl.IsEnabled = true;
            return new[] {result1, result2};
        }

        #endregion


        #region //Gets the preview of specified viewport in layout.

        private static RibbonControl RibbonControl
        {
            get
            {
                // Null when the ribbon palette set has not been created; callers check for null
                // before use.
                if (RibbonServices.RibbonPaletteSet == null)
                    return null;

                return RibbonServices.RibbonPaletteSet.RibbonControl;
            }
        }

        //Gets the preview of specified viewport in layout.

        public static Bitmap GetViewPreview(ObjectId layoutId, Size deviceSize, Point3d[] clipPoints, ViewHandler handler,
            out Color backgroundColor)
        {
            if (clipPoints == null)
            {
                backgroundColor = Color.Black;
                return null;
            }

            // An empty rectangle makes the private overload derive the rectangle from the clip
            // points.
            return GetViewPreview(layoutId, deviceSize, Rectangle.Empty, clipPoints, handler, out backgroundColor);
        }

        //Gets the preview of specified viewport in layout.

        public static Bitmap GetViewPreview(ObjectId layoutId, Size deviceSize, Rectangle renderRectangle,
            ViewHandler handler, out Color backgroundColor)
        {
            return GetViewPreview(layoutId, deviceSize, renderRectangle, null, handler, out backgroundColor);
        }

        //Provides callback handlers.

        public delegate void ViewHandler(View view);

        //Gets the preview of specified viewport in layout.

        private static Bitmap GetViewPreview(ObjectId layoutId, Size deviceSize, Rectangle renderRectangle,
            Point3d[] clipPoints, ViewHandler handler, out Color backgroundColor)
        {
            //Verify the layout object id.

            if (layoutId.IsNull)
            {
                backgroundColor = Color.Black;
                return null;
            }

            //Access the docment.

            var db = layoutId.Database;
            var doc = Application.DocumentManager.GetDocument(db);
            var editor = doc.Editor; //Only set a reference.

            var manager = doc.GraphicsManager;

            //Configure the off-screen device.

            var device = manager.CreateAutoCADOffScreenDevice();
            // The out value is set before the try block, so it holds the device's color even when
            // rendering fails and null is returned.
            backgroundColor = device.BackgroundColor;
            device.OnSize(deviceSize);

            //A model is added to a device to support flat shading.

            var model = manager.CreateAutoCADModel();

            //Save the views added to the device.

            var viewCollection = new List<View>();

            //Start to access the database.

            var trans = db.TransactionManager.StartTransaction();
            Bitmap bitmap = null;

            try
            {
                var layout = (Layout)trans.GetObject(layoutId, OpenMode.ForRead);
                // Model layout: one view built from the current viewport and its visual style.
                if (layout.ModelType)
                {
                    var view = new View();
                    var currentViewportNumber = GetCurrentViewportNumber();
                    manager.SetViewFromViewport(view, currentViewportNumber);

                    view.VisualStyleId = Internal.Utils.GetCurrentViewportVisualStyleId();

                    BlockTableRecord blockTableRecord = null;
                    blockTableRecord = (BlockTableRecord)trans.GetObject(layout.BlockTableRecordId, OpenMode.ForRead);
                    view.Add(blockTableRecord, model);

                    viewCollection.Add(view);
                    device.Add(view);

                    //Handle the optional step to configure view.

                    if (handler != null)
                    {
                        handler(view);
                        // The handler runs first so the clip rectangle is measured with the view
                        // as the handler left it. The clip points are converted only when a
                        // handler is given; otherwise the rectangle stays empty and no bitmap is
                        // made.
                        if (renderRectangle.IsEmpty && clipPoints != null)
                            renderRectangle = GetScreenRect(clipPoints[0], clipPoints[1], view);
                    }
                }
                else
                {
                    //Get the object IDs of all viewports associated with the layout.

                    var objIdCltn = layout.GetViewports();
                    if (objIdCltn != null && objIdCltn.Count > 0)
                    {
                        View topView = null;

                        //Enumerate all viewports to display them in renderRectangle.

                        for (var index = 0; index < objIdCltn.Count; index++)
                        {
                            var id = objIdCltn[index];
                            var port = (Viewport)trans.GetObject(id, OpenMode.ForRead);
                            // Entries with a number below 1 are skipped and get no view.
                            if (port.Number < 1)
                                continue;
                            var view = new View();
                            manager.SetViewFromViewport(view, port.Number);
                            view.VisualStyleId = port.VisualStyleId;

                            // Only entry 0 sets topView and shows the layout's own block; every
                            // later entry is positioned through topView's matrix. Entry 0 must
                            // therefore be set up before any other viewport is placed.
                            if (index == 0)
                            {
                                BlockTableRecord blockTableRecord = null;
                                blockTableRecord =
                                    (BlockTableRecord)trans.GetObject(layout.BlockTableRecordId, OpenMode.ForRead);
                                view.Add(blockTableRecord, model);
                                topView = view;
                                device.Add(topView);

                                if (handler != null)
                                {
                                    handler(view);
                                    if (renderRectangle.IsEmpty && clipPoints != null)
                                        renderRectangle = GetScreenRect(clipPoints[0], clipPoints[1], view);
                                }
                            }
                            else
                            {
                                // Viewports after the first show model space, so they take the
                                // block of the "Model" layout rather than this layout's block.
                                var modelLayoutId = LayoutManager.Current.GetLayoutId("Model");
                                var modelLayout = (Layout)trans.GetObject(modelLayoutId, OpenMode.ForRead);
                                BlockTableRecord blockTableRecord = null;
                                blockTableRecord =
                                    (BlockTableRecord)trans.GetObject(modelLayout.BlockTableRecordId, OpenMode.ForRead);

                                // The viewport's paper-space extents become the view's screen
                                // rectangle. For example, center (5, 5) with width 4 and height 2
                                // gives leftTop (3, 6) and rightBottom (7, 4).
                                var leftTop = new Point3d(port.CenterPoint.X - port.Width / 2,
                                    port.CenterPoint.Y + port.Height / 2, 0);
                                var rightBottom = new Point3d(port.CenterPoint.X + port.Width / 2,
                                    port.CenterPoint.Y - port.Height / 2, 0);
                                view.Viewport = GetScreenRect(leftTop, rightBottom, topView);
                                view.Add(blockTableRecord, model);
                                device.Add(view);
                            }

                            viewCollection.Add(view);
                        }
                    }
                }

                //Use the default renderer of the device.

                device.DeviceRenderType = RendererType.Default;

                // A bitmap is made only for a rectangle with positive width and height; otherwise
                // null is returned.
                if (renderRectangle.Size.Width > 0 && renderRectangle.Size.Height > 0)
                {
                    //Get the snap shot of whole off screen device.

                    var snap = device.GetSnapshot(new Rectangle(0, 0, deviceSize.Width, deviceSize.Height));

                    //Create the bitmap wrapping the off screen device.

                    bitmap = new Bitmap(renderRectangle.Size.Width, renderRectangle.Size.Height);
                    var g = Graphics.FromImage(bitmap);

                    //Bit block transfer from the snap.

                    g.DrawImage(snap, new Point(-renderRectangle.X, -renderRectangle.Y));
                    snap.Dispose();
                    g.Dispose();
                }
                trans.Commit();
            }
            catch
            {
            }
            finally
            {
                //Erase all primitives and views created in this routine from the device.

                foreach (var view in viewCollection)
                {
                    // Views are emptied and removed from the device before being disposed. The
                    // model and device are disposed only after this loop has run.
                    view.EraseAll();
                    device.Erase(view);
                    view.Dispose();
                }

                trans.Dispose();
            }

            if (model != null)
                model.Dispose();

            if (device != null)
                device.Dispose();

            return bitmap;
        }


        //Gets the active viewport number.

        public static int GetCurrentViewportNumber()
        {
            // CVPORT holds the number of the active viewport.
            return Convert.ToInt32(Application.GetSystemVariable("CVPORT"));
        }


        //Gets the bounding rectangle of current view frame in current viewport on screen.

        public static Rectangle GetScreenRect(Point3d leftTop, Point3d rightBottom, View view)
        {
            // Without a view there is no matrix, so an empty rectangle is returned.
            if (view == null)
                return Rectangle.Empty;

            var originTmp = leftTop.TransformBy(view.WorldToDeviceMatrix);
            var cornerTmp = rightBottom.TransformBy(view.WorldToDeviceMatrix);

            // Origin takes X from the first corner and Y from the second, and the far corner the
            // reverse, so the size is positive only when the first point maps to a larger device Y
            // than the second. For example, leftTop mapped to (10, 80) and rightBottom mapped to
            // (110, 20) give origin (10, 20) and size 100 x 60. The casts to int truncate toward
            // zero.
            var origin = new Point((int) originTmp.X, (int) cornerTmp.Y);
            var corner = new Point((int) cornerTmp.X, (int) originTmp.Y);
            var size = new Size(corner.X - origin.X, corner.Y - origin.Y);

            return new Rectangle(new Point(origin.X, origin.Y), size);
        }


        //Creates a instance of CommandToolTip with specified info.

        public static CommandToolTip GenerateCommandToolTip(string text, string commandName, string helpTopic)
        {
            var commandToolTip = new CommandToolTip();
            var commandToolTipContent = new CommandToolTipContent();
            commandToolTip.BasicContent = commandToolTipContent;

            commandToolTipContent.Text = text;
            commandToolTip.CommandName = commandName;
            commandToolTip.HelpTopic = helpTopic;

            return commandToolTip;
        }

        #endregion
    }
}
