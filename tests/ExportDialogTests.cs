using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop;
using Autodesk.Aec.Ifc.Interop.Controls;
using Autodesk.Aec.Ifc.Interop.Views;
using Autodesk.AutoCAD.Host;
using Xunit;

namespace Tests
{
    // IFCEXPORT through its dialogs on a copy of the plug-in's sample building (the choices made in
    // the dialog are kept for that drawing's file), the dialogs worked from a timer of their own
    // message loop as a user works them: fields typed into, buttons pressed.
    public class ExportDialogTests : IDisposable
    {
        private readonly AcadHost m_host = new AcadHost();
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "ExportDialogTests");
        private readonly string m_file;
        private readonly OpAecIfcRegistry m_settings = OpAecIfcRegistry.GetInstance();
        private readonly enumOdIfcSchema m_schema;
        private readonly string m_objects;
        private readonly int m_spaceBoundaries, m_quantities;

        public ExportDialogTests()
        {
            if (Directory.Exists(m_folder))
                Directory.Delete(m_folder, true);
            Directory.CreateDirectory(m_folder);
            foreach (var drawing in new[] { "Building.dwg", "Building-Upper.dwg" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, drawing), Path.Combine(m_folder, drawing));
            m_file = Path.Combine(m_folder, "Building.ifc");
            m_host.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AecIfcInterop.dll"));
            AcadHost.OpenDrawing(Path.Combine(m_folder, "Building.dwg"));
            m_schema = m_settings.IFC_Schema;
            m_objects = m_settings.IFC_ExportObjectOption;
            m_spaceBoundaries = m_settings.IFC_SpaceBoundaryOption;
            m_quantities = m_settings.IFC_QuantityOption;
        }

        // The options dialog's OK writes its options into the settings: back as they were.
        public void Dispose()
        {
            m_host.Terminate();
            m_settings.IFC_Schema = m_schema;
            m_settings.IFC_ExportObjectOption = m_objects;
            m_settings.IFC_SpaceBoundaryOption = m_spaceBoundaries;
            m_settings.IFC_QuantityOption = m_quantities;
        }

        // Runs IFCEXPORT, the steps done on its dialogs.
        private void Export(params (Type dialog, Action<Form> step)[] steps)
        {
            DialogSteps.Run(m_host, "IFCEXPORT", steps);
        }

        private static void Press(Form form, string button)
        {
            DialogSteps.Find<Button>(form, button).PerformClick();
        }

        private void FillIn(Form dialog)
        {
            dialog.Controls["txtProjNumber"].Text = "1";
            dialog.Controls["txtIfcFileName"].Text = m_file;
        }

        [Fact]
        public void ExportDialog_IsLaidOut_AndItsExportWritesTheFile()
        {
            Export((typeof(AecIfcDialogExport), dialog =>
            {
                var controls = dialog.Controls.Cast<Control>().ToList();
                foreach (var control in controls)
                {
                    Assert.True(control.Visible && dialog.ClientRectangle.Contains(control.Bounds), control.Name + " " + control.Bounds);
                    foreach (var other in controls.Where(o => o != control))
                        Assert.False(control.Bounds.IntersectsWith(other.Bounds), control.Name + " overlaps " + other.Name);
                }
                FillIn(dialog);
                Press(dialog, "btnOK");
            }));

            var ifc = File.ReadAllText(m_file);
            Assert.Contains("FILE_SCHEMA(('IFC2X3'));", ifc);
            Assert.Contains("IFCPROJECT(", ifc);
            Assert.Contains("IFCWALLSTANDARDCASE(", ifc);
        }

        [Fact]
        public void OptionsDialog_ItsSchemaReachesTheSettingsAndTheFile()
        {
            Export((typeof(AecIfcDialogExport), dialog => { FillIn(dialog); Press(dialog, "btnOptions"); }),
                   (typeof(AecIfcDialogExportOptions), options =>
                   {
                       DialogSteps.Find<ComboBox>(options, "cmbIfcSchema").SelectedIndex = 1;
                       Press(options, "btnOK");
                   }),
                   (typeof(AecIfcDialogExport), dialog => Press(dialog, "btnOK")));

            Assert.Equal(enumOdIfcSchema.enumOdC3dCoordMod, m_settings.IFC_Schema);
            Assert.Contains("IFC_Schema=enumOdC3dCoordMod", File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(OpAecIfcRegistry).Assembly.Location), "AecIfcInterop.settings")));
            Assert.Contains("FILE_SCHEMA(('IFC4'));", File.ReadAllText(m_file));
        }

        [Fact]
        public void DrawingTree_ScrolledSideways_TakesAClickOnTheHeaderOfItsFirstShownColumn()
        {
            Export((typeof(AecIfcDialogExport), dialog =>
            {
                // The first column made wider than the tree, which is scrolled a little to the right.
                var tree = DialogSteps.Find<TreeListView>(dialog, "treeLV_DWG");
                tree.Columns[0].Width = tree.Width * 2;
                tree.Controls.OfType<HScrollBar>().Single().Value = 10;
                foreach (var name in new[] { "OnMouseDown", "OnMouseUp" })
                    typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });

                Assert.True(tree.Columns[0].Selected);
                Press(dialog, "btnCancel");
            }));
        }
    }
}
