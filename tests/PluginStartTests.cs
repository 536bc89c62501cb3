/*
 * Checks how the plug-in behaves when loaded into the host: what loading registers, two toggle
 * commands found under different spellings, and two ways loading is refused. The constructor opens
 * a sample drawing and then captures Console.Out, but loads nothing, so each test controls the
 * load itself. Dispose restores the console, sets the host profile back to AutoCAD Architecture
 * and clears IFC_Interops, since two tests change them.
 */
using System;
using System.IO;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop;
using Autodesk.AutoCAD.Host;
using Xunit;

namespace Tests
{
    // AecIfcInterop as the host runs it: loaded from its assembly, its commands found by name.
    public class PluginStartTests : IDisposable
    {
        private readonly string m_plugin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AecIfcInterop.dll");
        private readonly AcadHost m_host = new AcadHost();
        private readonly TextWriter m_oldOut = Console.Out;
        private readonly StringWriter m_output = new StringWriter();

        public PluginStartTests()
        {
            AcadHost.OpenDrawing(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample.dwg"));
            Console.SetOut(m_output);
        }

        public void Dispose()
        {
            m_host.Terminate();
            Console.SetOut(m_oldOut);
            AcadHost.Profile = "AutoCAD Architecture";
            OpAecIfcRegistry.GetInstance().IFC_Interops = "";
        }

        private string Run(string command)
        {
            // Clearing the builder gives each command's text on its own while Console.Out stays on
            // m_output.
            m_output.GetStringBuilder().Clear();
            m_host.RunCommand(command);
            return m_output.ToString();
        }

        [Fact]
        public void Load_RegistersTheObjectFactory_AndSaysSo()
        {
            Assert.True(m_host.Load(m_plugin));

            Assert.Contains("Loading AecIfcInterop", m_output.ToString());
            Assert.Contains(OpObjectFactory.GetInstance(), OpObjectFactoryManager.GetInstance().ObjectFactories);
            Assert.True(FwConfigurator.GetInstance().IsInitialized);
        }

        [Fact]
        public void ToggleStd_TwiceReturnsToTheFirstState()
        {
            m_host.Load(m_plugin);
            // Read after loading, so it is the starting state the toggles are compared against.
            var first = OpConfiguration.ExportToStandard;

            var once = Run("IFCTOGGLESTD");
            Assert.NotEqual(first, OpConfiguration.ExportToStandard);
            // The lower-case name with the aec prefix reaches the same toggle as IFCTOGGLESTD.
            var twice = Run("aecifctogglestd");

            Assert.Equal(first, OpConfiguration.ExportToStandard);
            // The first message depends on the starting state: if it was on, the first run reports
            // "is now off".
            Assert.Contains(first ? "is now off" : "is now on", once);
            Assert.Contains(first ? "is now on" : "is now off", twice);
        }

        [Fact]
        public void ToggleAsmModeler_TwiceReturnsToTheFirstState()
        {
            m_host.Load(m_plugin);
            var first = OpConfiguration.ImportUsingASM;

            // Mixed case is accepted as well as the upper-case name used next.
            var once = Run("IfcToggleASMModeler");
            Assert.NotEqual(first, OpConfiguration.ImportUsingASM);
            var twice = Run("IFCTOGGLEASMMODELER");

            Assert.Equal(first, OpConfiguration.ImportUsingASM);
            Assert.Contains(first ? "is now off" : "is now on", once);
            Assert.Contains(first ? "is now on" : "is now off", twice);
        }

        [Fact]
        public void Load_RefusedOnAPureAutoCADProfile()
        {
            AcadHost.Profile = "AutoCAD";

            Assert.False(m_host.Load(m_plugin));
            Assert.Contains("failed to load", m_output.ToString());
            // The host's exact text for an unknown command, so a refused load leaves IFCEXPORT
            // unregistered.
            Assert.Equal("\nUnknown command \"IFCEXPORT\".  Press F1 for help.\n", Run("IfcExport"));
        }

        [Fact]
        public void Load_FailsWhereAnInteropHasNoObjectFactory()
        {
            // Points the interop list at a DLL that, as the expected message says, has no
            // IObjectFactory.
            OpAecIfcRegistry.GetInstance().IFC_Interops = "AutoCAD.dll";

            Assert.False(m_host.Load(m_plugin));
            Assert.Contains("IObjectFactory is not found in AutoCAD.dll", m_output.ToString());
        }
    }
}
