using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.FrameWork;

namespace Autodesk.Aec.Ifc.Interop.Controllers
{
    /// <summary>
    /// Shares the styles between the objects of one export or import: on export the IFC type made of an
    /// AEC style (by style key), on import the AEC style made of an IFC type (by style key or IFC line).
    /// Named controllers keep apart the variants of one style, e.g. the doors swinging to the left or right.
    /// </summary>
    public class OpStyleController : ICleanable, IInitializable, IRegistable
    {
        private static OpStyleController m_instance = new OpStyleController();
        private static IDictionary<string, OpStyleController> m_namedControllers = new Dictionary<string, OpStyleController>();

        private IDictionary<object, FwStyleBase> m_fwStyles = new Dictionary<object, FwStyleBase>();
        private IDictionary<object, ObjectId> m_acadStylesByKey = new Dictionary<object, ObjectId>();
        private IDictionary<ulong, ObjectId> m_acadStylesByLine = new Dictionary<ulong, ObjectId>();

        private OpStyleController()
        {
        }

        public static OpStyleController GetInstance()
        {
            return m_instance;
        }

        /// <summary>
        /// The controller of the given variant of the styles, created on first use
        /// </summary>
        public static OpStyleController GetController(string name)
        {
            OpStyleController controller;
            if (!m_namedControllers.TryGetValue(name, out controller))
            {
                controller = new OpStyleController();
                m_namedControllers.Add(name, controller);
            }
            return controller;
        }

        #region Export
        /// <summary>
        /// IFC type of the style of the key: made by the adapter the first time, or each time when forced
        /// </summary>
        public FwStyleBase GetFwStyle(object styleKey, IStyleFactoryAdapter adapter, bool forceNew = false)
        {
            FwStyleBase fwStyle;
            if (!forceNew && m_fwStyles.TryGetValue(styleKey, out fwStyle))
            {
                return fwStyle;
            }

            fwStyle = adapter.CreateFwStyle() ?? adapter.CreateStandardFwStyle();
            if (fwStyle != null && !forceNew)
            {
                m_fwStyles[styleKey] = fwStyle;
            }
            return fwStyle;
        }

        public FwStyleBase GetFwStyle(ObjectId styleId, IStyleFactoryAdapter adapter, bool forceNew = false)
        {
            return GetFwStyle(new OpKeyStyleExport(styleId), adapter, forceNew);
        }
        #endregion

        #region Import
        /// <summary>
        /// AEC style of the key: the first time, a similar style of the drawing for the key's IFC type
        /// (whose name the adapter makes unique), else one made by the adapter; made each time when forced
        /// </summary>
        public ObjectId GetAcadStyle(object styleKey, IStyleFactoryAdapter adapter, bool forceNew = false)
        {
            ObjectId styleId;
            if (!forceNew && m_acadStylesByKey.TryGetValue(styleKey, out styleId) && OpUtils.IsValidObjectId(styleId))
            {
                return styleId;
            }

            OpKeyStyleImport importKey = styleKey as OpKeyStyleImport;
            styleId = forceNew || importKey == null || importKey.FwStyle == null ? ObjectId.Null : adapter.validateStyle(importKey.FwStyle);
            if (!OpUtils.IsValidObjectId(styleId))
            {
                styleId = CreateAcadStyle(adapter);
            }
            m_acadStylesByKey[styleKey] = styleId;
            return styleId;
        }

        /// <summary>
        /// AEC style of an IFC type: a similar style of the drawing, else one made by the adapter
        /// </summary>
        public ObjectId GetAcadStyle(FwStyleBase fwStyle, IStyleFactoryAdapter adapter, bool forceNew = false)
        {
            if (fwStyle == null)
            {
                return CreateAcadStyle(adapter);
            }

            ObjectId styleId = forceNew ? ObjectId.Null : FindInCache(fwStyle);
            if (OpUtils.IsValidObjectId(styleId))
            {
                return styleId;
            }

            if (!forceNew)
            {
                styleId = adapter.validateStyle(fwStyle);
            }
            if (!OpUtils.IsValidObjectId(styleId))
            {
                styleId = CreateAcadStyle(adapter);
            }

            m_acadStylesByLine[fwStyle.GetOdIfcLineNumber()] = styleId;
            return styleId;
        }

        /// <summary>
        /// AEC style already made of an IFC type, ObjectId.Null for none
        /// </summary>
        public ObjectId FindInCache(FwStyleBase fwStyle)
        {
            ObjectId styleId;
            if (fwStyle != null && m_acadStylesByLine.TryGetValue(fwStyle.GetOdIfcLineNumber(), out styleId) && OpUtils.IsValidObjectId(styleId))
            {
                return styleId;
            }
            return ObjectId.Null;
        }

        private static ObjectId CreateAcadStyle(IStyleFactoryAdapter adapter)
        {
            ObjectId styleId = adapter.CreateAcadStyle();
            IStdStyleFactoryAdapter stdAdapter = adapter as IStdStyleFactoryAdapter;
            if (!OpUtils.IsValidObjectId(styleId) && stdAdapter != null)
            {
                styleId = stdAdapter.CreateAcadStdStyle();
            }
            return styleId;
        }
        #endregion

        #region IRegistable, ICleanable, IInitializable
        public void RegisterMe()
        {
            OpCleanupController.GetInstance().RegisterIntialize(this);
            OpCleanupController.GetInstance().RegisterOverall(this);
        }

        public void Cleanup()
        {
            m_fwStyles.Clear();
            m_acadStylesByKey.Clear();
            m_acadStylesByLine.Clear();
            if (this == m_instance)
            {
                foreach (OpStyleController controller in m_namedControllers.Values)
                {
                    controller.Cleanup();
                }
            }
        }

        public void Initialize()
        {
            Cleanup();
        }
        #endregion
    }
}
