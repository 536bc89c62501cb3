/*
 * Holds the state shared by object factories: the supported RX class list, a list of filtered
 * class names and the ids already created. All three are exposed as live lists that derived
 * factories fill and check. RegisterMe hands the factory to OpObjectFactoryManager.
 */
using System.Collections.Generic;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Aec.Ifc.Interop
{
    public abstract class OpObjectFactoryBase : IObjectFactory, IRegistable
    {
        private IList<OpObjectType> m_objectTypes = new List<OpObjectType>();
        private IList<string> m_filteredObjectTypes = new List<string>();
        private IList<ObjectId> m_cachedIds = new List<ObjectId>();

        public IList<OpObjectType> ObjectTypes
        {
            get { return m_objectTypes; }
        }

        public IList<string> FilteredObjectTypes
        {
            get { return m_filteredObjectTypes; }
        }

        public IList<ObjectId> CachedIds
        {
            get { return m_cachedIds; }
        }

        public void RegisterMe()
        {
            OpObjectFactoryManager.GetInstance().RegisterFactory(this);
        }

        public abstract OpObjectBase CreateObject(ObjectId id, Matrix3d transformation, TransactionManager tm, OpSpatialContainerBase container);

        public abstract OpObjectBase CreateObject(ObjectId id, Matrix3d transformation, TransactionManager tm, bool alwaysReturnObject, OpSpatialContainerBase container);

        public abstract OpObjectBase CreateObject(FwObjectBase fwObj);

        public abstract void Sort(ref ObjectIdCollection ids, TransactionManager tm);

        /// <summary>
        /// Opens the object for read and matches its exact RXClass against the registered types, so
        /// a subclass of a listed class is not accepted; an empty ObjectTypes list rejects
        /// everything.
        /// </summary>
        public virtual bool CanObjectBeHandled(ObjectId id, TransactionManager tm)
        {
            DBObject dbObj = tm.GetObject(id, OpenMode.ForRead);
            foreach (OpObjectType type in m_objectTypes)
            {
                var displayName = type.DisplayName;
                if (type.RxClass == dbObj.GetRXClass())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clearing lets ids that CreateObject already produced be created again.
        /// </summary>
        public void ClearCachedIds()
        {
            m_cachedIds.Clear();
        }
    }
}
