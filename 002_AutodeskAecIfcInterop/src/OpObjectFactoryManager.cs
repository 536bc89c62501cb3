/*
 * Keeps an ordered registry of object factories and asks them, in registration order, to build an
 * interop object from a drawing object id with its transformation or from a framework object. The
 * id-based overloads take the first non-null result; the framework overload prefers a non-proxy
 * result and falls back to a proxy. ClearCachedIds forwards to every registered factory.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.Ifc.FrameWork;

namespace Autodesk.Aec.Ifc.Interop
{  
  public class OpObjectFactoryManager
  {
    static OpObjectFactoryManager m_instance = new OpObjectFactoryManager();
    IList<OpObjectFactoryBase> m_objectFactories = new List<OpObjectFactoryBase>();

    public static OpObjectFactoryManager GetInstance()
    {
      return m_instance;
    }

    public void Initialize()
    {
      m_objectFactories.Clear();
    }
    public void RegisterFactory(OpObjectFactoryBase factory)
    {
      // Contains uses the factory's equality, so registering the same factory twice leaves one
      // entry and keeps its original place in the search order.
      if (!m_objectFactories.Contains(factory))
      {
        m_objectFactories.Add(factory);
      }
    }

    public IList<OpObjectFactoryBase> ObjectFactories
    {
      get 
      {
        return m_objectFactories; 
      }
    }

    public OpObjectBase CreateObject(ObjectId  id, Matrix3d transformation, TransactionManager tm, OpSpatialContainerBase container)
    {
      OpObjectBase returnOb = null;
      // Iterates the shared instance's list, not this object's, so a manager made with the public
      // default constructor still uses the factories registered on GetInstance().
      foreach (OpObjectFactoryBase factory in OpObjectFactoryManager.GetInstance().ObjectFactories)
      {
        returnOb = factory.CreateObject(id, transformation, tm, container);
        // first creation will return;
        if (returnOb != null)
        {
          break;
        }
      }
      return returnOb;
    }

    public OpObjectBase CreateObject(ObjectId id, Matrix3d transformation, TransactionManager tm, bool alwaysReturnObject, OpSpatialContainerBase container)
    {
      OpObjectBase returnOb = null;
      foreach (OpObjectFactoryBase factory in OpObjectFactoryManager.GetInstance().ObjectFactories)
      {
        returnOb = factory.CreateObject(id, transformation, tm,alwaysReturnObject,container);
        // first creation will return;
        if (returnOb != null)
        {
          break;
        }
      }
      return returnOb;
    }

    public OpObjectBase CreateObject(FwObjectBase fwObj)
    {
      OpObjectBase ob = null;
      OpObjectBase proxyOb = null;
      foreach (OpObjectFactoryBase factory in OpObjectFactoryManager.GetInstance().ObjectFactories)
      {
        ob = factory.CreateObject(fwObj);
        // Example: if factories A, B, C return proxy P1, null, proxy P2, the result is P2, the
        // last proxy seen; had B returned a non-proxy object, it would have been returned at once.
        if (ob is OpProxy)
        {
          proxyOb = ob;
          continue;
        }
        else if (ob != null)
        {
          return ob;
        }
      }
      return proxyOb;
    } 
    public void ClearCachedIds()
    {
      foreach (OpObjectFactoryBase factory in OpObjectFactoryManager.GetInstance().ObjectFactories)
      {
        factory.ClearCachedIds();
      }
    }
  }
}
