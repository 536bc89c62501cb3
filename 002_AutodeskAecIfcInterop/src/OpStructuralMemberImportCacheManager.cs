/*
 * Caches objects created during structural member import, looked up by IKey. GetCachedObject
 * returns an existing entry, or on a miss builds one through the import factory and stores it.
 * Initialize and Cleanup both empty the cache, so entries do not carry over from one run to the
 * next. MemberComponentSource bundles a member's start and end points, normal vector and swept
 * solid.
 */
using Autodesk.Aec.Modeler;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.Ifc.Interop.CacheManagement;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// The points, normal and solid are fixed at construction; only the 2D-directrix flag, false at
    /// first, can change later.
    /// </summary>
    class MemberComponentSource
    {
        public MemberComponentSource(Point3d startPoint, Point3d endPoint, Vector3d normVector, FwSweptSolid sweptSolid)
        {
            m_bIs2DDirectrix = false;
            m_StartPoint = startPoint;
            m_EndPoint = endPoint;
            m_NormalVector = normVector;
            m_SweptSolid = sweptSolid;
        }
        public bool Is2DDirectrix
        {
            get
            {
                return m_bIs2DDirectrix;
            }
            set
            {
                m_bIs2DDirectrix = value;
            }
        }
        public Point3d StartPoint
        {
            get
            {
                return m_StartPoint;
            }
        }
        public Point3d EndPoint
        {
            get
            {
                return m_EndPoint;
            }
        }
        public Vector3d NormalVector
        {
            get
            {
                return m_NormalVector;
            }
        }
        public FwSweptSolid SweptSolid
        {
            get
            {
                return m_SweptSolid;
            }
        }

        bool m_bIs2DDirectrix;
        Point3d m_StartPoint;
        Point3d m_EndPoint;
        Vector3d m_NormalVector;
        FwSweptSolid m_SweptSolid;
    }

    public class OpStructuralMemberImportCacheManager : ICacheManager, IInitializable
    {
        ICache m_structuralMemberImportCache = new OpCache();
        public void Initialize()
        {
            m_structuralMemberImportCache.Clear();
        }
        public void Cleanup()
        {
            m_structuralMemberImportCache.Clear();
        }
        public ICacheable GetCachedObject(IKey key, ICacheableFactory factory)
        {
            ICacheable theCachedObject = m_structuralMemberImportCache.GetItem(key);
            // Whenever the key is missing, the factory must implement ICacheableImportFactory;
            // otherwise the cast yields null and the create call fails.
            ICacheableImportFactory ctFac = factory as ICacheableImportFactory;
            if (theCachedObject == null)
            {
                theCachedObject = ctFac.CreateCachedObjectForImport(key);
                // The new object goes into the cache so later lookups can return it instead of
                // calling the factory again.
                m_structuralMemberImportCache.AddItem(theCachedObject);
            }

            return theCachedObject;
        }
    }


}
