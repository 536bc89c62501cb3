/*
 * Builds OpCustomGeometry wrappers around mass elements and gives each a text description.
 * Geometry input is turned into a MassElement by the OpGeometryFactory singleton, moved by the
 * given transform, wrapped with its component index and types, and then described. The description
 * starts with the wrapper's id and type. For a single extruded-area or half-space solid, it also
 * carries the extrusion direction and a plane origin and normal. DisposeCustomGeometry disposes
 * every item of a list and then empties it.
 */
using System;
using System.Collections.Generic;
using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Common;

namespace Autodesk.Aec.Ifc.Interop
{
  public class OpModifierHelper
  {
    /// <summary>
    /// Tools
    /// </summary>
    ///
    private OpModifierHelper() { }

    public static OpCustomGeometry CreateCustomGeometry(FwGeometry geo, Matrix3d xForm, int componentIndex, OpCustomGeometryType type, OpCustomGeometryOperationType operationType)
    {
      try
      {
        Vector3d extrudDir = new Vector3d();
        // The factory returns the extrusion direction through the out parameter; in this method it
        // is used only to build the description.
        MassElement massE = OpGeometryFactory.GetInstance().CreateMassElement(geo, out extrudDir);
        massE.TransformBy(xForm);
        OpCustomGeometry opCustomGeom = new OpCustomGeometry(
          componentIndex,
          massE,
          type, operationType);
        SetCustomGeometryDescription(ref opCustomGeom, geo, extrudDir);
        return opCustomGeom;
      }
      catch (FwException e)
      {
        AppLogger.LogException(e);
        AppLogger.LogError("Custom Geometry not created!");
      }
      return null;
    }

    public static OpCustomGeometry CreateCustomGeometry(IList<FwGeometry> geoList, Matrix3d xForm, int componentIndex, OpCustomGeometryType type, OpCustomGeometryOperationType operationType)
    {
      OpCustomGeometry opCustomGeom = null;
      // A single item reuses the single-geometry overload, with its richer description and its
      // FwException handling. Two or more items are merged into one mass element whose description
      // has only the id and type. An empty list returns null.
      if (geoList.Count == 1)
      {
        opCustomGeom = CreateCustomGeometry(geoList[0], xForm, componentIndex, type, operationType);
      }
      else if (geoList.Count >= 2)
      {
        Vector3d extrudDir = new Vector3d();
        MassElement massE = OpGeometryFactory.GetInstance().CreateMassElement(geoList, out extrudDir);
        massE.TransformBy(xForm);
        opCustomGeom = new OpCustomGeometry(
          componentIndex,
          massE,
          type, operationType);
        SetCustomGeometryDescription(ref opCustomGeom);
      }
      return opCustomGeom;
    }

    public static OpCustomGeometry CreateCustomGeometry(
      MassElement massElement,
      OpCustomGeometryType type,
      OpCustomGeometryOperationType operationType,
      int componentIndex = -1)
    {
      OpCustomGeometry opCustomGeom = new OpCustomGeometry(
        componentIndex,
        massElement,
        type, operationType);
      SetCustomGeometryDescription(ref opCustomGeom);
      return opCustomGeom;
    }

    public static void DisposeCustomGeometry(ref IList<OpCustomGeometry> customGeometries)
    {
      foreach (OpCustomGeometry geom in customGeometries)
      {
        geom.Dispose();
      }
      // The list is cleared after disposal, so the caller is not left holding disposed objects.
      customGeometries.Clear();
    }

    private static void SetCustomGeometryDescription(ref OpCustomGeometry customGeom, FwGeometry geo, Vector3d extrusion)
    {
      // An extruded solid supplies its plane from its position's location and Z direction. A
      // half-space solid uses its base surface's location and normal instead. Any other geometry
      // gets only the id and type.
      if (geo is FwExtrudedAreaSolid)
      {
        FwExtrudedAreaSolid geoEx = geo as FwExtrudedAreaSolid;
        FwCoordinate posCoord = geoEx.Position;
        Point3d location = new Point3d(posCoord.Location.X, posCoord.Location.Y, posCoord.Location.Z);
        Vector3d normal = new Vector3d(posCoord.ZDir.X, posCoord.ZDir.Y, posCoord.ZDir.Z);
        customGeom.Description = EncryptDescription(customGeom.Id, customGeom.Type, extrusion, location, normal);
      }
      else if (geo is FwHalfSpaceSolid)
      {
        FwHalfSpaceSolid geoHS = geo as FwHalfSpaceSolid;
        FwSurface plane = geoHS.BaseSurface;
        FwPoint location = plane.GetLocation();
        FwVector normal = plane.GetNormal();
        Point3d commonLocation = new Point3d(location.X, location.Y, location.Z);
        Vector3d commonNormal = new Vector3d(normal.X, normal.Y, normal.Z);
        customGeom.Description = EncryptDescription(customGeom.Id, customGeom.Type, extrusion, commonLocation, commonNormal);
      }
      else
        SetCustomGeometryDescription(ref customGeom);
    }

    private static void SetCustomGeometryDescription(ref OpCustomGeometry customGeom)
    {
      customGeom.Description = EncryptDescription(customGeom.Id, customGeom.Type);
    }

    private static string EncryptDescription(int id, OpCustomGeometryType type,
      Vector3d extrudDir,
      Point3d cuttingPlaneOrigin, Vector3d cuttingPlaneNormal)
    {
      // The result is the id-and-type prefix, then the direction, origin and normal, separated by
      // single spaces; each vector or point appears as its own ToString text.
      string format = "{0} {1} {2} {3}";
      string desc = String.Format(format,
        EncryptDescription(id, type),
        extrudDir, cuttingPlaneOrigin, cuttingPlaneNormal);
      return desc;
    }

    private static string EncryptDescription(int id, OpCustomGeometryType type)
    {
      // For id 7 this gives "7", a space, and the type's enum text.
      return String.Format("{0} {1}", EncryptDescription(id), type);
    }

    private static string EncryptDescription(int id)
    {
      return String.Format("{0}", id);
    }
  }
}
