/*
 * Caches door style data under keys built from door style parameters. Each of the two cache
 * managers looks a key up in its own OpCache. On a miss it asks the supplied factory to build an
 * ICacheable for that key and stores it, so later lookups with an equal key return the stored
 * object. OpDoorStyleParamsKey wraps an OpDoorStyleParams value, built from either an FwDoorStyle
 * or an AecIfcCacheNode, and compares by value, so door styles with matching parameters resolve to
 * the same entry. Initialize and Cleanup both empty the cache, so entries live only between those
 * calls.
 */
using System;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.Interop.CacheManagement;

namespace Autodesk.Aec.Ifc.Interop
{
   /// <summary>
   /// Export-side cache manager whose entries stay in its own OpCache until Initialize or Cleanup
   /// clears them.
   /// </summary>
   public class OpDoorExportCacheManager : ICacheManager, IInitializable
   {
      private ICache m_doorExportCache = new OpCache();

      public void Initialize()
      {
         m_doorExportCache.Clear();
      }

      public void Cleanup()
      {
         m_doorExportCache.Clear();
      }

      /// <summary>
      /// Returns the cached object for key. On a miss it casts the factory to
      /// ICacheableExportFactory, builds the object with CreateCachedObjectForExport and adds it,
      /// so a second call with an equal key gets the first object back without calling the factory.
      /// </summary>
      public ICacheable GetCachedObject(IKey key, ICacheableFactory factory)
      {
         ICacheable obj = m_doorExportCache.GetItem(key);
         var createFactory = factory as ICacheableExportFactory;

         if (obj == null)
         {
            // Not Found, so create one and add it to the cache
            obj = createFactory.CreateCachedObjectForExport(key);
            m_doorExportCache.AddItem(obj);
         }
         return obj;
      }
   }

 
   /// <summary>
   /// This class will cache the relations between the door style parameters
   /// and the door styles created on import.
   /// </summary>
   internal class OpDoorStyleImportCacheManager : ICacheManager, IInitializable
   {
      /// <summary>
      /// Each manager instance creates its own OpCache, so the export manager's entries and this
      /// manager's entries are held apart.
      /// </summary>
      private ICache m_cache = new OpCache();

      public void Initialize()
      {
         m_cache.Clear();
      }

      public void Cleanup()
      {
         m_cache.Clear();
      }

      /// <summary>
      /// Checks the cache for the matching object, if not found, the factory 
      /// is called to construct one.
      /// </summary>
      public ICacheable GetCachedObject(IKey key, ICacheableFactory factory)
      {
         // A hit returns at once, so the factory's type is checked only on a miss.
         ICacheable obj = m_cache.GetItem(key);
         
         if (obj == null)
         {
            // The type check runs before anything is created, so a factory of the wrong kind
            // throws ApplicationException and nothing is added to the cache.
            if (!(factory is ICacheableImportFactory))
               throw new ApplicationException("factory is not a ICacheableImportFactory");

            var createFactory = factory as ICacheableImportFactory;
            
            // Not Found, so create one and add it to the cache
            obj = createFactory.CreateCachedObjectForImport(key);
            m_cache.AddItem(obj);
         }
         return obj;
      }
   }

   /************************************************************
    * Implementation of the Cacheable Object for Door Styles
    ************************************************************/
   public class OpDoorStyleCacheImport : ICacheable
   {
      /// <summary>
      /// Key and style id are set once in the constructor and exposed read-only, both as properties
      /// and through the ICacheable methods.
      /// </summary>
      private IKey m_key;
      private ObjectId m_styleId;

      public IKey Key
      {
         get { return m_key; }
      }

      public ObjectId Value
      {
         get { return m_styleId; }
      }

      public OpDoorStyleCacheImport(IKey key, ObjectId value)
      {
         this.m_key = key;
         this.m_styleId = value;
      }

      public IKey GetKey()
      {
         return Key;
      }

      /// <summary>
      /// ObjectId is a struct, so it is boxed when returned as object.
      /// </summary>
      public object GetValue()
      {
         return Value;
      }

      public override string ToString()
      {
         return Key.ToString() + " " + Value.ToString();
      }

   }

