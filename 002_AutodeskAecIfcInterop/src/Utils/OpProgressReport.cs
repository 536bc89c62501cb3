using System.ComponentModel;
using Autodesk.Aec.Ifc.Interop.Views;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Progress of an export or import: the main progress counts the drawings (or files), the detail
    /// progress the objects of the current one. Every change is announced by PropertyChanged with the
    /// name of the property, which the progress dialog listens to; the dialog's workers also poll the
    /// percentages from their own threads.
    /// </summary>
    public class OpProgressReport : IProgressReport
    {
        #region Data Members
        private readonly object m_lock = new object();
        private int m_nMainElementCount;
        private int m_nMainElementTotal;
        private string m_sMainProgressDesc = string.Empty;
        private int m_nDetailElementCount;
        private int m_nDetailElementTotal;
        private string m_sDetailProgressDesc = string.Empty;
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region Main Progress
        public int MainElementCount
        {
            get { return m_nMainElementCount; }
            set { SetField(ref m_nMainElementCount, value, "MainElementCount"); }
        }

        public int MainElementTotal
        {
            get { return m_nMainElementTotal; }
            set { SetField(ref m_nMainElementTotal, value, "MainElementTotal"); }
        }

        public string MainProgressDesc
        {
            get { return m_sMainProgressDesc; }
            set { SetField(ref m_sMainProgressDesc, value ?? string.Empty, "MainProgressDesc"); }
        }

        public int GetMainProgressPercent()
        {
            lock (m_lock)
            {
                return GetPercent(m_nMainElementCount, m_nMainElementTotal);
            }
        }

        public string GetMainProgressDescription()
        {
            return m_sMainProgressDesc;
        }
        #endregion

        #region Detail Progress
        public int DetailElementCount
        {
            get { return m_nDetailElementCount; }
            set { SetField(ref m_nDetailElementCount, value, "DetailElementCount"); }
        }

        public int DetailElementTotal
        {
            get { return m_nDetailElementTotal; }
            set { SetField(ref m_nDetailElementTotal, value, "DetailElementTotal"); }
        }

        public string DetailProgressDesc
        {
            get { return m_sDetailProgressDesc; }
            set { SetField(ref m_sDetailProgressDesc, value ?? string.Empty, "DetailProgressDesc"); }
        }

        public int GetDetailProgressPercent()
        {
            lock (m_lock)
            {
                return GetPercent(m_nDetailElementCount, m_nDetailElementTotal);
            }
        }

        public string GetDetailProgressDescription()
        {
            return m_sDetailProgressDesc;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The share of count in total, from 0 to 100; nothing is done of an empty total.
        /// </summary>
        private static int GetPercent(int nCount, int nTotal)
        {
            if (nTotal <= 0)
                return 0;
            long nPercent = 100L * nCount / nTotal;
            return (int)(nPercent < 0 ? 0 : nPercent > 100 ? 100 : nPercent);
        }

        private void SetField<T>(ref T field, T value, string sPropertyName)
        {
            lock (m_lock)
            {
                if (Equals(field, value))
                    return;
                field = value;
            }
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(sPropertyName));
        }
        #endregion
    }
}
