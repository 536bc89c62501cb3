/*
 * Keeps a single shared list that pairs drawing ObjectIds with IFC line numbers, and records each
 * object's runtime class name at the moment it is added. Add keeps both the ObjectId and the line
 * number unique across the list. The indexer returns 0 to mean "not mapped", and GetMap filters
 * entries by class name into a dictionary. RegisterMe hands the instance to the cleanup
 * controller, and Cleanup and Initialize both simply empty the list.
 */
using System;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.Customized;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// This classes keeps track of the mapping of the ObjectIds of AecBaseEntity objects to the
    /// Ifc Line numbers (uLong) assigned.
    /// </summary>
    public class OpMapAcDbObjectIdToIfcLineNumber : ICleanable, IInitializable, IRegistable
    {
        /// <summary>
        /// The single shared instance, created on the first GetInstance call and reused after that.
        /// </summary>
        private static OpMapAcDbObjectIdToIfcLineNumber m_instance = null;

        public static OpMapAcDbObjectIdToIfcLineNumber GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new OpMapAcDbObjectIdToIfcLineNumber();
            }

            return m_instance;
        }

        private OpMapAcDbObjectIdToIfcLineNumber()
        {
        }

        /// <summary>
        /// List of items
        /// </summary>
        private IList<Item> _ItemList;
        private IList<Item> ItemList
        {
            get
            {
                if (_ItemList == null)
                {
                    _ItemList = new List<Item>();
                }
                return _ItemList;
            }
        }

        public ulong this[ObjectId objectId]
        {
            get
            {
                if (!OpUtils.IsValidObjectId(objectId))
                {
                    return 0;
                }
                try
                {
                    // Single throws InvalidOperationException when nothing matches, and the catch
                    // turns that into 0. Because Add never stores 0, a 0 result can only mean the
                    // ObjectId is unmapped.
                    return ItemList.Single(itm => itm.ObjectId.Equals(objectId)).IfcLineNumber;
                }
                catch (InvalidOperationException)
                {
                    return 0;
                }
            }
        }

        public void Add(ObjectId objectId, ulong ifcLineNumber)
        {
            // Line number 0 is rejected, which keeps 0 free as the indexer's not-found value.
            if (!OpUtils.IsValidObjectId(objectId) || ifcLineNumber < 1)
            {
                return;
            }

            // A match on either key blocks the add, and the first mapping wins silently. For
            // example, adding (A, 5) when (B, 5) already exists is ignored, and so is adding (A,
            // 7) when (A, 5) exists.
            var resultSet = ItemList.Where(itm => itm.IfcLineNumber == ifcLineNumber || itm.ObjectId.Equals(objectId));
            if (resultSet != null && resultSet.Count() > 0)
            {
                return;
            }

            ItemList.Add(new Item
            {
                ObjectId = objectId,
                RXClassName = objectId.ObjectClass.Name,
                IfcLineNumber = ifcLineNumber
            });
        }

        public IDictionary<ObjectId, ulong> GetMap(RXClass rxClass)
        {
            if (null == rxClass)
            {
                return null;
            }

            // ToDictionary cannot meet a duplicate key because Add keeps ObjectIds unique. An
            // unmatched class gives an empty dictionary, while null is returned only for a null
            // class.
            return ItemList.Where(itm => itm.RXClassName.Equals(rxClass.Name)).ToDictionary(itm => itm.ObjectId, itm => itm.IfcLineNumber);
        }

        public void Clear()
        {
            ItemList.Clear();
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

        /// <summary>
        /// The instance is registered for both overall cleanup and initialization, and both paths
        /// reset it through Clear.
        /// </summary>
        public void RegisterMe()
        {
            OpCleanupController.GetInstance().RegisterOverall(this);
            OpCleanupController.GetInstance().RegisterIntialize(this);
        }
    }

    /// <summary>
    /// Holds one mapping record; RXClassName is the key that GetMap filters on.
    /// </summary>
    class Item
    {
        public ObjectId ObjectId { get; set; }
        public string RXClassName { get; set; }
        public ulong IfcLineNumber { get; set; }
    }
}
