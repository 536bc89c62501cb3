// Stand-in for the IFC framework's direct translator of the technology preview
// (Autodesk.Aec.Ifc.FrameWork): it takes the data of the drawing's project, site and building and
// makes them the top of the model, where LoadQUALENIX finds them; and the interface of the
// plug-in's geometry factory.
using System.Collections.Generic;

namespace Autodesk.Aec.Ifc.FrameWork
{
    /// The plug-in's factory of geometry, registered with the framework.
    public interface IAecIfcGeometryFactory
    {
    }

    /// What the translator needs to know of the drawing and of its project.
    public class IAecIfcExportData
    {
        public string DwgFileName { get; set; }
        public string IfcFileName { get; set; }
        public string ProjectGuid { get; set; }
        public string ProjectName { get; set; }
        public string ProjectNumber { get; set; }
        public string ProjectDescription { get; set; }
        public string SiteGuid { get; set; }
        public string SiteName { get; set; }
        public string SiteDescription { get; set; }
        public string BuildingGuid { get; set; }
        public string BuildingName { get; set; }
    }

    public static class AecIfcTranslatorMgd
    {
        /// Makes the project, its site and the site's building in the configurator's model.
        public static void Export(FwConfigurator configurator, IAecIfcExportData data)
        {
            configurator.ResetModel();
            string guid = data.ProjectGuid, name = data.ProjectNumber ?? data.ProjectName;
            IList<FwUnit> units = new List<FwUnit> { new FwUnit(FwUnit.enumDrawingUnits.MILLIMETER) };
            var project = new FwProject(ref guid, ref name, ref units) { Longname = data.ProjectName, Description = data.ProjectDescription };
            project.Generate();

            FwCoordinate origin = FwCoordinate.Create3DIdentityCoordinate();
            var sitePlacement = new FwPlacement(ref origin);
            guid = data.SiteGuid; name = data.SiteName;
            var site = new FwSite(ref guid, ref name, ref sitePlacement) { Description = data.SiteDescription, AggregationParent = project };
            site.Generate();

            FwCoordinate buildingOrigin = FwCoordinate.Create3DIdentityCoordinate();
            FwProductBase relativeTo = site;
            var buildingPlacement = new FwPlacement(ref buildingOrigin, ref relativeTo);
            guid = data.BuildingGuid; name = data.BuildingName;
            var building = new FwBuilding(ref guid, ref name, ref buildingPlacement) { AggregationParent = site };
            building.Generate();
        }
    }
}
