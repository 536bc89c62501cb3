namespace Autodesk.Aec.Ifc.Interop.CacheManagement
{
    /// <summary>
    /// Key of a cached object: the caches find their items by Equals and GetHashCode of the key
    /// </summary>
    public interface IKey
    {
    }
}
