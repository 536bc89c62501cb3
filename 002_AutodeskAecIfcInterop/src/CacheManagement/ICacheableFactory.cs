namespace Autodesk.Aec.Ifc.Interop.CacheManagement
{
    /// <summary>
    /// Creator of the cached objects, handed to ICacheManager.GetCachedObject: the cache managers
    /// ask it as ICacheableExportFactory or ICacheableImportFactory
    /// </summary>
    public interface ICacheableFactory
    {
    }
}
