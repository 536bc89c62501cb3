/*
 * Keeps a single shared record of which space ObjectId each IFC object line number maps to, and
 * which temporary container line number that object belongs to. Alongside this it keeps a list of
 * container numbers, each listed once in the order first seen. Add drops entries with invalid ids
 * or zero numbers, and also drops any entry whose object line number is already recorded. GetMap
 * returns one container's entries as object line number to ObjectId. Clear resets both lists
 * together, and RegisterMe hands the instance to the cleanup controller.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.Customized;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// This classes keeps track of the mapping of the ObjectIds of 
    /// SpaceObject/TpologyObject objects to the Ifc Line numbers (uLong) assigned.
    /// </summary>
    class OpMapObjIfcLineNumberToSpaceObjId : ICleanable, IInitializable, IRegistable
    {
        private static OpMapObjIfcLineNumberToSpaceObjId m_instance = null;

        public static OpMapObjIfcLineNumberToSpaceObjId GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new OpMapObjIfcLineNumberToSpaceObjId();
            }

            return m_instance;
        }

        private OpMapObjIfcLineNumberToSpaceObjId()
        {
        }

        /// <summary>
        /// List of items
        /// </summary>
        private IList<ContainerItem> _ItemList;
        private IList<ContainerItem> ItemList
        {
            get
            {
                if (_ItemList == null)
                {
                    _ItemList = new List<ContainerItem>();
                }
                return _ItemList;
            }
        }

        private IList<ulong> _TmpContainerList;
        /// <summary>
        /// The list is public and mutable, and Add appends each container number only once. For
        /// example, after Add(10, …) twice and then Add(12, …), the list holds [10, 12].
        /// </summary>
        public IList<ulong> TmpContainerList
        {
            get
            {
                if (_TmpContainerList == null)
                {
                    _TmpContainerList = new List<ulong>();
                }
                return _TmpContainerList;
            }
        }

        public void Add(ulong tmpContainerIfcLineNumber, ulong objIfcLineNumber, ObjectId objectId)
        {
            if (!OpUtils.IsValidObjectId(objectId) || tmpContainerIfcLineNumber < 1 || objIfcLineNumber < 1)
            {
                return;
            }

            // Only the object line number is checked here. The same ObjectId can therefore be
            // stored under several object line numbers, and in different containers; for example,
            // (10, 20, A) and (11, 21, A) are both kept.
            var resultSet = ItemList.Where(itm => itm.ObjectIfcLineNumber.Equals(objIfcLineNumber));
            if (resultSet != null && resultSet.Count() > 0)
            {
                return;
            }

            // The container is recorded only after every rejection check has passed, so a rejected
            // Add never leaves a container number behind.
            if (!TmpContainerList.Contains(tmpContainerIfcLineNumber))
            {
                TmpContainerList.Add(tmpContainerIfcLineNumber);
            }
            ItemList.Add(new ContainerItem
            {
                TempContainerIfcLineNumber = tmpContainerIfcLineNumber,
                ObjectIfcLineNumber = objIfcLineNumber,
                SpaceObjectId = objectId
            });
        }

        public IDictionary<ulong, ObjectId> GetMap(ulong tmpIfcLineNumber)
        {
            if (tmpIfcLineNumber < 1)
            {
                return null;
            }

            // Keys are unique because Add rejects repeated object line numbers, so ToDictionary
            // does not throw. An unknown container gives an empty dictionary, while null is
            // returned only for 0.
            return ItemList.Where(itm => itm.TempContainerIfcLineNumber.Equals(tmpIfcLineNumber)).
                ToDictionary(itm => itm.ObjectIfcLineNumber, itm => itm.SpaceObjectId);
        }

        public void Clear()
        {
            ItemList.Clear();
            // Both lists are cleared together so that TmpContainerList never names a container
            // whose entries are gone.
            TmpContainerList.Clear();
        }

        // ICleanable / IInitializable / IRegistable
        public void Cleanup()
        {
            Clear();
        }

        public void Initialize()
        {
            Clear();
        }

        public void RegisterMe()
        {
            // The instance is registered for overall cleanup and for initialization, and both
            // paths reset it through Clear.
            OpCleanupController.GetInstance().RegisterOverall(this);
            OpCleanupController.GetInstance().RegisterIntialize(this);
        }
    }

    /// <summary>
    /// Holds one record; TempContainerIfcLineNumber is the key that GetMap groups by.
    /// </summary>
    class ContainerItem
    {
        public ulong TempContainerIfcLineNumber { get; set; }
        public ulong ObjectIfcLineNumber { get; set; }
        public ObjectId SpaceObjectId { get; set; }
    }
}
