/*
 * Checks the command-line IFC import from start to finish. Each test's constructor clears a temp
 * folder, loads the plug-in into the host, opens the sample drawing and runs -IFCEXPORT on it into
 * Building.ifc, so every test starts from a freshly written file. Run answers a command's prompts
 * from a string through Console.In and returns only that command's text from the captured
 * Console.Out. Import builds the answers for the IFC file, the template and the target drawing,
 * then hands the saved drawing to Read, which lists its model space. The stored import options are
 * read before any command runs and written back in Dispose, with the console streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.Ifc.Interop;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Host;
using Xunit;

namespace Tests
{
    // -IFCIMPORT as the host runs it: the plug-in's sample building exported, then imported into a new
    // drawing made from the metric template, its prompts answered from standard input.
    public class IfcImportTests : IDisposable
    {
        private readonly AcadHost m_host = new AcadHost();
        /// <summary>
        /// Shared by every test of the class; it is deleted and recreated at construction, so no
        /// file from an earlier run remains.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "IfcImportTests");
        private readonly string m_ifc, m_template;
        /// <summary>
        /// Singleton settings object; m_objects and m_asProject keep its values as they were before
        /// the test, for Dispose.
        /// </summary>
        private readonly OpAecIfcRegistry m_settings = OpAecIfcRegistry.GetInstance();
        private readonly string m_objects;
        private readonly bool m_asProject;
        private readonly TextReader m_oldIn = Console.In;
        private readonly TextWriter m_oldOut = Console.Out;
        /// <summary>
        /// Collects everything the host writes; Run clears it before each command so callers see
        /// only that command's output.
        /// </summary>
        private readonly StringWriter m_output = new StringWriter();

        public IfcImportTests()
        {
            // The recursive delete removes an earlier Imported.dwg too, so Import's File.Exists
            // check can only find this test's drawing.
            if (Directory.Exists(m_folder))
                Directory.Delete(m_folder, true);
            Directory.CreateDirectory(m_folder);
            m_ifc = Path.Combine(m_folder, "Building.ifc");
            m_template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Metric.dwt");
            // Read before any command runs, so Dispose restores the settings the test found rather
            // than ones a command left.
            m_objects = m_settings.IFC_ImportObjectOption;
            m_asProject = m_settings.IFC_ImportAsProject;
            // Redirected before the plug-in loads, so load messages also go into m_output instead
            // of the real console.
            Console.SetOut(m_output);
            m_host.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AecIfcInterop.dll"));
            AcadHost.OpenDrawing(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Building.dwg"));
            // Export answers: project number, project name, target file, then an empty answer for
            // the last prompt.
            Run("-IFCEXPORT", "P-001\nSample building\n" + m_ifc + "\n\n");
        }

        public void Dispose()
        {
            m_host.Terminate();
            m_settings.IFC_ImportObjectOption = m_objects;
            m_settings.IFC_ImportAsProject = m_asProject;
            Console.SetIn(m_oldIn);
            Console.SetOut(m_oldOut);
        }

        private string Run(string command, string answers)
        {
            // Clearing the builder, rather than making a new writer, keeps Console.Out pointing at
            // m_output.
            m_output.GetStringBuilder().Clear();
            // Each command gets its own reader holding only its answers; once they are used up,
            // further reads find end of input.
            Console.SetIn(new StringReader(answers));
            m_host.RunCommand(command);
            return m_output.ToString();
        }

        // Imports the file into the drawing of that name; the objects of its model space.
        private List<DBObject> Import(string ifc, string template, string answers = "\n")
        {
            // The target drawing is always Imported.dwg in the test folder; answers fills the
            // prompts after the three paths and is one empty line by default.
            var drawing = Path.Combine(m_folder, "Imported.dwg");
            Run("-IFCIMPORT", ifc + "\n" + template + "\n" + drawing + "\n" + answers);
            // Null when the command saved no drawing; the refusal test relies on this to see that
            // the import failed.
            return File.Exists(drawing) ? Read(drawing) : null;
        }

        private static List<DBObject> Read(string drawing)
        {
            // An empty database with no document (buildDefaultDrawing false, noDocument true), so
            // the saved file is read apart from whatever drawing the host has open.
            var db = new Database(false, true);
            db.ReadDwgFile(drawing, FileShare.Read, false, null);
            var modelSpace = (BlockTableRecord)((BlockTable)db.BlockTableId.GetObject(OpenMode.ForRead))[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead);
            // Every object in model space, in database order, opened for read.
            return modelSpace.Cast<ObjectId>().Select(id => id.GetObject(OpenMode.ForRead)).ToList();
        }

        [Fact]
        public void Import_MakesTheDrawingOfTheFile()
        {
            var objects = Import(m_ifc, m_template);

            var walls = objects.OfType<Wall>().ToList();
            Assert.Equal(8, walls.Count);
            Assert.All(walls, w => Assert.Equal(3000, w.BaseHeight));
            // Lengths are rounded and sorted, so the order in which walls were created doesn't
            // matter: four walls of 4000 and four of 6000.
            Assert.Equal(new[] { 4000.0, 4000, 4000, 4000, 6000, 6000, 6000, 6000 }, walls.Select(w => Math.Round(w.StartPoint.DistanceTo(w.EndPoint))).OrderBy(l => l));
            // The upper storey stands on the ground floor, as the file places it.
            Assert.Equal(4, walls.Count(w => w.Ecs.CoordinateSystem3d.Origin.Z == 3200));
            // Single throws unless exactly one door was imported; that door must be anchored in
            // one of the imported walls.
            var door = objects.OfType<Door>().Single();
            Assert.Contains(door.AnchorWallId, walls.Select(w => w.ObjectId));
            Assert.Equal(1000, door.Width);
            // At least two windows must be anchored in imported walls; more are allowed.
            Assert.True(objects.OfType<Window>().Count(w => walls.Any(wall => wall.ObjectId == w.AnchorWallId)) >= 2);
            Assert.Equal(2, objects.OfType<Slab>().Count());
            Assert.Single(objects.OfType<RoofSlab>());
            Assert.Contains(objects.OfType<Autodesk.Aec.DatabaseServices.MultiViewBlockReference>(), m => m.Description == "Space");

            // The new drawing, left open, exports again.
            var again = Path.Combine(m_folder, "Again.ifc");
            // The same answers as the constructor's export, now run on the drawing the import left
            // active.
            Run("-IFCEXPORT", "P-001\nSample building\n" + again + "\n\n");
            var text = File.ReadAllText(again);
            // The escaped parenthesis counts entity constructors only; all eight walls are written
            // back.
            Assert.Equal(8, Regex.Matches(text, @"IFCWALLSTANDARDCASE\(").Count);
            Assert.Contains("IFCDOOR(", text);
            Assert.Contains("IFCCURTAINWALL(", text);
        }

        [Fact]
        public void Import_AsProject_MakesADrawingOfEachStorey_ThatTheBuildingReferences()
        {
            // After the three paths, these answers set the import options to the project import
            // that the test's name describes.
            var objects = Import(m_ifc, m_template, "O\nP\nY\nR\n\n");

            // Only four walls stay in the building's drawing; the other storey arrives as the
            // single block reference, raised to 3200, the height where the full import puts the
            // upper storey.
            Assert.Equal(4, objects.OfType<Wall>().Count());
            var xref = objects.OfType<BlockReference>().Single();
            Assert.Equal(3200, xref.BlockTransform.CoordinateSystem3d.Origin.Z);
            // The storey's file is named after the target drawing plus the level name; its walls
            // sit at Z 0 because the reference carries the elevation.
            var storey = Read(Path.Combine(m_folder, "Imported-Level (1).dwg"));
            Assert.Equal(4, storey.OfType<Wall>().Count(w => w.Ecs.CoordinateSystem3d.Origin.Z == 0));

            // The building's drawing exports the storey again, named as it was.
            var again = Path.Combine(m_folder, "Again.ifc");
            Run("-IFCEXPORT", "P-001\nSample building\n" + again + "\n\n");
            var text = File.ReadAllText(again);
            Assert.Equal(8, Regex.Matches(text, @"IFCWALLSTANDARDCASE\(").Count);
            // A storey entity whose name is 'Level (1)' and whose line ends with the elevation
            // 3200.
            Assert.Matches(@"IFCBUILDINGSTOREY\('[^']*',#\d+,'Level \(1\)'.*3200\.\);", text);
        }

        [Fact]
        public void Import_DrawsTheCurvesOfAGeometricSet()
        {
            // A proxy on the ground floor: a circle trimmed from 270 to 90 degrees the way of the circle, and an ellipse.
            var text = File.ReadAllText(m_ifc);
            // Id of the exported representation context, so the added shape representation refers
            // to an entity that exists.
            string context = Regex.Match(text, @"(#\d+)=IFCGEOMETRICREPRESENTATIONCONTEXT\(").Groups[1].Value;
            // Group 1 is the storey's id; group 2 is its second attribute, the owner history
            // reference, reused for the new proxy and relation.
            Match storey = Regex.Match(text, @"(#\d+)=IFCBUILDINGSTOREY\('[^']*',(#\d+)");
            // The new entities take ids 90001 to 90011 and go in just before the end of the data
            // section. If the file lacks that exact "ENDSEC;\nEND-ISO" text, Replace changes
            // nothing.
            File.WriteAllText(m_ifc, text.Replace("ENDSEC;\nEND-ISO", string.Join("\n",
                "#90001=IFCAXIS2PLACEMENT3D(#90002,$,$);", "#90002=IFCCARTESIANPOINT((0.,0.,0.));", "#90003=IFCCIRCLE(#90001,1000.);",
                "#90004=IFCTRIMMEDCURVE(#90003,(IFCPARAMETERVALUE(270.)),(IFCPARAMETERVALUE(90.)),.T.,.PARAMETER.);", "#90005=IFCELLIPSE(#90001,2000.,1000.);",
                $"#90006=IFCSHAPEREPRESENTATION({context},'Body','GeometricSet',(#90007));", "#90007=IFCGEOMETRICSET((#90004,#90005));",
                "#90008=IFCPRODUCTDEFINITIONSHAPE($,$,(#90006));", "#90009=IFCLOCALPLACEMENT($,#90001);",
                $"#90010=IFCBUILDINGELEMENTPROXY('3vB2YO$MX4xv5uCqZZG05x',{storey.Groups[2].Value},'Curves',$,$,#90009,#90008,$,$);",
                $"#90011=IFCRELCONTAINEDINSPATIALSTRUCTURE('3vB2YO$MX4xv5uCqZZG05y',{storey.Groups[2].Value},$,$,(#90010),{storey.Groups[1].Value});",
                "ENDSEC;\nEND-ISO")));

            Import(m_ifc, m_template);

            // Drawn in the proxy's block: the arc on the right of the centre, the ellipse as wide as its axes.
            var blocks = (BlockTable)HostApplicationServices.WorkingDatabase.BlockTableId.GetObject(OpenMode.ForRead);
            var curves = blocks.Cast<ObjectId>().SelectMany(id => ((BlockTableRecord)id.GetObject(OpenMode.ForRead)).Cast<ObjectId>())
                .Select(id => id.GetObject(OpenMode.ForRead)).OfType<Curve>().ToList();
            // Exactly two curves, arc first. The trimmed circle of radius 1000 runs with sense .T.
            // from 270 through 0 to 90 degrees, so its X extent is 0 to 1000. The 2000 by 1000
            // ellipse centred at the origin spans -2000 to 2000.
            Assert.Equal(new[] { 0.0, -2000 }, curves.Select(c => Math.Round(c.GeometricExtents.MinPoint.X)));
            Assert.Equal(new[] { 1000.0, 2000 }, curves.Select(c => Math.Round(c.GeometricExtents.MaxPoint.X)));
        }

        [Fact]
        public void Import_OfAMissingOrCorruptedFile_IsRefused()
        {
            var corrupted = Path.Combine(m_folder, "Corrupted.ifc");
            // The first 2000 characters of the exported file: it starts like IFC but breaks off.
            File.WriteAllText(corrupted, File.ReadAllText(m_ifc).Substring(0, 2000));

            // The file prompt gets the missing path, then the corrupted one on the next line;
            // since neither is read, no Imported.dwg is saved and Import returns null.
            Assert.Null(Import(Path.Combine(m_folder, "Missing.ifc") + "\n" + corrupted, m_template, ""));
            Assert.Contains("ERROR: Could not open the specified IFC file", m_output.ToString());
            Assert.Contains("ERROR: The file selected seems to be corrupted or could not be read", m_output.ToString());
        }

        [Fact]
        public void Import_LeavesOutTheTypesLeftOutInTheOptions()
        {
            // Option answers that clear the wall and slab types; the rest of the import goes
            // ahead.
            var objects = Import(m_ifc, m_template, "O\nO\nA\nN\nR\n\n");

            Assert.Empty(objects.OfType<Wall>());
            Assert.Empty(objects.OfType<Slab>());
        }

        [Fact]
        public void Import_IntoATemplateOfOtherUnits_SaysSoAndKeepsItWhenAsked()
        {
            var inches = Path.Combine(m_folder, "Imperial.dwt");
            // A copy of the template whose linear unit text says inches instead of millimetres, so
            // the units differ from the IFC data.
            File.WriteAllText(inches, File.ReadAllText(m_template).Replace("LinearUnit=Millimeter", "LinearUnit=Inches"));

            // The empty line and Y answer the prompts that follow the units warning; the walls are
            // imported all the same.
            var objects = Import(m_ifc, inches, "\nY\n");

            Assert.Contains("Units of drawing template do not match the units of the imported IFC data", m_output.ToString());
            Assert.Equal(8, objects.OfType<Wall>().Count());
        }
    }
}
