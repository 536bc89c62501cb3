/*
 * Hands out a unique display name for each object type: the first request for a type and base name
 * returns the name unchanged, and each repeat returns it with a running number appended. The
 * single shared instance keeps the counts in a dictionary keyed by type plus upper-cased name.
 * RegisterMe hands the instance to OpCleanupController's initialize and storey registrations.
 * Initialize and Cleanup both empty the dictionary, which restarts the numbering.
 */
using System.Collections.Generic;
using Autodesk.Aec.Ifc.Common.Interface;
using System;

namespace Autodesk.Aec.Ifc.Interop
{  
  class OpDictionaryNameManager : ICleanable, IInitializable, IRegistable
  {
    static OpDictionaryNameManager m_instance = new OpDictionaryNameManager();
    IDictionary<OpDictionaryNameKey, int> m_localDic = new Dictionary<OpDictionaryNameKey, int>();
    
    class OpDictionaryNameKey
    {
      Type m_ObjectType; 
      string m_sBaseName;

      #region Accessors
      public System.Type ObjectType
      {
        get 
        { 
          return m_ObjectType; 
        }
      }
      public string BaseName
      {
        get 
        {
          return m_sBaseName; 
        }
      }

      #endregion

      public OpDictionaryNameKey(Type objType, string sBaseName)
      {
        m_ObjectType = objType;
        // Upper-casing makes the key case-insensitive, so "Wall" and "wall" share one count; a
        // null base name throws here.
        m_sBaseName = sBaseName.ToUpper();
      }

      public override int GetHashCode()
      {
        int nHashCode = m_ObjectType.GetHashCode() ^ m_sBaseName.GetHashCode() ;
        return nHashCode;
      }
      public override bool Equals(object obj)
      {
        if (obj == null)
        {
          return false;
        }
        if (GetType() != obj.GetType())
        {
          return false;
        }
        OpDictionaryNameKey castedObj = (OpDictionaryNameKey)obj;
        if (!m_ObjectType.Equals(castedObj.ObjectType))
        {
          return false;
        }
        if (!m_sBaseName.Equals(castedObj.BaseName))
        {
          return false;
        }
        return true;
      }
    }
    private OpDictionaryNameManager()
    {
    }
    public static OpDictionaryNameManager GetInstance()
    {
      return m_instance;
    }
    public string GetName(Type objType, string sBaseName)
    {
      OpDictionaryNameKey key = new OpDictionaryNameKey(objType, sBaseName);
      int nValue = 1;
      // Example: GetName(t, "Door") returns "Door" and stores 1; a later GetName(t, "DOOR") finds
      // that entry, stores 2 and returns "DOOR (2)", keeping the caller's own casing in the
      // result.
      if (m_localDic.TryGetValue(key, out nValue))
      {
        nValue++;
        // update the entry
        m_localDic[key] = nValue;
        string sNewName = string.Format("{0} ({1})", sBaseName, nValue.ToString());
        return sNewName;
      }
      else
      {
        m_localDic.Add(key, 1);
        return sBaseName;
      }
    }

    #region IRegistable members
    public void RegisterMe()
    {
      OpCleanupController.GetInstance().RegisterIntialize(this);
      OpCleanupController.GetInstance().RegisterStorey(this);
    }
    #endregion

    #region ICleanable members
    public void Cleanup()
    {
      m_localDic.Clear();
    }
    #endregion

    #region IInitializable members
    public void Initialize()
    {
      // Clear dictionary
      m_localDic.Clear();
    }
    #endregion
  }
}
