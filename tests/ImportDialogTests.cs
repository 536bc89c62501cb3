/*
 * Drives the IFCIMPORT dialog from tests. Each test gives DialogSteps.Run, through Import, a step
 * that sets the dialog's controls and presses its buttons. The constructor copies the sample
 * drawings into a clean temp folder, loads the plug-in, opens the copy of Building.dwg and keeps
 * the three import settings the dialog can change. Dispose writes those settings back, along with
 * the validator's own UseFirstStyle.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.Ifc.Interop;
using Autodesk.Aec.Ifc.Interop.Views;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Host;
using Xunit;
using AcadApplication = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Tests
{
    // IFCIMPORT's dialog, shown as the import controller shows it, worked from a timer of its own
    // message loop as a user works it.
    public class ImportDialogTests : IDisposable
    {
        private readonly AcadHost m_host = new AcadHost();
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "ImportDialogTests");
        private readonly OpAecIfcRegistry m_settings = OpAecIfcRegistry.GetInstance();
        private readonly string m_objects;
        private readonly bool m_useFirstStyle, m_warnUnits;

        public ImportDialogTests()
        {
            if (Directory.Exists(m_folder))
                Directory.Delete(m_folder, true);
            Directory.CreateDirectory(m_folder);
            // Both sample drawings are copied, so the test opens and writes only copies in its own
            // folder.
            foreach (var drawing in new[] { "Building.dwg", "Building-Upper.dwg" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, drawing), Path.Combine(m_folder, drawing));
            m_host.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AecIfcInterop.dll"));
            AcadHost.OpenDrawing(Path.Combine(m_folder, "Building.dwg"));
            m_objects = m_settings.IFC_ImportObjectOption;
            m_useFirstStyle = m_settings.IFC_UseFirstStyle;
            m_warnUnits = m_settings.IFC_ImportWarnUnitsDifferent;
        }

        // Import writes its options into the settings: back as they were.
        public void Dispose()
        {
            m_host.Terminate();
            m_settings.IFC_ImportObjectOption = m_objects;
            m_settings.IFC_UseFirstStyle = m_useFirstStyle;
            m_settings.IFC_ImportWarnUnitsDifferent = m_warnUnits;
            // The validator holds UseFirstStyle apart from the registry, so it is reset as well.
            OpValidator.GetInstance().UseFirstStyle = m_useFirstStyle;
        }

        // Runs IFCIMPORT, the step done on its dialog.
        private void Import(Action<Form> step)
        {
            // The pair names the form type the step is meant for and the step itself.
            DialogSteps.Run(m_host, "IFCIMPORT", (typeof(AecIfcDialogImport), step));
        }

        [Fact]
        public void ImportDialog_IsLaidOut_AndCancelImportsNothing()
        {
            Import(dialog =>
            {
                // Only the dialog's direct children; controls nested in containers are not checked
                // here.
                var controls = dialog.Controls.Cast<Control>().ToList();
                foreach (var control in controls)
                {
                    // Each control must be visible and lie wholly inside the client area; the
                    // failure message gives its name and bounds.
                    Assert.True(control.Visible && dialog.ClientRectangle.Contains(control.Bounds), control.Name + " " + control.Bounds);
                    foreach (var other in controls.Where(o => o != control))
                        Assert.False(control.Bounds.IntersectsWith(other.Bounds), control.Name + " overlaps " + other.Name);
                }
                DialogSteps.Find<Button>(dialog, "btnCancel").PerformClick();
            });
            // After Cancel the active document is still the opened copy, so no drawing was made.
            Assert.Equal(Path.Combine(m_folder, "Building.dwg"), AcadApplication.DocumentManager.MdiActiveDocument.Name);
        }

        [Fact]
        public void Import_FromTheDialog_MakesTheDrawing_AndKeepsTheOptions()
        {
            string ifc = Path.Combine(m_folder, "Building.ifc"), template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Metric.dwt");
            // Exports the open drawing first, so the IFC file the dialog is given exists.
            Console.SetIn(new StringReader("P-001\nSample building\n" + ifc + "\n\n"));
            m_host.RunCommand("-IFCEXPORT");

            // IFCIMPORT: its dialog filled in and its Import pressed
            Import(dialog =>
            {
                var import = DialogSteps.Find<Button>(dialog, "btnImport");
                // The IFC file typed, then left: the import reads it, the drawing is named after it
                dialog.ActiveControl = DialogSteps.Find<TextBox>(dialog, "txtIfcFileName");
                dialog.ActiveControl.Text = ifc;
                // Import is still disabled while the file box keeps focus.
                Assert.False(import.Enabled);
                dialog.ActiveControl = DialogSteps.Find<TextBox>(dialog, "txtTemplate");
                // Moving focus away has filled in a proposed drawing: the IFC file's folder and
                // base name with .dwg.
                Assert.Equal(Path.Combine(m_folder, "Building.dwg"), DialogSteps.Find<TextBox>(dialog, "txtDwgFileName").Text);
                dialog.ActiveControl.Text = template;
                DialogSteps.Find<TextBox>(dialog, "txtDwgFileName").Text = "Imported";
                var objects = DialogSteps.Find<CheckedListBox>(dialog, "lstObjects");
                objects.SetItemChecked(objects.Items.IndexOf("Doors"), false);
                DialogSteps.Find<RadioButton>(dialog, m_useFirstStyle ? "rdoRenameToUnique" : "rdoLeaveExisting").Checked = true;
                Assert.True(import.Enabled);
                import.PerformClick();
            });

            var drawing = AcadApplication.DocumentManager.MdiActiveDocument.Database;
            Assert.Equal(Path.Combine(m_folder, "Imported.dwg"), drawing.Filename);
            var modelSpace = (BlockTableRecord)((BlockTable)drawing.BlockTableId.GetObject(OpenMode.ForRead))[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead);
            var imported = modelSpace.Cast<ObjectId>().Select(id => id.GetObject(OpenMode.ForRead)).ToList();
            // The walls are imported and, because the Doors box was cleared, no doors are.
            Assert.Equal(8, imported.OfType<Wall>().Count());
            Assert.Empty(imported.OfType<Door>());
            // The stored option is a '|'-separated list; after the Doors box is cleared it names
            // FwDoor.
            Assert.Contains("FwDoor", m_settings.IFC_ImportObjectOption.Split('|'));
            Assert.Equal(!m_useFirstStyle, m_settings.IFC_UseFirstStyle);
        }
    }
}
