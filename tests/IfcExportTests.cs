/*
 * Runs the command-line export -IFCEXPORT through the host with the plug-in loaded and the sample
 * building open, answering its prompts from a StringReader set as Console.In and checking the IFC
 * text it writes. Prompt output goes to a StringWriter that nothing reads, and Dispose restores
 * both console streams after terminating the host. Entities turns the STEP text into lookups, so
 * tests can follow references from one entity to another by id.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop;
using Autodesk.AutoCAD.Host;
using Xunit;

namespace Tests
{
    // -IFCEXPORT as the host runs it on the plug-in's sample building: its prompts answered from
    // standard input, the IFC file read back line by line.
    public class IfcExportTests : IDisposable
    {
        private readonly AcadHost m_host = new AcadHost();
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "IfcExportTests");
        private readonly TextReader m_oldIn = Console.In;
        private readonly TextWriter m_oldOut = Console.Out;

        public IfcExportTests()
        {
            // The folder is cleared so a check that a file is absent can't be fooled by an earlier
            // run.
            if (Directory.Exists(m_folder))
                Directory.Delete(m_folder, true);
            Directory.CreateDirectory(m_folder);
            Console.SetOut(new StringWriter());
            m_host.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AecIfcInterop.dll"));
            AcadHost.OpenDrawing(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Building.dwg"));
        }

        public void Dispose()
        {
            m_host.Terminate();
            Console.SetIn(m_oldIn);
            Console.SetOut(m_oldOut);
        }

        // Runs -IFCEXPORT with the answers: project number, project name, file name, then Export.
        private string Export(string fileName, string answers = "\n")
        {
            var path = Path.Combine(m_folder, fileName);
            // The extra answers follow the file name, so a test can walk further prompts before
            // the export; the default single newline takes the next prompt's default.
            Console.SetIn(new StringReader("P-001\nSample building\n" + path + "\n" + answers));
            m_host.RunCommand("-IFCEXPORT");
            return path;
        }

        // The entities of the file by their STEP id.
        private static ILookup<string, string[]> Entities(string text, out Func<string, string> line)
        {
            // Each data line such as "#12=IFCDOOR(args);" becomes "#12" mapped to "IFCDOOR(args)";
            // lines of another shape, such as the header, are skipped, and a repeated id would
            // make ToDictionary throw.
            var lines = Regex.Matches(text, @"^#(\d+)=(\w+)\((.*)\);\s*$", RegexOptions.Multiline).Cast<Match>()
                .ToDictionary(m => "#" + m.Groups[1].Value, m => m.Groups[2].Value + "(" + m.Groups[3].Value + ")");
            line = id => lines[id];
            // Grouped by the text before the first parenthesis, each entry as { id, text }, so
            // entities["IFCDOOR"] lists every door with its id, while line maps an id back to its
            // text.
            return lines.ToLookup(l => l.Value.Substring(0, l.Value.IndexOf('(')), l => new[] { l.Key, l.Value });
        }

        [Fact]
        public void Export_WritesTheSampleBuilding()
        {
            var text = File.ReadAllText(Export("Building.ifc"));
            Func<string, string> line;
            var entities = Entities(text, out line);

            Assert.Contains("FILE_SCHEMA(('IFC2X3'));", text);
            Assert.Contains("'P-001'", entities["IFCPROJECT"].Single()[1]);
            Assert.Contains("'Level (1)'", entities["IFCBUILDINGSTOREY"].Single()[1]);
            // Each kind of element of the sample, each with its shape (the representation after the placement).
            foreach (var kind in new[] { "IFCWALLSTANDARDCASE", "IFCDOOR", "IFCWINDOW", "IFCOPENINGELEMENT", "IFCSLAB", "IFCSPACE", "IFCCOLUMN", "IFCBEAM",
                "IFCMEMBER", "IFCSTAIR", "IFCRAILING", "IFCCURTAINWALL", "IFCROOF", "IFCBUILDINGELEMENTPROXY" })
                Assert.All(entities[kind], e => Assert.Matches(@"^\w+\('[^']+',#\d+,'[^']*',[^,]*,[^,]*,#\d+,#\d+", e[1]));
            // The shape check above needs a reference in the sixth and seventh positions of each
            // element; these counts come from the sample drawing.
            Assert.Equal(8, entities["IFCWALLSTANDARDCASE"].Count());
            Assert.Equal(3, entities["IFCSLAB"].Count());
            Assert.Equal(3, entities["IFCBUILDINGELEMENTPROXY"].Count());

            // The walls of 6000 and 4000 by 200, 3000 high, as the drawing gives them.
            Assert.Equal(4, Regex.Matches(text, @"IFCRECTANGLEPROFILEDEF\(\.AREA\.,\$,#\d+,6000\.,200\.\)").Count);
            Assert.Equal(4, Regex.Matches(text, @"IFCRECTANGLEPROFILEDEF\(\.AREA\.,\$,#\d+,4000\.,200\.\)").Count);
            // Four profiles of each size give the eight walls, and each profile extruded by 3000
            // gives the eight extrusions.
            Assert.Equal(8, Regex.Matches(text, @"IFCEXTRUDEDAREASOLID\(#\d+,#\d+,#\d+,3000\.\)").Count);

            // The door fills an opening that voids the south wall.
            var door = entities["IFCDOOR"].Single()[0];
            // A fills relation ends with the opening then the door, and a voids relation with the
            // wall then the opening, so each id is taken from just before a known one to walk from
            // door to opening to wall.
            var fills = entities["IFCRELFILLSELEMENT"].Select(e => e[1]).Single(e => e.EndsWith("," + door + ")"));
            var opening = Regex.Match(fills, @",(#\d+)," + door + @"\)$").Groups[1].Value;
            var voids = entities["IFCRELVOIDSELEMENT"].Select(e => e[1]).Single(e => e.EndsWith("," + opening + ")"));
            Assert.StartsWith("IFCWALLSTANDARDCASE(", line(Regex.Match(voids, @",(#\d+)," + opening + @"\)$").Groups[1].Value));

            // The property set of the west wall with its values.
            Assert.Contains("IFCPROPERTYSINGLEVALUE('FireRating',$,IFCLABEL('F90'),$)", text);
            Assert.Contains("IFCPROPERTYSINGLEVALUE('IsExternal',$,IFCBOOLEAN(.T.),$)", text);
            var pset = entities["IFCPROPERTYSET"].Single(e => e[1].Contains("'Pset_WallCommon'"))[0];
            var defines = entities["IFCRELDEFINESBYPROPERTIES"].Select(e => e[1]).Single(e => e.EndsWith("," + pset + ")"));
            // The relation ends with its list of related objects then the set; the pattern takes
            // the single id in that list and expects a wall.
            Assert.StartsWith("IFCWALLSTANDARDCASE(", line(Regex.Match(defines, @"\((#\d+)\)," + pset + @"\)$").Groups[1].Value));
        }

        [Fact]
        public void Export_ToIfcZip_ZipsTheIfcFile()
        {
            // The .ifczip extension makes the export write a zip holding Building.ifc.
            var path = Export("Building.ifczip");

            using (var zip = ZipFile.OpenRead(path))
            using (var reader = new StreamReader(zip.Entries.Single(e => e.Name == "Building.ifc").Open()))
                Assert.Contains("IFCBUILDINGSTOREY(", reader.ReadToEnd());
            // No loose Building.ifc may be left beside the zip.
            Assert.False(File.Exists(Path.Combine(m_folder, "Building.ifc")));
        }

        [Fact]
        public void Export_WithTheIfc4SchemaAndHeaderOptions_WritesThem()
        {
            // The registry keeps the schema and header values beyond this test, so they are read
            // first and written back in finally, even if an assertion fails.
            var registry = OpAecIfcRegistry.GetInstance();
            var schema = registry.IFC_Schema;
            var header = new[] { registry.IFC_FileDescription, registry.IFC_AuthorFirstName, registry.IFC_AuthorLastName, registry.IFC_Organization };
            registry.IFC_Schema = enumOdIfcSchema.enumOdC3dCoordMod;
            try
            {
                // After the file name, the answers reach the header prompts for description, first
                // name, last name and organization; the remaining lines move on to the export.
                var text = File.ReadAllText(Export("Building.ifc", "O\nH\nSample export\nAnna\nArchitect\nACME\n\n\nR\n\n"));

                Assert.Contains("FILE_SCHEMA(('IFC4'));", text);
                Assert.Contains("'Description [Sample export]'", text);
                // The author is written as first and last name joined by a space, followed by the
                // organization.
                Assert.Contains("('Anna Architect'),('ACME')", text);
            }
            finally
            {
                registry.IFC_Schema = schema;
                registry.IFC_FileDescription = header[0];
                registry.IFC_AuthorFirstName = header[1];
                registry.IFC_AuthorLastName = header[2];
                registry.IFC_Organization = header[3];
            }
        }

        [Fact]
        public void Export_CancelledAtAPrompt_WritesNoFile()
        {
            var path = Path.Combine(m_folder, "Building.ifc");
            // Unlike Export, the input opens with two empty answers, and the command must end
            // without writing the path that follows.
            Console.SetIn(new StringReader("\n\nP-001\nSample building\n" + path + "\n"));

            m_host.RunCommand("-IFCEXPORT");

            Assert.False(File.Exists(path));
        }
    }
}
