/*
 * Works the IFCRESOURCEASSIGN dialog from tests. Assign gives DialogSteps.Run pairs of a form type
 * and a step for that form. New selects a tab and a tree node, clicks New on the node's context
 * menu and returns the object the property grid then shows, which the step fills in directly.
 * Press finds a button anywhere among a form's nested controls. The first test saves, reopens,
 * reads the dialog back and checks the export line by line with regular expressions.
 * HasAssignments looks for the data in model space's extension dictionary through a transaction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop;
using Autodesk.Aec.Ifc.Interop.Views;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Host;
using Xunit;

namespace Tests
{
    // IFCRESOURCEASSIGN on a copy of the plug-in's sample building: resources and assignments made
    // through the dialog's own handlers (a tree node's New, Apply, OK), kept in the saved drawing,
    // read back by the dialog and written by -IFCEXPORT.
    public class ResourceAssignTests : IDisposable
    {
        private readonly AcadHost m_host = new AcadHost();
        /// <summary>
        /// Deleted and recreated at construction, so each test starts with fresh copies of the
        /// sample drawings.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "ResourceAssignTests");
        private readonly string m_drawing;
        private readonly TextReader m_oldIn = Console.In;
        private readonly TextWriter m_oldOut = Console.Out;

        public ResourceAssignTests()
        {
            if (Directory.Exists(m_folder))
                Directory.Delete(m_folder, true);
            Directory.CreateDirectory(m_folder);
            foreach (var drawing in new[] { "Building.dwg", "Building-Upper.dwg" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, drawing), Path.Combine(m_folder, drawing));
            m_drawing = Path.Combine(m_folder, "Building.dwg");
            // Output goes to a throwaway writer that nothing reads; it only keeps the host's text
            // off the real console.
            Console.SetOut(new StringWriter());
            m_host.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AecIfcInterop.dll"));
            AcadHost.OpenDrawing(m_drawing);
        }

        public void Dispose()
        {
            m_host.Terminate();
            Console.SetIn(m_oldIn);
            Console.SetOut(m_oldOut);
        }

        // Runs IFCRESOURCEASSIGN, the steps done on its forms.
        private void Assign(params (Type form, Action<Form> step)[] steps)
        {
            DialogSteps.Run(m_host, "IFCRESOURCEASSIGN", steps);
        }

        private static TreeView Tree(Form dialog, string name)
        {
            return DialogSteps.Find<TreeView>(dialog, name);
        }

        // A right-click on the node of the tab's tree, then New on its menu: the resource or the
        // assignment made, as the property grid shows it.
        private static T New<T>(Form dialog, int tab, string tree, string node)
        {
            DialogSteps.Find<TabControl>(dialog, "tbCtrlResAssgn").SelectedIndex = tab;
            var view = Tree(dialog, tree);
            // Searches all levels of the tree; Single requires exactly one node with that key.
            view.SelectedNode = view.Nodes.Find(node, true).Single();
            // The same menu item key serves resource and assignment nodes.
            view.SelectedNode.ContextMenuStrip.Items["toolStripMenuItemNewResource"].PerformClick();
            // The cast throws if the grid shows an object of another type.
            return (T)DialogSteps.Find<PropertyGrid>(dialog, tab == 0 ? "pgResource" : "pgAssign").SelectedObject;
        }

        private static IEnumerable<Control> All(Control parent)
        {
            // Each control followed by all of its descendants, depth first, parent before
            // children.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        // The button of that name, or of that text (a task dialog's).
        private static void Press(Form form, string button)
        {
            // Throws if no button matches; matching on Text as well reaches buttons known only by
            // their caption, such as the task dialog's Close.
            All(form).OfType<Button>().First(b => b.Name == button || b.Text == button).PerformClick();
        }

        [Fact]
        public void Assignments_AreKeptInTheSavedDrawing_AndWrittenIntoTheExport()
        {
            Assign((typeof(AecIfcDialogExportAssignment), dialog =>
            {
                var address = New<IfcPostalAddress>(dialog, 0, "tvResource", "tnIfcPostalAddress");
                address.Address1 = "1 Main Street";
                address.City = "Springfield";
                var person = New<IfcPerson>(dialog, 0, "tvResource", "tnIfcPerson");
                person.Id = "AD-7";
                person.FamilyName = "Doe";
                person.GivenName = "Ann";
                person.Role = new IfcRole(enumIfcRole.ARCHITECT, null, null);
                var organization = New<IfcOrganization>(dialog, 0, "tvResource", "tnIfcOrganization");
                organization.Id = "ACME";
                organization.Name = "Acme Architects";
                // The organization refers to the address object made above, so the export can
                // point at the same postal address entity.
                organization.Address = address;
                var personAndOrganization = New<IfcPersonAndOrganization>(dialog, 0, "tvResource", "tnIfcPersonAndOrganization");
                personAndOrganization.Person = person;
                personAndOrganization.Organization = organization;

                var architect = New<IfcRelAssignsToActor>(dialog, 1, "tvAssignment", "tnProjectActor");
                architect.Name = "Architect of record";
                architect.RelatingActor = person;
                architect.Role = new IfcRole(enumIfcRole.USERDEFINED, "Lead designer", "Designs the building");
                // A user-defined role, once its row is selected in the grid (after another), has its name and
                // description writable.
                var grid = DialogSteps.Find<PropertyGrid>(dialog, "pgAssign");
                // Refresh lets the grid show the role just assigned before its rows are searched.
                grid.Refresh();
                var root = grid.SelectedGridItem;
                // Climbs from the selected row to the root so that the top-level rows can be
                // searched.
                while (root.Parent != null)
                    root = root.Parent;
                grid.SelectedGridItem = root.GridItems.Cast<GridItem>().Last();
                // Single requires exactly one top-level row whose value equals architect.Role.
                grid.SelectedGridItem = root.GridItems.Cast<GridItem>().Single(item => item.Value == architect.Role);
                // The property descriptor tells whether the grid lets UserDefinedRole be edited.
                Assert.False(TypeDescriptor.GetProperties(architect.Role)["UserDefinedRole"].IsReadOnly);
                var office = New<IfcRelAssignsToActor>(dialog, 1, "tvAssignment", "tnProjectActor");
                office.Name = "Design office";
                office.RelatingActor = organization;
                ((IfcAddress)Tree(dialog, "tvAssignment").Nodes["tnAddress"].Tag).Address = address;
                ((IfcOwnerHistory)Tree(dialog, "tvAssignment").Nodes["tnOwnerHistory"].Tag).OwningUser = personAndOrganization;
                var building = (IfcBuildingProperty)Tree(dialog, "tvIfcBuilding").Nodes.Find("tnBuilding", true).Single().Tag;
                building.LongName = "Sample house";
                building.Pset_BuildingCommon.NumberOfStoreys = 2;
                // BuildingPSetsToBeSet is a static configuration dictionary, so this flag outlives
                // the dialog and is still set when -IFCEXPORT runs.
                OpConfiguration.BuildingPSetsToBeSet["Pset_BuildingCommon"] = true;

                Press(dialog, "btApply");
                Press(dialog, "btOk");
            }));
            m_host.RunCommand("SAVE");

            AcadHost.OpenDrawing(m_drawing);
            Assign((typeof(AecIfcDialogExportAssignment), dialog =>
            {
                // Actors in node order, which is the order they were made.
                var actors = Tree(dialog, "tvAssignment").Nodes["tnProjectActor"].Nodes.Cast<TreeNode>().Select(n => (IfcRelAssignsToActor)n.Tag).ToList();
                Assert.Equal(new[] { "Architect of record", "Design office" }, actors.Select(a => a.Name));
                Assert.Equal("Doe", ((IfcPerson)actors[0].RelatingActor).FamilyName);
                Assert.Equal("Lead designer", actors[0].Role.UserDefinedRole);
                Assert.Equal("Acme Architects", ((IfcOrganization)actors[1].RelatingActor).Name);
                Assert.Equal("Springfield", ((IfcAddress)Tree(dialog, "tvAssignment").Nodes["tnAddress"].Tag).Address.City);
                Assert.Equal("Ann", ((IfcOwnerHistory)Tree(dialog, "tvAssignment").Nodes["tnOwnerHistory"].Tag).OwningUser.Person.GivenName);
                // Cancel, so reading the dialog back changes nothing.
                Press(dialog, "btCancel");
            }));

            var ifc = Path.Combine(m_folder, "Building.ifc");
            // Prompt answers: project number, name, target file and one empty answer.
            Console.SetIn(new StringReader("P-001\nSample building\n" + ifc + "\n\n"));
            m_host.RunCommand("-IFCEXPORT");
            var text = File.ReadAllText(ifc);
            // The id of the one entity of the file that the pattern gives whole.
            Func<string, string> entity = pattern =>
            {
                // Anchored with ^ and ;$ in multiline mode, so the pattern must match a whole
                // entity line; the assertion message is the pattern itself. Calls nest, so an id
                // found first, such as the ARCHITECT role's, becomes part of the next pattern.
                var found = Regex.Matches(text, @"^(#\d+)=" + pattern + ";$", RegexOptions.Multiline);
                Assert.True(found.Count == 1, pattern);
                return found[0].Groups[1].Value;
            };
            // Address1 goes into the address-lines list and City into the town, in the postal
            // address's attribute order, with other text attributes empty.
            var address = entity(@"IFCPOSTALADDRESS\(\$,\$,\$,'',\('1 Main Street'\),'','Springfield','','',''\)");
            // Identifier, family name, given name, then a role list holding the one ARCHITECT
            // role.
            var person = entity($@"IFCPERSON\('AD-7','Doe','Ann',\$,\$,\$,\({entity(@"IFCACTORROLE\(\.ARCHITECT\.,'',''\)")}\),\$\)");
            var organization = entity($@"IFCORGANIZATION\('ACME','Acme Architects','',\$,\({address}\)\)");
            // The owner history's first attribute is the person-and-organization built in the
            // dialog, as set through OwningUser.
            var history = entity($@"IFCOWNERHISTORY\({entity($@"IFCPERSONANDORGANIZATION\({person},{organization},\$\)")},#\d+,.*\)");
            // The project is owned by that history and named P-001 from the export answers.
            var project = entity($@"IFCPROJECT\('[^']+',{history},'P-001',.*\)");
            // Relates the project to an actor wrapping the person, with the user-defined role
            // carrying its name and description.
            entity($@"IFCRELASSIGNSTOACTOR\('[^']+',{history},'Architect of record',\$,\({project}\),\$,{entity($@"IFCACTOR\('[^']+',{history},\$,\$,\$,{person}\)")}," +
                entity(@"IFCACTORROLE\(\.USERDEFINED\.,'Lead designer','Designs the building'\)") + @"\)");
            // The office's actor wraps the organization, and its role is unset ($).
            entity($@"IFCRELASSIGNSTOACTOR\('[^']+',{history},'Design office',\$,\({project}\),\$,{entity($@"IFCACTOR\('[^']+',{history},\$,\$,\$,{organization}\)")},\$\)");
            // The building carries the name from the export answers, the long name set in the
            // dialog, .ELEMENT. composition and the shared address at the end.
            var building = entity($@"IFCBUILDING\('[^']+',{history},'Sample building',.*,'Sample house',\.ELEMENT\.,0\.,0\.,{address}\)");
            var storeys = entity(@"IFCPROPERTYSINGLEVALUE\('NumberOfStoreys',\$,IFCINTEGER\(2\),\$\)");
            // The Pset_BuildingCommon set holding NumberOfStoreys 2 is attached to the building
            // through a defining relation.
            entity($@"IFCRELDEFINESBYPROPERTIES\('[^']+',{history},\$,\$,\({building}\),{entity($@"IFCPROPERTYSET\('[^']+',{history},'Pset_BuildingCommon',\$,\(.*{storeys}.*\)\)")}\)");
        }

        [Fact]
        public void AnAssignmentWithoutActor_IsRefusedWithItsMessage_AndNotKept()
        {
            string message = null;
            Assign((typeof(AecIfcDialogExportAssignment), dialog =>
                   {
                       // An actor assignment left without an actor, then OK.
                       New<IfcRelAssignsToActor>(dialog, 1, "tvAssignment", "tnProjectActor");
                       Press(dialog, "btOk");
                   }),
                   (typeof(Form), taskDialog =>
                   {
                       message = taskDialog.Text + ": " + string.Join(" ", All(taskDialog).OfType<Label>().Select(l => l.Text));
                       Press(taskDialog, "Close");
                   }),
                   (typeof(AecIfcDialogExportAssignment), dialog => Press(dialog, "btCancel")));

            Assert.Equal("Invalid Resource: The Project Actor \"New Project Actor\" is not valid. A project actor assignment needs an actor.", message);
            // Cancel after the refusal leaves no assignment entry in the drawing.
            Assert.False(HasAssignments(HostApplicationServices.WorkingDatabase));
        }

        [Fact]
        public void Assignments_OfANewDrawing_AreKeptInIt()
        {
            // A new drawing's model space has no extension dictionary yet.
            var database = Autodesk.AutoCAD.ApplicationServices.DocumentCollectionExtension.Add(Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager, null).Database;
            Assign((typeof(AecIfcDialogExportAssignment), dialog =>
            {
                var organization = New<IfcOrganization>(dialog, 0, "tvResource", "tnIfcOrganization");
                organization.Name = "Acme Architects";
                New<IfcRelAssignsToActor>(dialog, 1, "tvAssignment", "tnProjectActor").RelatingActor = organization;
                Press(dialog, "btOk");
            }));

            // OK stores the data even though the model space started with no extension dictionary.
            Assert.True(HasAssignments(database));
        }

        // Whether the drawing keeps resources and assignments (in model space's extension dictionary).
        private static bool HasAssignments(Database database)
        {
            using (var transaction = database.TransactionManager.StartTransaction())
            {
                var modelSpace = (BlockTableRecord)transaction.GetObject(((BlockTable)transaction.GetObject(database.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                // IsNull is checked first, so a drawing that has no extension dictionary gives
                // false without opening anything.
                return !modelSpace.ExtensionDictionary.IsNull && ((DBDictionary)transaction.GetObject(modelSpace.ExtensionDictionary, OpenMode.ForRead)).Contains("AEC_IFC_RESOURCE_ASSIGNMENT");
            }
        }
    }
}