   /// <summary>
   /// Struct that will encapsulate the door style
   /// parameters that will fully replicate the style.
   /// </summary>
   public struct OpDoorStyleParams
   {
      /// <summary>
      /// These ten fields make up a style's identity, and Equals and GetHashCode each use every one
      /// of them. A field added here must go into both, or equal parameter sets could hash
      /// differently.
      /// </summary>
      public double m_frameWidth;
      public double m_frameDepth;
      public double m_stopWidth;
      public double m_stopDepth;
      public double m_doorThickness;
      public double m_glassThickness;
      public int m_panelCount;
      public DoorType m_acadDoorType;
      public string m_description;
      public string m_keynote;


      /// <summary>
      /// Compares field by field and stops at the first difference. Doubles are compared exactly
      /// with Double.Equals, so a frame width of 0.1 and one of 0.1000001 give different parameter
      /// sets and therefore separate cache entries.
      /// </summary>
      public override bool Equals(object obj)
      {
         if (null == obj)
         {
            return false;
         }
         // Values of another type are rejected here, before the unboxing cast below, which would
         // otherwise throw InvalidCastException.
         if (GetType() != obj.GetType())
         {
            return false;
         }
         OpDoorStyleParams o2 = (OpDoorStyleParams)obj;
         if (!m_frameWidth.Equals(o2.m_frameWidth))
         {
            return false;
         }
         if (!m_frameDepth.Equals(o2.m_frameDepth))
         {
            return false;
         }
         if (!m_stopWidth.Equals(o2.m_stopWidth))
         {
            return false;
         }
         if (!m_stopDepth.Equals(o2.m_stopDepth))
         {
            return false;
         }
         if (!m_doorThickness.Equals(o2.m_doorThickness))
         {
            return false;
         }
         if (!m_glassThickness.Equals(o2.m_glassThickness))
         {
            return false;
         }
         if (!m_panelCount.Equals(o2.m_panelCount))
         {
            return false;
         }
         if (!m_acadDoorType.Equals(o2.m_acadDoorType))
         {
            return false;
         }
         if (!m_description.Equals(o2.m_description))
         {
            return false;
         }
         if (!m_keynote.Equals(o2.m_keynote))
         {
            return false;
         }
         return true;
      }

      /// <summary>
      /// Combines the field hashes with XOR, so equal parameter sets hash alike. XOR ignores order,
      /// so swapping the frame width and frame depth values gives the same hash, and Equals then
      /// tells such sets apart.
      /// </summary>
      public override int GetHashCode()
      {
         return m_frameWidth.GetHashCode() ^ 
            m_frameDepth.GetHashCode() ^ 
            m_stopWidth.GetHashCode() ^ 
            m_stopDepth.GetHashCode() ^ 
            m_doorThickness.GetHashCode() ^ 
            m_glassThickness.GetHashCode() ^
            m_panelCount.GetHashCode() ^ 
            m_acadDoorType.GetHashCode() ^
            m_description.GetHashCode() ^
            m_keynote.GetHashCode();
      }
   }
   
   /// <summary>
   /// This class represents the parameter key for a door style.
   /// </summary>
   public class OpDoorStyleParamsKey : IKey
   {
      /// <summary>
      /// The struct is held by value, so the DoorStyleParameters getter hands out a copy and the
      /// key's contents cannot be changed through it.
      /// </summary>
      private OpDoorStyleParams m_doorStyleParams;

      public OpDoorStyleParams DoorStyleParameters
      {
         get { return m_doorStyleParams; }
      }

      /// <summary>
      /// Creates the key to be used with the Door Style
      /// </summary>
      public OpDoorStyleParamsKey(FwDoorStyle fwStyle, OpDoorStyleParams doorStyleParams)
      {
         this.m_doorStyleParams = doorStyleParams;
      }

      public OpDoorStyleParamsKey(FwDoorStyle fwDoorStyle)
      {
         // Frame depth and width stay 0 when the style has no DoorFrame. The IFC node constructor
         // also yields 0 when lining properties are absent, so both sources can produce matching
         // keys.
         m_doorStyleParams.m_frameDepth = 0;
         m_doorStyleParams.m_frameWidth = 0;
         if (null != fwDoorStyle.DoorFrame)
         {
            m_doorStyleParams.m_frameDepth = fwDoorStyle.DoorFrame.Depth;
            m_doorStyleParams.m_frameWidth = fwDoorStyle.DoorFrame.Width;
         }
         m_doorStyleParams.m_stopDepth = fwDoorStyle.StopDepth;
         m_doorStyleParams.m_stopWidth = 0; // can't think of a way to calculate had to use ilogic for this.
         m_doorStyleParams.m_doorThickness = fwDoorStyle.DoorThickness;
         m_doorStyleParams.m_glassThickness = fwDoorStyle.GlassThickness;
         m_doorStyleParams.m_panelCount = fwDoorStyle.DoorPanels.Count;
         m_doorStyleParams.m_acadDoorType = OpDoorUtils.GetAcadDoorType(ref fwDoorStyle);
         // A null description or keynote becomes an empty string. This matches the String.Empty
         // defaults of the IFC node constructor, so a missing value on either side compares equal.
         m_doorStyleParams.m_description = fwDoorStyle.Description == null? String.Empty : fwDoorStyle.Description;
         m_doorStyleParams.m_keynote = fwDoorStyle.KeyNote == null? String.Empty : fwDoorStyle.KeyNote;
      }

