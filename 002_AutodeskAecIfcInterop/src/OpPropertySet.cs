/*
 * Groups OpPropertySetData items under one fingerprint that is fixed at construction. It stores
 * them in CollectionBase's list and adds typed access on top.
 */
namespace Autodesk.Aec.Ifc.Interop
{
    public class OpPropertySet : System.Collections.CollectionBase
    {
        public OpPropertySet( OpPSetFingerPrint fingerPrint )
        {
            m_fingerPrint = fingerPrint;
        }

        public OpPSetFingerPrint FingerPrint
        {
            get { return m_fingerPrint; }
        }
        /// <summary>
        /// A bad index makes List[index] throw, and a non-OpPropertySetData item makes the as-cast
        /// yield null; either way the getter returns null.
        /// </summary>
        public OpPropertySetData this[int index]
        {
            get
            {
                try
                {
                    return (List[index] as OpPropertySetData);
                }
                catch
                {
                    return null;
                }
            }
            set { List[index] = value; }
        }
        public int Add( OpPropertySetData item )
        {
            int index = List.Add( item );
            return index;
        }

        private OpPSetFingerPrint m_fingerPrint = null;
    }
}
