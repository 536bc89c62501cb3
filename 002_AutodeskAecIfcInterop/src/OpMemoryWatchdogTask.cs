/*
 * Samples the current process's memory in a loop until Terminate is called and keeps the latest
 * readings in fields that are exposed through read-only properties. Execute calls StartWatch. Each
 * pass refreshes the Process object, stores private and virtual memory in GB and as a percentage
 * of m_virtualMemGbMax, writes them with the responding status to Trace, and then sleeps m_Delay
 * milliseconds. Terminate sets a flag that the loop checks before each pass. The Process handle is
 * closed in a finally block when the loop ends.
 */
using System;
using System.Diagnostics;
using Autodesk.Aec.Ifc.Common.Interface;

namespace Autodesk.Aec.Ifc.Interop
{
	public class OpMemoryWatchdogTask : ITask
	{
		#region Constants 
		/// <summary>
		/// Bytes in one GB: 1024 * 1024 * 1024 = 1,073,741,824.
		/// </summary>
		const double c_GB = 1024 * 1024 * 1024;
		
		#endregion //Constants
		

		#region Constructors
        public OpMemoryWatchdogTask(int delay)
        {
            m_Delay = delay;
            m_ProcessToWatch = Process.GetCurrentProcess();
        }

        /// <summary>
        /// is3G raises the ceiling used for the load percentages from 2 GB to 3 GB. For example,
        /// 1.5 GB of virtual memory is 75% against 2 GB but 50% against 3 GB.
        /// </summary>
        public OpMemoryWatchdogTask(int delay, bool is3G)
        {
            m_Delay = delay;
            m_ProcessToWatch = Process.GetCurrentProcess();

            if (is3G)
                m_virtualMemGbMax = 3.0 * 1024 * 1024 * 1024;
        }
		#endregion Constructors

		#region Methods
        private void DebugOutputError(string strOutput)
        {
            DebugOutput(strOutput);
        }

        private void DebugOutput(string strOutput)
        {
            string strVMOutput = String.Format("{0}:{1}", Name, strOutput);
            Trace.WriteLine(strVMOutput);
        }
		#endregion //Methods

		#region ITask Members

		public String Name
		{
			get
			{
				return m_Name;
			}
		}

		/// <summary>
		/// Exceptions from StartWatch, whether a SecurityException or any other kind, are written
		/// to Trace, and Execute returns normally.
		/// </summary>
		public void Execute()
		{
            System.Console.WriteLine("OpMemoryWatchdogTask started");

			try
			{
                StartWatch();
			}
			catch (System.Security.SecurityException Sec)
			{
				DebugOutputError(Sec.Message);
			}
			catch (Exception Ex)
			{
				DebugOutputError(Ex.Message);
			}

            System.Console.WriteLine("OpMemoryWatchdogTask stopped");
		}

		/// <summary>
		/// This only sets the flag. The loop sees it at its next check, so stopping can lag by up
		/// to m_Delay plus one sampling pass.
		/// </summary>
		public void Terminate()
		{
			m_IsTerminated = true;
		}
		#endregion