      /// <summary>
      /// Reads the same parameters from an IFC cache node, defaulting numbers to 0 and text to an
      /// empty string when a value is absent. A null node throws ArgumentNullException before any
      /// read.
      /// </summary>
      public OpDoorStyleParamsKey(AecIfcCacheNode doorStyle)
      {
         if(null == doorStyle)
            throw new ArgumentNullException("doorStyle");
         
         // Frame depth comes from LiningDepth and frame width from LiningThickness of the
         // IfcDoorLiningProperties attributes.
         m_doorStyleParams.m_frameDepth = doorStyle.GetSpecialAttrValueOrDefault<double>("IfcDoorLiningProperties", "LiningDepth", 0);
         m_doorStyleParams.m_frameWidth = doorStyle.GetSpecialAttrValueOrDefault<double>("IfcDoorLiningProperties", "LiningThickness", 0);
         m_doorStyleParams.m_stopDepth = AecIfcCacheUtils.GetADTPropValueOrDefault<double>(doorStyle, "StopDepth", 0);
         m_doorStyleParams.m_stopWidth = 0; // can't think of a way to calculate had to use ilogic for this.
         m_doorStyleParams.m_doorThickness = AecIfcCacheUtils.GetADTPropValueOrDefault<double>(doorStyle, "DoorThickness", 0);
         m_doorStyleParams.m_glassThickness = AecIfcCacheUtils.GetADTPropValueOrDefault<double>(doorStyle, "GlassThickness", 0);
         // Panel count is the number of IfcDoorPanelProperties attributes on the node, so a node
         // with none gives 0.
         m_doorStyleParams.m_panelCount = doorStyle.GetSpecialAttributes("IfcDoorPanelProperties").Count();
         m_doorStyleParams.m_acadDoorType = OpDoorUtils.GetAcadDoorType(doorStyle);
         m_doorStyleParams.m_description = AecIfcCacheUtils.GetAttributeValueOrDefault<string>(doorStyle, AEC_IFC_STR.PROP_DESCRIPTION, String.Empty);
         m_doorStyleParams.m_keynote = AecIfcCacheUtils.GetADTPropValueOrDefault<string>(doorStyle, AEC_IFC_STR.PROP_KEYNOTE, String.Empty);
      }

      /// <summary>
      /// Keys are equal when they share a runtime type and their parameter structs are equal; the
      /// struct's Equals does the field comparison.
      /// </summary>
      public override bool Equals(object obj)
      {
         if (null == obj)
         {
            return false;
         }
         if (GetType() != obj.GetType())
         {
            return false;
         }
         OpDoorStyleParamsKey o2 = (OpDoorStyleParamsKey)obj;
         if (!DoorStyleParameters.Equals(o2.DoorStyleParameters))
         {
            return false;
         }
         
         return true;
      }

      /// <summary>
      /// Two null keys are equal, and a null key never equals a non-null one. Otherwise the check
      /// falls to Equals, so == and Equals agree.
      /// </summary>
      public static bool operator ==(OpDoorStyleParamsKey o1, OpDoorStyleParamsKey o2)
      {
         if (ReferenceEquals(o1, null)) return ReferenceEquals(o2, null);
         return o1.Equals(o2);
      }

      public static bool operator !=(OpDoorStyleParamsKey o1, OpDoorStyleParamsKey o2)
      {
         return !(o1 == o2);
      }
            

      /// <summary>
      /// Uses the struct's hash, so keys that are Equal also hash alike, as .NET hash tables
      /// require.
      /// </summary>
      public override int GetHashCode()
      {
         return DoorStyleParameters.GetHashCode();
      }
   }

}
