/*
 * Opens the drawing named by the first argument and runs the AcadUtility routines on it in order,
 * printing each result to the console. First it lists the paper layouts and opens one by name, by
 * id and by a name that is not in the drawing. Next it moves the first layout to another plot
 * style table and stores and reads back an extension dictionary entry. Then it reads the view
 * geometry, renders a preview of the picked window to a PNG file, calls the host helpers and
 * finally saves the drawing under the new name.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Autodesk.AutoCAD.AcImpressionUI.Example
{
    //Runs the utility routines of AcImpressionUI on a drawing:
    //  AcImpressionUIExample <drawing> [<new drawing name>]
    //The preview is written beside the new drawing, as a PNG file of its name.
    static class Program
    {
        static int Main(string[] args)
        {
            // With no drawing argument it prints the usage and exits with code 1; a full run ends
            // by returning 0.
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: AcImpressionUIExample <drawing> [<new drawing name>]");
                return 1;
            }

            // The default name drops the directory of the input, so "work/plan.dwg" gives
            // "plan-impression.dwg" in the current directory.
            var newName = args.Length > 1 ? args[1] : Path.GetFileNameWithoutExtension(args[0]) + "-impression.dwg";
            Application.DocumentManager.Open(args[0]);

            //Layouts.

            Console.WriteLine("Paper layouts:");
            string firstLayout = null;
            foreach (var id in AcadUtility.GetAllLayouts())
            {
                var name = AcadUtility.GetLayoutName(id);
                // The coalescing keeps the first name enumerated; later layouts never overwrite
                // it, and it stays null if no layout is returned.
                firstLayout = firstLayout ?? name;
                Console.WriteLine("  {0} {1}", name, id);
            }
            Console.WriteLine("Current layout: {0} {1}", AcadUtility.CurrentLayoutName, AcadUtility.CurrentLayoutId);
            AcadUtility.OpenLayout(firstLayout, OpenMode.ForRead, delegate (Layout layout)
            {
                Console.WriteLine("Opened {0}: plot style table {1}", layout.LayoutName, layout.CurrentStyleSheet);
            });
            AcadUtility.OpenLayout(AcadUtility.CurrentLayoutId, OpenMode.ForRead, delegate (Layout layout)
            {
                Console.WriteLine("Opened by its id: {0}", layout.LayoutName);
            });
            // The flag is set only inside the callback, so the printed line tells whether
            // OpenLayout ran the callback for the unknown name.
            var opened = false;
            AcadUtility.OpenLayout("NoSuchLayout", OpenMode.ForRead, delegate { opened = true; });
            Console.WriteLine(opened ? "Opened NoSuchLayout" : "NoSuchLayout: not in the drawing, passed over");

            //Plot styles.

            var tables = AcadUtility.GetAllPlotStyleTables() ?? new string[0];
            Console.WriteLine("Colour-dependent plot style tables: {0}", string.Join(", ", tables));
            Console.WriteLine("Named plot style tables: {0}", string.Join(", ", AcadUtility.GetAllNamedPlotStyles() ?? new string[0]));
            var styleTable = AcadUtility.GetPlotStyleTable(firstLayout);
            Console.WriteLine("Plot style table of {0}: {1}", firstLayout, styleTable);
            // Picks the first table whose name differs from the current one, ignoring case; for
            // tables "a.ctb", "b.ctb" and current "A.CTB" that is "b.ctb", and for an empty list
            // or only matching names it is null and the switch is skipped.
            var otherTable = Array.Find(tables, table => !table.Equals(styleTable, StringComparison.OrdinalIgnoreCase));
            if (otherTable != null)
            {
                AcadUtility.SetCurrentStyleSheet(firstLayout, otherTable);
                // The table is read back from the layout, so the printed name shows what the
                // change actually stored.
                Console.WriteLine("Plot style table of {0} now: {1}", firstLayout, AcadUtility.GetPlotStyleTable(firstLayout));
            }

            //Extension dictionary data.

            var layoutId = AcadUtility.GetLayoutId(firstLayout);
            // The value is written under the key "ImpressionStyle" and read back with the same key
            // on the next line.
            AcadUtility.SetDataToExtensionDictionary(layoutId, "ImpressionStyle", new TypedValue(1, "Pencil sketch"));
            Console.WriteLine("ImpressionStyle of {0}: {1}", firstLayout, AcadUtility.GetDataFromExtensionDictionary(layoutId, "ImpressionStyle").Value);

            //View geometry.

            var window = AcadUtility.GetDispalyWindowInfo();
            Console.WriteLine("Viewport {0}, display window {1} - {2}", AcadUtility.GetCurrentViewportNumber(), window[0], window[1]);
            Console.WriteLine("World to device: {0}", AcadUtility.GetCurrentWorldToDeviceMatrix());

            //Select window, then the preview of that window (or of the display window).

            var selected = AcadUtility.GetSelectWindowInfo();
            // A null result means the pick was cancelled; the preview then falls back to the
            // display window through the coalescing below.
            Console.WriteLine(selected == null ? "Select window: cancelled" : string.Format("Select window: {0} - {1}", selected[0], selected[1]));

            Color background;
            // The callback receives the view used to render the preview, and the background colour
            // comes back through the out parameter.
            var preview = AcadUtility.GetViewPreview(AcadUtility.CurrentLayoutId, AcadUtility.CurrentDisplaySize, selected ?? window,
                delegate (GraphicsSystem.View view)
                {
                    Console.WriteLine("Preview view: target {0}, field {1} x {2}", view.Target, view.FieldWidth, view.FieldHeight);
                    Console.WriteLine("Screen rectangle of the display window: {0}", AcadUtility.GetScreenRect(window[0], window[1], view));
                },
                out background);
            // Nothing is written when no preview image is returned.
            if (preview != null)
            {
                // The preview takes the new drawing's name with a PNG extension, so
                // "plan-impression.dwg" gives "plan-impression.png".
                var previewName = Path.ChangeExtension(newName, ".png");
                preview.Save(previewName, ImageFormat.Png);
                Console.WriteLine("Preview: {0} x {1} pixels on {2}, written to {3}", preview.Width, preview.Height, background.Name, previewName);
            }

            //Host helpers.

            AcadUtility.SetMoreHideWarningDialogs(1, true);
            Console.WriteLine("More hide warning dialogs of type 1: {0}", AcadUtility.GetMoreHideWarningDialogs(1));
            var toolTip = AcadUtility.GenerateCommandToolTip("Saves the drawing under a new name", "SAVEAS", "SAVEAS");
            Console.WriteLine("Command tool tip: {0} | {1} | {2}", ((Autodesk.Windows.CommandToolTipContent)toolTip.BasicContent).Text, toolTip.CommandName, toolTip.HelpTopic);
            AcadUtility.UpdateScreen();
            Console.WriteLine("Screen updated");
            using (var form = new Form { Text = "AcImpressionUI example" })
            {
                // Setting DialogResult on a modal form closes it, so the dialog ends as soon as it
                // is shown and ShowModalDialog returns without waiting for input.
                form.Shown += delegate { form.DialogResult = DialogResult.OK; };
                Console.WriteLine("Modal dialog: {0}", AcadUtility.ShowModalDialog(form));
            }

            //Save under the new name.

            AcadUtility.SaveWorkingDatabase(newName);
            Console.WriteLine("Saved as {0}", newName);
            return 0;
        }
    }
}
