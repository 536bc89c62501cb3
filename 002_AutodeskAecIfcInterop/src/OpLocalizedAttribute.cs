/*
 * Supplies component-model display names and descriptions that are looked up in resources each
 * time they are read, not fixed at compile time. Each attribute class lazily builds its own static
 * ResourceManager from a different resource type, so names and descriptions come from separate
 * resource sets.
 */
using System;
using System.ComponentModel;
using System.Resources;
using Autodesk.Aec.Ifc.Interop.res;

namespace Autodesk.Aec.Ifc.Interop
{
  internal class LocalizedDisplayNameAttribute : DisplayNameAttribute
  {
    private static ResourceManager s_resourceMan;

    private readonly string sResourceName;
    internal static ResourceManager RCManager
    {
      get
      {
        if (s_resourceMan == null)
        {
          var resourceMan = new ResourceManager(typeof(AecIfcDialogExportAssignment));
          s_resourceMan = resourceMan;
        }
        return s_resourceMan;
      }
    }
    public LocalizedDisplayNameAttribute(string resourceName)
    {
      this.sResourceName = resourceName;
    }
    public override string DisplayName
    {
      get
      {
        string sDispName = String.Empty;
        // Any exception from the lookup is swallowed and an empty string is returned; a name
        // missing from the resources instead yields null from GetString.
        try
        {
          sDispName = RCManager.GetString(this.sResourceName);
        }
        catch
        { ;}
        return sDispName;
      }
    }
  }
  internal class LocalizedDescriptionAttribute : DescriptionAttribute
  {
    private static ResourceManager s_resourceMan;

    private readonly string sResourceName;
    internal static ResourceManager RCManager
    {
      get
      {
        if (s_resourceMan == null)
        {
          var resourceMan = new ResourceManager(typeof(AecIfcInteropCommon));
          s_resourceMan = resourceMan;
        }
        return s_resourceMan;
      }
    }
    public LocalizedDescriptionAttribute(string resourceName)
    {
      this.sResourceName = resourceName;
    }
    public override string Description
    {
      get
      {
        string sDesc = String.Empty;
        // Same fallback as DisplayName: empty on exception, null when the resource name is absent.
        try
        {
          sDesc = RCManager.GetString(this.sResourceName);
        }
        catch
        { ;}
        return sDesc;
      }
    }
  }
}
