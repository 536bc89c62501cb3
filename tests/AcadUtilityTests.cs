/*
 * Exercises AcadUtility's helpers against the host: layouts and their plot style tables, extension
 * dictionary data, saving, view geometry, window selection from console prompts, view previews,
 * error paths and small host helpers. The constructor opens Sample.dwg for every test, so drawing
 * changes made by one test don't carry into the next. Prompts are answered through Answer, which
 * swaps the process-wide Console streams. Those streams, together with the document manager's
 * single working drawing, are why test parallelization is switched off for the whole assembly.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Autodesk.AutoCAD.AcImpressionUI;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Ribbon;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // The jobs of AcadUtility, on the example's drawing (a model with its tiled viewport 2 showing
    // a 133.3 x 100 window around (50,40), and the paper layouts Layout1 and Layout2).
    public class AcadUtilityTests
    {
        public AcadUtilityTests()
        {
            // xUnit builds a new instance for every test, so this makes Sample.dwg the working
            // drawing again, even after the save test has switched to its saved copy.
            Application.DocumentManager.Open(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample.dwg"));
        }

        /// <summary>
        /// Feeds input to Console.In while run executes, then returns its result, a bar and
        /// everything written to Console.Out; e.g. a run that prints a prompt and returns an empty
        /// string gives "|" followed by the prompt.
        /// </summary>
        private static string Answer(string input, Func<string> run)
        {
            var output = new StringWriter();
            var oldIn = Console.In;
            var oldOut = Console.Out;
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            try
            {
                // run() is evaluated before output is turned into text, so the returned string
                // includes every prompt the run printed.
                return run() + "|" + output;
            }
            finally
            {
                // Restored in finally so an exception inside run doesn't leave later tests reading
                // this exhausted reader or writing into this writer.
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
        }

        [Fact]
        public void Layouts_ListedByNameAndId_ModelLeftOut()
        {
            // Model is not among the listed layouts, so the two entries are the paper layouts in
            // order; the lookup of "layout2" shows that names match regardless of case.
            var layouts = AcadUtility.GetAllLayouts();
            Assert.Equal(new[] { "Layout1", "Layout2" }, new[] { AcadUtility.GetLayoutName(layouts[0]), AcadUtility.GetLayoutName(layouts[1]) });
            Assert.Equal(layouts[1], AcadUtility.GetLayoutId("layout2"));
            Assert.Equal("Model", AcadUtility.CurrentLayoutName);
            Assert.Equal("Model", AcadUtility.GetLayoutName(AcadUtility.CurrentLayoutId));

            string opened = null;
            // OpenLayout hands the opened layout to the callback rather than returning it; the
            // captured name proves the callback ran on Layout1.
            AcadUtility.OpenLayout("Layout1", OpenMode.ForRead, layout => opened = layout.LayoutName);
            Assert.Equal("Layout1", opened);
        }

        [Fact]
        public void PlotStyles_ReadSetAndListed()
        {
            // The plot styles folder's .ctb and .stb files come back sorted case-insensitively,
            // hence the alphabetical order; Layout1 of the sample starts with monochrome.ctb.
            Assert.Equal(new[] { "acad.ctb", "grayscale.ctb", "monochrome.ctb" }, AcadUtility.GetAllPlotStyleTables());
            Assert.Equal(new[] { "acad.stb" }, AcadUtility.GetAllNamedPlotStyles());
            Assert.Equal("monochrome.ctb", AcadUtility.GetPlotStyleTable("Layout1"));

            AcadUtility.SetCurrentStyleSheet("Layout1", "grayscale.ctb");
            // Reading back by id after setting by name checks that both overloads reach the same
            // layout.
            Assert.Equal("grayscale.ctb", AcadUtility.GetPlotStyleTable(AcadUtility.GetLayoutId("Layout1")));

            // A table that the plot styles folder doesn't hold is refused; the layout keeps its own.
            AcadUtility.SetCurrentStyleSheet("Layout1", "missing.ctb");
            Assert.Equal("grayscale.ctb", AcadUtility.GetPlotStyleTable("Layout1"));
        }

        [Fact]
        public void ExtensionDictionaryData_StoredReplacedAndReadBack()
        {
            var id = AcadUtility.GetLayoutId("Layout2");
            // A second write under the same key replaces the first value, and a different key on
            // the same object is kept alongside it.
            AcadUtility.SetDataToExtensionDictionary(id, "Style", new TypedValue(1, "Pencil"));
            AcadUtility.SetDataToExtensionDictionary(id, "Style", new TypedValue(1, "Ink"));
            AcadUtility.SetDataToExtensionDictionary(id, "Scale", new TypedValue(40, 2.5));

            Assert.Equal("Ink", AcadUtility.GetDataFromExtensionDictionary(id, "Style").Value);
            Assert.Equal(2.5, AcadUtility.GetDataFromExtensionDictionary(id, "Scale").Value);
            // A key that was never written comes back with type code -9999, which these tests
            // treat as no data.
            Assert.Equal(-9999, AcadUtility.GetDataFromExtensionDictionary(id, "Other").TypeCode);
        }

        [Fact]
        public void SaveWorkingDatabase_WritesADrawingThatOpensAgain()
        {
            var id = AcadUtility.GetLayoutId("Layout1");
            // A plot style change and a value holding a backslash and a newline are both made
            // before saving, so the reopened copy shows they survive the round trip through the
            // file.
            AcadUtility.SetCurrentStyleSheet("Layout1", "acad.ctb");
            AcadUtility.SetDataToExtensionDictionary(id, "Style", new TypedValue(1, "Line \\ art\nx"));
            var fileName = Path.Combine(Path.GetTempPath(), "AcadUtilitySaved.dwg");

            AcadUtility.SaveWorkingDatabase(fileName);
            // Opening the saved file makes it the working drawing, so every lookup below reads the
            // copy.
            Application.DocumentManager.Open(fileName);

            Assert.Equal(2, AcadUtility.GetAllLayouts().Count);
            Assert.Equal("acad.ctb", AcadUtility.GetPlotStyleTable("Layout1"));
            Assert.Equal("Line \\ art\nx", AcadUtility.GetDataFromExtensionDictionary(AcadUtility.GetLayoutId("Layout1"), "Style").Value);
        }

        [Fact]
        public void ViewGeometry_WindowCornersMapToTheDeviceCorners()
        {
            // Worked numbers: the window is 133.3 by 100 around (50,40), so half width 200/3 and
            // half height 50 give corners (50-66.67,-10) and (50+66.67,90); 133.3:100 equals the
            // device's 1024:768, so the window fills the device exactly.
            Assert.Equal(2, AcadUtility.GetCurrentViewportNumber());
            Assert.Equal(new Size(1024, 768), AcadUtility.CurrentDisplaySize);

            var window = AcadUtility.GetDispalyWindowInfo();
            AssertNear(new Point3d(50 - 200 / 3.0, -10, 0), window[0]);
            AssertNear(new Point3d(50 + 200 / 3.0, 90, 0), window[1]);

            // Device y grows downward, so the window's lower-left corner lands at (0,768) and its
            // upper-right at (1024,0).
            var toDevice = AcadUtility.GetCurrentWorldToDeviceMatrix();
            AssertNear(new Point3d(0, 768, 0), window[0].TransformBy(toDevice));
            AssertNear(new Point3d(1024, 0, 0), window[1].TransformBy(toDevice));
        }

        [Fact]
        public void SelectWindow_CornersInAnyOrder_GivenLowerLeftAndUpperRightInWorld()
        {
            var editor = AcadUtility.ActiveEditor;
            // With the UCS shifted by (5,5), typed points (90,10) and (10,70) are (95,15) and
            // (15,75) in world, whose lower-left and upper-right corners are (15,15) and (95,75).
            editor.CurrentUserCoordinateSystem = Matrix3d.Displacement(new Vector3d(5, 5, 0));
            Point3d[] corners = null;

            // The middle line is answered with "Invalid point." and the prompt repeats, so the
            // third line still supplies the second corner.
            var output = Answer("90,10\nnot a point\n10,70\n", () => (corners = AcadUtility.GetSelectWindowInfo()) + "");

            Assert.Contains("Specify first corner", output);
            Assert.Contains("Invalid point.", output);
            AssertNear(new Point3d(15, 15, 0), corners[0]);
            AssertNear(new Point3d(95, 75, 0), corners[1]);
            Assert.True(RibbonServices.RibbonPaletteSet.RibbonControl.IsEnabled);
        }

        [Fact]
        public void SelectWindow_CancelledAtEitherPrompt_GivesNothing()
        {
            // An empty first answer cancels at once: the result becomes an empty string, leaving
            // only the bar and the single first-corner prompt.
            Assert.Equal("|\nSpecify first corner: ", Answer("\n", () => AcadUtility.GetSelectWindowInfo() + ""));
            // The input runs out after one corner, so the second prompt is cancelled and again
            // nothing comes before the bar.
            Assert.StartsWith("|", Answer("1,1\n", () => AcadUtility.GetSelectWindowInfo() + ""));
            // Cancelling at either prompt must also leave the ribbon enabled.
            Assert.True(RibbonServices.RibbonPaletteSet.RibbonControl.IsEnabled);
        }

        [Fact]
        public void ViewPreview_OfTheModel_ClippedToTwoPoints()
        {
            Color background;
            // Two opposite corners give a 100 by 80 model window; the expected 300 by 240 bitmap
            // keeps that 5:4 shape within the 400 by 300 size.
            var window = new[] { new Point3d(0, 0, 0), new Point3d(100, 80, 0) };
            var configured = 0;

            // The callback is expected to run once per preview, and the pixel at (10,10) must
            // match the background color reported through the out parameter.
            var bitmap = AcadUtility.GetViewPreview(AcadUtility.GetLayoutId("Model"), new Size(400, 300), window, view => configured++, out background);

            Assert.Equal(1, configured);
            Assert.Equal(new Size(300, 240), bitmap.Size);
            Assert.Equal(background.ToArgb(), bitmap.GetPixel(10, 10).ToArgb());
        }

        [Fact]
        public void ViewPreview_OfAPaperLayout_ClippedToARectangle()
        {
            Color background;
            var views = 0;

            // For a paper layout the clip is a rectangle, and the bitmap takes the rectangle's 100
            // by 50 size, not the 297 by 210 size argument.
            var bitmap = AcadUtility.GetViewPreview(AcadUtility.GetLayoutId("Layout1"), new Size(297, 210), new Rectangle(10, 20, 100, 50),
                view => views++, out background);

            Assert.Equal(1, views);
            Assert.Equal(new Size(100, 50), bitmap.Size);
        }

        [Fact]
        public void ErrorPaths_EmptyNamesAndNullIds_GiveNothingAndChangeNothing()
        {
            var called = false;
            Color background;
            AcadUtility.OpenLayout("", OpenMode.ForRead, layout => called = true);
            AcadUtility.OpenLayout(ObjectId.Null, OpenMode.ForRead, layout => called = true);
            AcadUtility.SetDataToExtensionDictionary(AcadUtility.GetLayoutId("Layout2"), "", new TypedValue(1, "x"));
            AcadUtility.SetCurrentStyleSheet("", "acad.ctb");

            Assert.False(called);
            Assert.Null(AcadUtility.GetPlotStyleTable(""));
            Assert.Null(AcadUtility.GetPlotStyleTable(ObjectId.Null));
            Assert.Null(AcadUtility.GetLayoutName(ObjectId.Null));
            Assert.Equal(ObjectId.Null, AcadUtility.GetLayoutId("NoSuchLayout"));
            Assert.Equal(-9999, AcadUtility.GetDataFromExtensionDictionary(ObjectId.Null, "Style").TypeCode);
            Assert.Equal(-9999, AcadUtility.GetDataFromExtensionDictionary(AcadUtility.GetLayoutId("Layout2"), "").TypeCode);
            Assert.Null(AcadUtility.GetViewPreview(ObjectId.Null, new Size(10, 10), Rectangle.Empty, null, out background));
            // A null point array as the clip also gives no bitmap, even with a valid layout id.
            Assert.Null(AcadUtility.GetViewPreview(AcadUtility.CurrentLayoutId, new Size(10, 10), (Point3d[])null, null, out background));
        }

        [Fact]
        public void HostHelpers_DialogWarningFlagsAndToolTip()
        {
            var form = new Form();
            // Setting DialogResult in Shown closes the modal form right after it appears, so
            // ShowModalDialog returns OK without user input.
            form.Shown += (sender, args) => form.DialogResult = DialogResult.OK;
            Assert.Equal(DialogResult.OK, AcadUtility.ShowModalDialog(form));
            form.Dispose();
            // The same form, once disposed, can't be shown again, and ShowModalDialog reports
            // Cancel for it.
            Assert.Equal(DialogResult.Cancel, AcadUtility.ShowModalDialog(form));

            AcadUtility.SetMoreHideWarningDialogs(7, true);
            Assert.True(AcadUtility.GetMoreHideWarningDialogs(7));
            // The flags live in a dictionary where an unset type reads as false, so type 8 is
            // false while 7 stays true.
            Assert.False(AcadUtility.GetMoreHideWarningDialogs(8));

            var tip = AcadUtility.GenerateCommandToolTip("Render", "RENDER", "help");
            Assert.Equal("Render", ((Autodesk.Windows.CommandToolTipContent)tip.BasicContent).Text);
            Assert.Equal("RENDER", tip.CommandName);
            AcadUtility.UpdateScreen();
        }

        private static void AssertNear(Point3d expected, Point3d actual)
        {
            // Compares by distance with a 1e-6 tolerance, since the thirds in the view geometry
            // can't be held exactly.
            Assert.True((expected - actual).Length < 1e-6, "expected " + expected + ", got " + actual);
        }
    }
}
