/*
 * Holds the export key for a door style. The key is the base key built from a style id, plus the
 * overall width, overall height, opening percentage and mirror flag. Equality, the hash code and
 * the text form all combine the base result with these four values.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.Ifc.Interop.CacheManagement;

namespace Autodesk.Aec.Ifc.Interop;

public class OpKeyStyleExportDoor : OpKeyStyleExportBase
{
	private double m_overallWidth;

	private double m_overallHeight;

	private double m_openingPercentage;

	private bool m_bIsMirrored;

	public double OverallWidth => m_overallWidth;

	public double OverallHeight => m_overallHeight;

	public double OpeningPercentage => m_openingPercentage;

	public bool IsMirrored => m_bIsMirrored;

	public OpKeyStyleExportDoor(ObjectId styleId, double overallWidth, double overallHeight, double openingPercentage, bool isMirrored)
		: base(styleId)
	{
		m_overallWidth = overallWidth;
		m_overallHeight = overallHeight;
		m_openingPercentage = openingPercentage;
		m_bIsMirrored = isMirrored;
	}

	public override bool Equals(object obj)
	{
		// The cast below is reached only when base.Equals returns true.
		if (!base.Equals(obj))
		{
			return false;
		}
		OpKeyStyleExportDoor opKeyStyleExportDoor = (OpKeyStyleExportDoor)obj;
		if (!object.Equals(StyleId, opKeyStyleExportDoor.StyleId))
		{
			return false;
		}
		// double.Equals compares exactly, so 900.0 and 900.0000001 differ, while two NaN values
		// count as equal, unlike with ==.
		if (!OverallWidth.Equals(opKeyStyleExportDoor.OverallWidth))
		{
			return false;
		}
		if (!OverallHeight.Equals(opKeyStyleExportDoor.OverallHeight))
		{
			return false;
		}
		if (!OpeningPercentage.Equals(opKeyStyleExportDoor.OpeningPercentage))
		{
			return false;
		}
		if (!IsMirrored.Equals(opKeyStyleExportDoor.IsMirrored))
		{
			return false;
		}
		return true;
	}

	public static bool operator ==(OpKeyStyleExportDoor? o1, OpKeyStyleExportDoor? o2)
	{
		if (o1 is null)
		{
			return o2 is null;
		}
		// o1 is non-null here, so the virtual Equals decides, including when o2 is null.
		return o1!.Equals(o2);
	}

	public static bool operator !=(OpKeyStyleExportDoor? o1, OpKeyStyleExportDoor? o2)
	{
		return !(o1 == o2);
	}

	public override int GetHashCode()
	{
		// Hashes the same four values that Equals compares, so equal keys give equal hashes.
		return base.GetHashCode() ^ OverallWidth.GetHashCode() ^ OverallHeight.GetHashCode() ^ OpeningPercentage.GetHashCode() ^ IsMirrored.GetHashCode();
	}

	public override string ToString()
	{
		return $"{base.ToString()} {OverallWidth} {OverallHeight} {OpeningPercentage} {IsMirrored}";
	}
}
