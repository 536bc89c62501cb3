using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.Interop.Controllers;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// The display configuration of an export: the drawing's active display configuration and its display set
    /// decide which display representation gives each class of object its geometry, and objects that the
    /// display set doesn't show are not exported. The configuration of each class is worked out once per export.
    /// </summary>
    public class OpObjectConfigManager : ICleanable, IInitializable, IRegistable
    {
        #region Data Members
        private static OpObjectConfigManager m_instance = new OpObjectConfigManager();
        private IDictionary<string, OpObjectConfig> m_configs = new Dictionary<string, OpObjectConfig>();
        private ObjectId m_dispRepSetId = ObjectId.Null;
        private string m_sDisplayConfigName = string.Empty;
        private ICollection<ObjectId> m_setDisplayReps = new HashSet<ObjectId>();
        #endregion

        #region Constructors
        private OpObjectConfigManager()
        {
        }

        public static OpObjectConfigManager GetInstance()
        {
            return m_instance;
        }
        #endregion

        #region Accessors
        /// <summary>
        /// The display set of the export, ObjectId.Null when the drawing has none.
        /// </summary>
        public ObjectId DispRepSetId
        {
            get { return m_dispRepSetId; }
        }

        /// <summary>
        /// The name of the display configuration of the export.
        /// </summary>
        public string DisplayConfigName
        {
            get { return m_sDisplayConfigName; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Reads the working drawing's active display configuration and its display set.
        /// </summary>
        public void InitdisplayConfig()
        {
            Cleanup();
            Database db = HostApplicationServices.WorkingDatabase;
            if (db == null)
                return;

            TransactionManager tm = db.TransactionManager;
            using (Transaction tr = tm.StartTransaction())
            {
                DisplayRepresentationManager dispRepMgr = new DisplayRepresentationManager(db);
                ObjectId configId = dispRepMgr.DisplayConfigurationId;
                DisplayConfiguration dispConfig = OpUtils.IsValidObjectId(configId) ? tm.GetObject(configId, OpenMode.ForRead) as DisplayConfiguration : null;
                if (dispConfig != null)
                {
                    m_sDisplayConfigName = dispConfig.Name;
                    m_dispRepSetId = dispConfig.DisplaySetId;
                    DisplaySet dispSet = OpUtils.IsValidObjectId(m_dispRepSetId) ? tm.GetObject(m_dispRepSetId, OpenMode.ForRead) as DisplaySet : null;
                    if (dispSet != null)
                    {
                        foreach (ObjectId id in dispSet.DisplayRepresentationIds)
                            m_setDisplayReps.Add(id);
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Gets the configuration of the entity's class: its display representations in the display set, the first
        /// of them as the primary one, and whether objects of the class are exported (the set shows them, or
        /// there is no display set to ask).
        /// </summary>
        public OpObjectConfig GetObjectConfig(Entity entity)
        {
            if (entity == null)
                return null;

            RXClass rxClass = entity.GetRXClass();
            OpObjectConfig config;
            if (m_configs.TryGetValue(rxClass.Name, out config))
                return config;

            config = new OpObjectConfig();
            if (entity.Database != null)
            {
                TransactionManager tm = entity.Database.TransactionManager;
                using (Transaction tr = tm.StartTransaction())
                {
                    DisplayRepresentationManager dispRepMgr = new DisplayRepresentationManager(entity.Database);
                    foreach (ObjectId id in dispRepMgr.GetAllDisplayRepresentationsWorkForSpecifiedClass(rxClass))
                    {
                        if (!m_setDisplayReps.Contains(id))
                            continue;
                        DisplayRepresentation dispRep = tm.GetObject(id, OpenMode.ForRead) as DisplayRepresentation;
                        if (dispRep == null)
                            continue;
                        config.DisplayRepList.Add(dispRep);
                        if (config.PrimaryDisplayRep == null)
                            config.PrimaryDisplayRep = dispRep;
                    }
                    tr.Commit();
                }
            }
            config.ToBeExported = m_setDisplayReps.Count == 0 || config.PrimaryDisplayRep != null;
            m_configs.Add(rxClass.Name, config);
            return config;
        }
        #endregion

        #region IRegistable members
        public void RegisterMe()
        {
            OpCleanupController.GetInstance().RegisterIntialize(this);
            OpCleanupController.GetInstance().RegisterOverall(this);
        }
        #endregion

        #region ICleanable members
        public void Cleanup()
        {
            foreach (OpObjectConfig config in m_configs.Values)
                config.Cleanup();
            m_configs.Clear();
            m_setDisplayReps.Clear();
            m_dispRepSetId = ObjectId.Null;
            m_sDisplayConfigName = string.Empty;
        }
        #endregion

        #region IInitializable members
        public void Initialize()
        {
            Cleanup();
        }
        #endregion
    }
}
