/*
 * Keeps one export cache that is emptied on both Initialize and Cleanup, and hands out cached
 * objects by key, building and storing a new one through an export factory when the key misses.
 */
using Autodesk.AutoCAD.DatabaseServices;

using cm = Autodesk.Aec.Ifc.Common;
using fr = Autodesk.Aec.Ifc.FrameWork;
using Frame = Autodesk.Aec.Ifc.FrameWork;
using ct = Autodesk.Aec.Ifc.Interop.CacheManagement;
using res = Autodesk.Aec.Ifc.Interop.res;
using Autodesk.Aec.Ifc.Interop.Utils;
using Autodesk.Aec.Ifc.Common.Interface;



namespace Autodesk.Aec.Ifc.Interop
{
	public class OpSiteGeometryExportCacheManager : ct.ICacheManager, IInitializable
	{
		ct.ICache m_exportCache = new ct.OpCache();

		public void Initialize()
		{
			m_exportCache.Clear();
		}
		public void Cleanup()
		{
			m_exportCache.Clear();
		}

		public ct.ICacheable GetCachedObject(ct.IKey key, ct.ICacheableFactory factory)
		{
			ct.ICacheable cdObj = m_exportCache.GetItem(key);
			ct.ICacheableExportFactory ff = factory as ct.ICacheableExportFactory;

			// Only a miss calls the factory; a hit returns the stored object unchanged.
			if (cdObj == null)
			{
				cdObj = ff.CreateCachedObjectForExport(key);
				m_exportCache.AddItem(cdObj);
			}
			return cdObj;
		}
	}
}
