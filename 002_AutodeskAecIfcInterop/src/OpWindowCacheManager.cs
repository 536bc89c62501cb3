using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.Aec.Arch.DatabaseServices;

using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.Interop.res;
using Autodesk.Aec.Ifc.Interop.CacheManagement;
using Autodesk.Aec.Geometry;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Grouped all export caches into one class to help maintenance
    /// </summary>
    public class OpWindowExportCacheManager : ICacheManager, IInitializable
    {
        /// <summary>
        ///  Cache constructor creates
        /// </summary>
        public OpWindowExportCacheManager()
        {
        }

        public void Initialize()
        {
            // Both Initialize and Cleanup empty the cache, so entries from one run are never
            // reused by the next.
            m_windowExportCache.Clear();
        }

        public void Cleanup()
        {
            m_windowExportCache.Clear();
        }

        /// <summary>
        /// Returns the cached object for the key, creating and caching it if missing
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public ICacheable GetCachedObject(IKey key, ICacheableFactory factory)
        {
            ICacheable cachedObject = m_windowExportCache.GetItem(key);

            // The factory is consulted only on a cache miss. A hit returns the stored object
            // without touching the factory.
            ICacheableExportFactory clbkFactory = factory as ICacheableExportFactory;

            if (cachedObject == null)
            {
                cachedObject = clbkFactory.CreateCachedObjectForExport(key);

                // We want to keep the cache in sync with IFC
                // because there may be validity checks before AEC can be exported
                m_windowExportCache.AddItem(cachedObject);
            }

            return cachedObject;
        }

        ICache m_windowExportCache = new OpCache();
    }

    /// <summary>
    /// Grouped the window style import cache into one class to help maintenance
    /// </summary>
    internal class OpWindowStyleImportCacheManager : ICacheManager, IInitializable
    {
        public void Initialize()
        {
            m_cache.Clear();
        }

        public void Cleanup()
        {
            m_cache.Clear();
        }

        /// <summary>
        /// Returns the cached object for the key, creating and caching it if missing
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public ICacheable GetCachedObject(IKey key, ICacheableFactory factory)
        {
            ICacheable cachedObject = m_cache.GetItem(key);

            if (cachedObject == null)
            {
                // verify type
                if (factory is ICacheableImportFactory == false)
                {
                    throw new ApplicationException("factory is not a ICacheableImportFactory");
                }

                ICacheableImportFactory clbkFactory = factory as ICacheableImportFactory;

                cachedObject = clbkFactory.CreateCachedObjectForImport(key);

                // We want to keep the cache in sync with IFC
                // because there may be validity checks before AEC can be imported
                m_cache.AddItem(cachedObject);
            }

            return cachedObject;
        }

        ICache m_cache = new OpCache();
    }

    /// <summary>
    /// Struct holds all parameters of a window style. A window style can be a window style
    /// that is already defined in the Import or Export IFC, or a window style that
    /// will be created from Import but was too incomplete so that default settings
    /// are used.
    /// </summary>
    public struct OpWindowStyleParams
    {
        public double m_frameWidth;
        public double m_frameDepth;
        public int m_panelCount;
        public double m_glassThickness;
        public WindowType m_acadWindowType;
        public string m_description;
        public string m_keynote;

        /// <summary>
        /// Two window style parameter sets are equal when all their fields are equal
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            OpWindowStyleParams param = (OpWindowStyleParams)obj;

            // Doubles are compared exactly, so 0.1 and 0.1000000001 give different styles and
            // separate cache entries.
            if (m_frameWidth.Equals(param.m_frameWidth) == false)
            {
                return false;
            }
            if (m_frameDepth.Equals(param.m_frameDepth) == false)
            {
                return false;
            }
            if (m_glassThickness.Equals(param.m_glassThickness) == false)
            {
                return false;
            }
            if (m_panelCount.Equals(param.m_panelCount) == false)
            {
                return false;
            }
            if (m_acadWindowType.Equals(param.m_acadWindowType) == false)
            {
                return false;
            }
            // This assumes description and keynote are non-null. Both key constructors always set
            // them to a string, never null.
            if (m_description.Equals(param.m_description) == false)
            {
                return false;
            }
            if (m_keynote.Equals(param.m_keynote) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// This is for distributing window into separate cache hash bucket. Hash
        /// collisions are allowed: objects with the same hash code are compared
        /// with Equals() to determine if they are equal.
        /// </summary>
        public override int GetHashCode()
        {
            // XOR for integers is involved because GetHashCode() function returns int32
            return m_frameWidth.GetHashCode() ^ m_frameDepth.GetHashCode() ^
                   m_glassThickness.GetHashCode() ^ m_panelCount.GetHashCode() ^
                   m_acadWindowType.GetHashCode() ^ m_description.GetHashCode() ^
                   m_keynote.GetHashCode();
        }
    }

     public class OpWindowStyleParamsKey : IKey
     {
        /// <summary>
        /// The property returns this struct by value, so callers get a copy and cannot change the
        /// key's parameters.
        /// </summary>
        OpWindowStyleParams m_windowStyleParams;
        public OpWindowStyleParams WindowStyleParameters
        {
            get
            {
                return m_windowStyleParams;
            }
        }

        public OpWindowStyleParamsKey(FwWindowStyle fwWindowStyle)
        {
            // A style without a frame gets depth and width 0, so it keys the same as a style whose
            // frame measures 0 x 0.
            m_windowStyleParams.m_frameDepth = 0;
            m_windowStyleParams.m_frameWidth = 0;
            if (fwWindowStyle.WindowFrame != null)
            {
                m_windowStyleParams.m_frameDepth = fwWindowStyle.WindowFrame.Depth;
                m_windowStyleParams.m_frameWidth = fwWindowStyle.WindowFrame.Width;
            }

            m_windowStyleParams.m_glassThickness = fwWindowStyle.GlassThickness;
            m_windowStyleParams.m_panelCount = fwWindowStyle.WindowPanels.Count;
            m_windowStyleParams.m_acadWindowType = OpWindowUtils.DetermineAcadWindowType(ref fwWindowStyle);
            // Null becomes empty so the parameters' Equals and GetHashCode can call methods on the
            // string. A null and an empty description give the same key.
            m_windowStyleParams.m_description = fwWindowStyle.Description == null ? String.Empty : fwWindowStyle.Description;
            m_windowStyleParams.m_keynote = fwWindowStyle.KeyNote == null ? String.Empty : fwWindowStyle.KeyNote;
        }

        public OpWindowStyleParamsKey(AecIfcCacheNode windowStyle)
        {
            if (windowStyle == null)
            {
                throw new ArgumentNullException(nameof(windowStyle));
            }

            // Missing attributes default to 0.0, matching the zero used for a frameless
            // FwWindowStyle, so both constructors can produce equal keys for the same style.
            m_windowStyleParams.m_frameDepth = windowStyle.GetSpecialAttrValueOrDefault<double>(
                OpWindowUtils.s_customPset_WindowFrame,
                OpWindowUtils.s_winFrameProp_LiningDepth,
                0.0
                );
            m_windowStyleParams.m_frameWidth = windowStyle.GetSpecialAttrValueOrDefault<double>(
                OpWindowUtils.s_customPset_WindowFrame,
                OpWindowUtils.s_winFrameProp_LiningThickness,
                0.0
                );

            m_windowStyleParams.m_glassThickness = windowStyle.GetADTPropValueOrDefault<double>(
                OpWindowUtils.s_winStyleADTProp_GlassThickness,
                0.0
                );
            // The panel count is the number of window panel property sets, and is 0 when there are
            // none.
            m_windowStyleParams.m_panelCount = windowStyle.GetSpecialAttributes(
                    OpWindowUtils.s_customPset_WindowPanel
                ).Count();
            m_windowStyleParams.m_acadWindowType = OpWindowUtils.DetermineAcadWindowType(windowStyle);
            m_windowStyleParams.m_description = windowStyle.GetAttributeValueOrDefault<String>(
                AEC_IFC_STR.PROP_DESCRIPTION, String.Empty
                );
            // Keynote falls back to empty for the same reason as description.
            m_windowStyleParams.m_keynote = windowStyle.GetADTPropValueOrDefault<String>(
                AEC_IFC_STR.PROP_KEYNOTE, String.Empty
                );
        }

        /// <summary>
        /// Keys are equal when their window style parameters are equal
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            OpWindowStyleParamsKey key = (OpWindowStyleParamsKey)obj;
            // Equality is defined only by the style parameters.
            if (WindowStyleParameters.Equals(key.WindowStyleParameters) == false)
            {
                return false;
            }

            return true;
        }

        public static bool operator ==(
            OpWindowStyleParamsKey o1,
            OpWindowStyleParamsKey o2)
        {
            // A null left operand is equal only to another null. A null right operand reaches
            // Equals, which returns false.
            if (ReferenceEquals(o1, null))
            {
                return ReferenceEquals(o2, null);
            }

            return o1.Equals(o2);
        }

        public static bool operator !=(
            OpWindowStyleParamsKey o1,
            OpWindowStyleParamsKey o2)
        {
            return !(o1 == o2);
        }

        public override int GetHashCode()
        {
            // Uses the same fields as Equals, so keys that are equal always hash alike.
            return this.WindowStyleParameters.GetHashCode();
        }
     }

     /// <summary>
     /// This class stores IFC Window Style information
     /// </summary>
     public class OpWindowStyleCacheImport : ICacheable
     {
        IKey m_key;
        /// <summary>
        /// The ObjectId of the window style that belongs to this key.
        /// </summary>
        ObjectId m_styleId;

        public IKey Key
        {
            get
            {
                return m_key;
            }
        }

        public ObjectId Value
        {
            get
            {
                return m_styleId;
            }
        }

        /// <param name="key"></param>
        /// <param name="value"></param>
        public OpWindowStyleCacheImport(IKey key, ObjectId value)
        {
            m_key = key;
            m_styleId = value;
        }

        public IKey GetKey()
        {
            return this.Key;
        }

        public object GetValue()
        {
            return this.Value;
        }

        public override string ToString()
        {
            // Key's own ToString is used as is.
            return Key.ToString() + " " + Value.ToString();
        }
    }
}
