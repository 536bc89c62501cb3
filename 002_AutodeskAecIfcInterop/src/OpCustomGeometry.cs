/*
 * Records a custom geometry entry that links a component index and a mass element to a geometry
 * type and an operation type, with an editable description. Each instance gets an Id from a shared
 * static generator when constructed, and disposing the instance disposes the mass element it
 * holds.
 */
using System;
using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Aec.Ifc.Interop
{
  public class OpCustomGeometry : IDisposable
  {
    private int m_id;
    private int m_componentIndex;
    private string m_description;
    private MassElement m_massElement;
    private OpCustomGeometryType m_type;
    private OpCustomGeometryOperationType m_operationType;

    /// <summary>
    /// Shared by every instance; holds the last Id handed out, so each new Id can be compared
    /// against it.
    /// </summary>
    private static int lastCustomGeometryId;

    /// <summary>
    /// This method generates an Id to associate elements with OpCustomGeometries.
    /// </summary>
    /// <returns>
    /// An Id built from the current time of day, differing from the last one given.
    /// </returns>
    private static int GenerateId()
    {
      DateTime now = DateTime.Now;
      // For example, 13:45:07.250 gives ((13*100+45)*100+7)*1000+250 = 134507250; the largest
      // value, 235959999, still fits in an int.
      int newCustomGeometryId =
        ((now.Hour * 100 // hours
        + now.Minute) * 100 // minutes
        + now.Second) * 1000 // seconds
        + now.Millisecond; // milliseconds
      // Two calls in the same millisecond, or a clock reading after midnight, would repeat or
      // lower the Id, so the last Id plus one is used instead.
      if (newCustomGeometryId <= lastCustomGeometryId)
      {
        newCustomGeometryId = lastCustomGeometryId + 1;
      }
      lastCustomGeometryId = newCustomGeometryId;
      return newCustomGeometryId;
    }

    public OpCustomGeometry(int componentIndex, MassElement masselement,
      OpCustomGeometryType type,
      OpCustomGeometryOperationType operationType)
    {
      m_id = GenerateId();
      m_componentIndex = componentIndex;
      m_description = string.Empty;
      m_massElement = masselement;
      m_type = type;
      m_operationType = operationType;
    }

    public int Id
    {
      get { return m_id; }
    }

    public int ComponenIndex
    {
      get { return m_componentIndex; }
    }

    public string Description
    {
      get { return m_description; }
      set { m_description = value; }
    }

    public MassElement MassElement
    {
      get { return m_massElement; }
    }

    public OpCustomGeometryType Type
    {
      get { return m_type; }
    }

    public OpCustomGeometryOperationType OperationType
    {
      get { return m_operationType; }
    }

    #region Dispose
    /// <summary>
    /// Set after the first pass, so later Dispose calls do nothing.
    /// </summary>
    private bool m_alreadyDisposedOpObjectBase = false;

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool isDisposing)
    {
      if (!m_alreadyDisposedOpObjectBase)
      {
        if (isDisposing)
        {
          // Only the explicit Dispose path releases the mass element, which this object treats as
          // its own.
          m_massElement.Dispose();
          m_massElement = null;
        }
        m_alreadyDisposedOpObjectBase = true;
      }
    }
    #endregion
  }
}
