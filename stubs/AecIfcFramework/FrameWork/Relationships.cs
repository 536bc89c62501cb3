// Stand-in for the IFC framework's relationship helpers (Autodesk.Aec.Ifc.FrameWork): zones and
// occupants assigned to spaces, containment in spaces, classification associations, space
// boundaries, wall connections, actors of the project and calendar dates, each kept as a
// relationship of the model between line numbers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Aec.Ifc.FrameWork
{
    /// A relationship of the model: its kind, the relating object and the related ones.
    public class FwRelationship : FwEntity
    {
        public const string GroupAssignment = "IfcRelAssignsToGroup";
        public const string ActorAssignment = "IfcRelAssignsToActor";
        public const string SpatialContainment = "IfcRelContainedInSpatialStructure";
        public const string TemporaryContainment = "TemporaryContainment";
        public const string ClassificationAssociation = "IfcRelAssociatesClassification";
        public const string SpaceBoundary = "IfcRelSpaceBoundary";
        public const string WallConnection = "IfcRelConnectsPathElements";

        public FwRelationship(string kind, ulong relating, IEnumerable<ulong> related)
        {
            Kind = kind; Relating = relating; Related = related.ToList();
        }

        public string Kind { get; private set; }
        public ulong Relating { get; private set; }
        public List<ulong> Related { get; private set; }
        public FwConnectionGeometry ConnectionGeometry { get; set; }
        public int Level { get; set; } = 1;
        public enumInternalOrExternal InternalOrExternal { get; set; }
        public enumWallConnectionType RelatingConnectionType { get; set; }
        public enumWallConnectionType RelatedConnectionType { get; set; }
        public FwCompositeCurve CommonEdge { get; set; }
        public override string GetOdIfcClassName() { return Kind; }
    }

    /// The relationships of the current model.
    public static class FwRelationships
    {
        private static readonly List<FwRelationship> m_all = new List<FwRelationship>();

        public static IList<FwRelationship> All { get { return m_all; } }

        public static FwRelationship Add(FwRelationship relationship)
        {
            m_all.Add(relationship);
            FwConfigurator.GetInstance().AddToModel(relationship);
            return relationship;
        }

        public static int RemoveAll(Predicate<FwRelationship> match) { return m_all.RemoveAll(match); }
        public static void Clear() { m_all.Clear(); }
    }

    public enum enumInternalOrExternal { NOTDEFINED, INTERNAL, EXTERNAL }

    public class FwZoneHelper
    {
        private static readonly FwZoneHelper m_instance = new FwZoneHelper();
        public static FwZoneHelper GetInstance() { return m_instance; }

        public void CreateOdZoneAssignment(ulong zoneLine, IList<ulong> members) { FwRelationships.Add(new FwRelationship(FwRelationship.GroupAssignment, zoneLine, members)); }
    }

    public class FwOccupantHelper
    {
        private static readonly FwOccupantHelper m_instance = new FwOccupantHelper();
        public static FwOccupantHelper GetInstance() { return m_instance; }

        public void CreateOdOccupantAssignment(ulong occupantLine, IList<ulong> members) { FwRelationships.Add(new FwRelationship(FwRelationship.ActorAssignment, occupantLine, members)); }
    }

    public class FwSpaceContainmentHelper
    {
        private static readonly FwSpaceContainmentHelper m_instance = new FwSpaceContainmentHelper();
        public static FwSpaceContainmentHelper GetInstance() { return m_instance; }

        public void CreateOdSpaceContainment(ulong spaceLine, IList<ulong> elements) { FwRelationships.Add(new FwRelationship(FwRelationship.SpatialContainment, spaceLine, elements)); }

        /// Takes the elements out of the temporary container that held them.
        public void RemoveOdTempContainment(ulong containerLine, IList<ulong> elements)
        {
            foreach (FwElementBase element in elements.Select(FwConfigurator.GetInstance().GetEntity).OfType<FwElementBase>())
            {
                if (element.Container != null && element.Container.GetOdIfcLineNumber() == containerLine)
                    element.Container = null;
            }
            foreach (FwRelationship r in FwRelationships.All.Where(r => r.Relating == containerLine))
                r.Related.RemoveAll(elements.Contains);
            FwRelationships.RemoveAll(r => r.Relating == containerLine && r.Related.Count == 0);
        }
    }

    public class FwClassificationReferenceHelper
    {
        private static readonly FwClassificationReferenceHelper m_instance = new FwClassificationReferenceHelper();
        public static FwClassificationReferenceHelper GetInstance() { return m_instance; }

        /// Associates the object with each of the classification references.
        public void CreateOdRelAssociates(ulong objectLine, IList<ulong> classificationLines)
        {
            foreach (ulong c in classificationLines)
                FwRelationships.Add(new FwRelationship(FwRelationship.ClassificationAssociation, c, new[] { objectLine }));
        }
    }

    public class FwSpaceBoundaryHelper
    {
        public void CreateOdSpaceBoundary(ulong spaceLine, ulong elementLine, FwConnectionGeometry geometry)
        {
            CreateOdSpaceBoundary(spaceLine, elementLine, geometry, 1, enumInternalOrExternal.NOTDEFINED);
        }

        public void CreateOdSpaceBoundary(ulong spaceLine, ulong elementLine, FwConnectionGeometry geometry, int level, enumInternalOrExternal internalOrExternal)
        {
            FwRelationships.Add(new FwRelationship(FwRelationship.SpaceBoundary, spaceLine, new[] { elementLine })
            {
                ConnectionGeometry = geometry, Level = level, InternalOrExternal = internalOrExternal
            });
        }
    }

    public class FwWallConnectionGeometryHelper
    {
        private static readonly FwWallConnectionGeometryHelper m_instance = new FwWallConnectionGeometryHelper();
        public static FwWallConnectionGeometryHelper GetInstance() { return m_instance; }

        public void createOdConnection(ulong wallLine, ulong connectedWallLine, enumWallConnectionType type, enumWallConnectionType connectedType, FwCompositeCurve commonEdge)
        {
            FwRelationships.Add(new FwRelationship(FwRelationship.WallConnection, wallLine, new[] { connectedWallLine })
            {
                RelatingConnectionType = type, RelatedConnectionType = connectedType, CommonEdge = commonEdge
            });
        }

        /// The connections of the wall, seen from that wall.
        public IList<WallConnection> wallOdConnectionQuery(ulong wallLine)
        {
            var result = new List<WallConnection>();
            foreach (FwRelationship r in FwRelationships.All.Where(r => r.Kind == FwRelationship.WallConnection))
            {
                if (r.Relating == wallLine)
                    result.Add(new WallConnection(r.Related[0], r.RelatingConnectionType, r.RelatedConnectionType));
                else if (r.Related.Contains(wallLine))
                    result.Add(new WallConnection(r.Relating, r.RelatedConnectionType, r.RelatingConnectionType));
            }
            return result;
        }
    }

    public class FwProjectActorHelper
    {
        private static readonly FwProjectActorHelper m_instance = new FwProjectActorHelper();
        public static FwProjectActorHelper GetInstance() { return m_instance; }

        public void CreateProjectActor(FwProject project, FwRelAssignsToActor actor)
        {
            actor.RelatedObject = project;
            FwConfigurator.GetInstance().AddToModel(actor);
        }

        public IList<FwRelAssignsToActor> GetProjectActors(FwProject project)
        {
            return FwConfigurator.GetInstance().Entities.OfType<FwRelAssignsToActor>().Where(a => a.RelatedObject == project).ToList();
        }
    }

    public class FwCalendarDateHelper
    {
        private static readonly FwCalendarDateHelper m_instance = new FwCalendarDateHelper();
        public static FwCalendarDateHelper GetInstance() { return m_instance; }

        /// The day, month and year of a date value; false when the value is no date.
        public bool GetOdCalendarDate(object value, ref int day, ref int month, ref int year)
        {
            if (!(value is DateTime))
                return false;
            var date = (DateTime)value;
            day = date.Day; month = date.Month; year = date.Year;
            return true;
        }
    }
}