		#region Implementation Members
		/// <summary>
		/// Returns without sampling if the task was terminated before it started.
		/// </summary>
		private void StartWatch()
		{
			if (m_ProcessToWatch == null)
				return;
			if (m_IsTerminated)
				return;

			double dOldValueVirtual = 0.0;
			double doldValueWorkingSet = 0.0;

			try
			{
				while (!m_IsTerminated)
				{
					// Refresh is needed because Process caches its property values; without it
					// every pass would report the first reading.
					m_ProcessToWatch.Refresh();

					DebugOutput(String.Format("{0} -", m_ProcessToWatch.ToString()));
					DebugOutput("-------------------------------------");

                    // Despite the local's name, this holds PrivateMemorySize64 in bytes.
                    doldValueWorkingSet = m_ProcessToWatch.PrivateMemorySize64;
                    m_privateMemGb = doldValueWorkingSet / c_GB;
                    DebugOutput(String.Format("  private memory usage : {0}[{1:F2}Gb]", doldValueWorkingSet.ToString(), m_privateMemGb));

					dOldValueVirtual = m_ProcessToWatch.VirtualMemorySize64;
                    // Virtual bytes minus private bytes, kept in bytes rather than GB.
                    m_unusedVM = dOldValueVirtual - doldValueWorkingSet;
                    DebugOutput(String.Format("  unused VM            : {0}", m_unusedVM.ToString()));

					m_virtualMemGb = dOldValueVirtual  / c_GB;
					DebugOutput(String.Format("  virtual memory usage : {0}[{1:F2}Gb]", dOldValueVirtual.ToString(), m_virtualMemGb));
					// Both operands are in bytes, so the units cancel. For example, 1.7 GB virtual
					// against the 2 GB default gives 1.7 * 100 / 2 = 85%.
					m_virtualMemLoadPercent = (dOldValueVirtual  * 100.0) / m_virtualMemGbMax;
					DebugOutput(String.Format("  virtual memory load  : {0:F2}%]", m_virtualMemLoadPercent));

                    // Private memory is measured against the same virtual-memory ceiling. For
                    // example, 1.2 GB private against 2 GB gives 60%.
                    m_privateMemLoadPercent = (doldValueWorkingSet * 100.0) / m_virtualMemGbMax;
                    DebugOutput(String.Format("  private memory load  : {0:F2}%]", m_privateMemLoadPercent));

					

					if (m_ProcessToWatch.Responding)
					{
						string strStatus = String.Format("{0} Status = Running", m_ProcessToWatch.ToString());
						DebugOutput(strStatus);
						// m_ProcessNameToWatch is never assigned in this class, so the prefix
						// stays empty.
						m_statusString = m_ProcessNameToWatch + strStatus;
					}
					else
					{
						string strStatus = String.Format("{0} Status = Not Responding", m_ProcessToWatch.ToString());
						DebugOutput(strStatus);
						m_statusString = m_ProcessNameToWatch + strStatus;
					}

					System.Threading.Thread.Sleep(m_Delay);
				}
			}
			finally
			{
				// Runs whether the loop ended through Terminate or through an exception, releasing
				// the handle before Execute reports it.
				if (m_ProcessToWatch != null)
					m_ProcessToWatch.Close();
			}
		}
		#endregion

		#region Public Methods
        public double CurrentVirtualMemoryUsed
        {
            get { return m_virtualMemGb; }
        }

        public double CurrentVirtualMemoryLoadPercent
        {
            get { return m_virtualMemLoadPercent;  }
        }

        public String StatusString
        {
            get { return m_statusString; }
        }

        public double PeakVirtualMemoryGb
        {
            get { return m_peakVirtualMemGb; }
        }

        public double PeakVirtualMemoryLoadPercent
        {
            get { return m_peakVirtualMemLoadPercent;  }
        }

        public double CurrentPrivateMemoryUsed
        {
            get { return m_privateMemGb; }
        }

        public double CurrentPrivateMemoryLoadPercent
        {
            get { return m_privateMemLoadPercent; }
        }

        public double UnusedVM
        {
            get { return m_unusedVM; }
        }
		#endregion //Public Methods


		#region member
		string		m_Name = "OpMemoryWatchdogTask";

        int m_Delay;
		/// <summary>
		/// Written by Terminate on the caller's thread and read by the loop on the watch thread.
		/// </summary>
		bool	m_IsTerminated;
        Process m_ProcessToWatch;
		string m_ProcessNameToWatch = string.Empty;

        /// <summary>
        /// These hold the most recent sample only. The properties return whatever the last
        /// completed pass assigned, or 0.0 before the first pass.
        /// </summary>
        double m_virtualMemGb = 0.0;
        double m_virtualMemLoadPercent = 0.0;
        double m_virtualMemGbMax = 2 * c_GB; // for 32-bit managed apps, maximum VM for user process is 2Gb
        double m_peakVirtualMemGb = 0.0;
        double m_peakVirtualMemLoadPercent = 0.0;
        double m_privateMemGb = 0.0;
        double m_unusedVM = 0.0;
        double m_privateMemLoadPercent = 0.0;
        String m_statusString = String.Empty;
		#endregion
    }
}
