/*
 * In a 32-bit process, runs an OpMemoryWatchdogTask on its own thread and uses a timer to compare
 * that task's latest private and virtual load percentages against thresholds every 3 seconds. Each
 * tick where both loads exceed their thresholds increments a counter. When the counter passes the
 * maximum count, an OpImportAbortTask with Error and ErrorOOM is dispatched on a pooled task, then
 * the sampling thread and the timer are stopped. In any other process, Start and Stop only write a
 * message. Ticks below threshold do not reset the counter, so the exceedances need not be
 * consecutive.
 */
using System;
using System.Diagnostics;
using System.Threading;

using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.Common.Tasks;

using Autodesk.Aec.Ifc.Interop.Controllers;

namespace Autodesk.Aec.Ifc.Interop
{
    internal class OpVirtualMemoryWatchdog
    {
        private static readonly int s_MaxThresholdCountDefault = 2;
        private static readonly double s_VmUsageLoadPercentThresholdDefault = 85.0;
        private static readonly double s_PmUsageLoadPercentThresholdDefault = 60.0;
        /// <summary>
        /// The timer period in milliseconds is fixed here and does not depend on the sampling
        /// interval passed to the constructor.
        /// </summary>
        private const int s_CheckThresholdInterval = 3000;

        #region Constructors
        public OpVirtualMemoryWatchdog( double  pmThreshold, 
                                        double  vmThreshold, 
                                        int     maxThresholdCount, 
                                        int     interval)
        {
            // Only a pointer size of 4 sets m_Is32Bit. For any other size it stays false, and
            // Start and Stop do nothing beyond tracing.
            if (IntPtr.Size == 4)
                m_Is32Bit = true;
            if (IntPtr.Size == 8)
                DebugOutput("This is a 64-bit application, memory watchdog will not be started.");

            // Non-positive arguments fall back to the defaults. For example, (0, 90, -1, 500)
            // gives a private threshold of 60, a virtual threshold of 90, a maximum count of 2,
            // and a sampling interval that stays 3000 because 500 is not above 999.
            m_PmUsageLoadPercentThreshold = pmThreshold;
            if (m_PmUsageLoadPercentThreshold <= 0.0)
                m_PmUsageLoadPercentThreshold = s_PmUsageLoadPercentThresholdDefault;

            m_VmUsageLoadPercentThreshold = vmThreshold;
            if (m_VmUsageLoadPercentThreshold <= 0.0)
                m_VmUsageLoadPercentThreshold = s_VmUsageLoadPercentThresholdDefault;
                
            m_MaxThresholdCount = maxThresholdCount;
            if (m_MaxThresholdCount <= 0)
                m_MaxThresholdCount = s_MaxThresholdCountDefault;

            if (interval > 999) // at least one second
                m_Interval = interval;
        }
        #endregion Constructors

        #region Methods
        public void Start()
        {
            if (!m_Is32Bit)
            {
                DebugOutput("Not Starting. This is not a 32-bit application.");
                return;
            }

            try
            {
                OnStart();
            }
            catch (Exception ex)
            {
                DebugOutput(ex.Message);
            }
        }

        public void Stop()
        {
            if (!m_Is32Bit)
            {
                DebugOutput("Not Stopping. This is not a 32-bit application.");
                return;
            }

            try
            {
                OnStop();
            }
            catch (Exception ex)
            {
                DebugOutput(ex.Message);
            }
        }
        #endregion //Methods

        #region Implementation Members
        /// <summary>
        /// Does anything only when no sampling task exists. A second Start does nothing until Stop
        /// has cleared m_MemoryWatchWatchdogTask. The new OpMemoryWatchdogTask replaces
        /// m_MemoryWatchWatchdog, so later checks read the fresh instance's readings.
        /// </summary>
        private void OnStart()
        {
            if (m_MemoryWatchWatchdogTask == null)
            {
                m_MemoryWatchWatchdog = null;
                m_MemoryWatchWatchdog = new OpMemoryWatchdogTask(m_Interval);
                m_MemoryWatchWatchdogTask = new ThreadedTask(m_MemoryWatchWatchdog);
                m_MemoryWatchWatchdogTask.StartTask();
				
				// The first tick fires 3000 ms after creation, then every 3000 ms on a thread-pool
				// thread.
				if (m_CheckThresholdTimer == null)
				{
					m_CheckThresholdTimer = new System.Threading.Timer(new System.Threading.TimerCallback(OnCheckThresholdTimerTick), 
																		null, 
																		OpVirtualMemoryWatchdog.s_CheckThresholdInterval, 
																		OpVirtualMemoryWatchdog.s_CheckThresholdInterval);
				}
		
                DebugOutput("Virtual Memory Threshold % is " + m_VmUsageLoadPercentThreshold.ToString());

                DebugOutput("Up and running...");
            }
        }

        /// <summary>
        /// Asks the sampling thread to stop and disposes the timer so no further checks run.
        /// m_MemoryWatchWatchdog keeps its last instance until the next Start replaces it.
        /// </summary>
        private void OnStop()
        {
            if (m_MemoryWatchWatchdogTask != null)
            {
                m_MemoryWatchWatchdogTask.StopTask();
                m_MemoryWatchWatchdogTask = null;
            }

			if (m_CheckThresholdTimer != null)
			{
				m_CheckThresholdTimer.Dispose();
				m_CheckThresholdTimer = null;
			}

            DebugOutput("Has been shutdown");
        }

        private void OnCheckThresholdTimerTick(object state)
        {
            CheckThreshold();
        }

        /// <summary>
        /// Both loads must exceed their thresholds on the same tick. With the defaults, private 65%
        /// with virtual 88% counts, but private 55% with virtual 95% does not. Since the test is a
        /// strict greater-than, a maximum count of 2 triggers the abort on the third counting tick,
        /// at least about 9 seconds after the first.
        /// </summary>
        private void CheckThreshold()
        {
            if (m_MemoryWatchWatchdog != null)
            {
                OpMemoryWatchdogTask memoryWatchdogTask = m_MemoryWatchWatchdog as OpMemoryWatchdogTask;

                if ((memoryWatchdogTask                                         != null) &&
                    (memoryWatchdogTask.CurrentPrivateMemoryLoadPercent         > m_PmUsageLoadPercentThreshold) &&
                    (memoryWatchdogTask.CurrentVirtualMemoryLoadPercent         > m_VmUsageLoadPercentThreshold))
                {
                    ++m_currentThresholdCount;
                    DebugOutput("Virtual Memory Threshold REACHED count " + m_currentThresholdCount.ToString());

                    // An audible alert on each counting tick only when the configuration value is
                    // exactly 1.
                    if (OpConfiguration.VMThresholdAlert == 1) 
                        Console.Beep(900, 300);

                    if (m_currentThresholdCount > m_MaxThresholdCount)
                    {
                        // The message reports the last sampled private and virtual memory in GB
                        // and as percentages, followed by both thresholds, all to two decimal
                        // places.
                        string strAbortReason = "IFC Operation Aborted." + System.Environment.NewLine +
                                                String.Format("Last known Private Memory used was {0:F2}Gb or {1:F2}%.", 
                                                               memoryWatchdogTask.CurrentPrivateMemoryUsed,
                                                               memoryWatchdogTask.CurrentPrivateMemoryLoadPercent) + System.Environment.NewLine +
                                                String.Format("Last known Virtual Memory used was {0:F2}Gb or {1:F2}%.", 
                                                               memoryWatchdogTask.CurrentVirtualMemoryUsed,
                                                               memoryWatchdogTask.CurrentVirtualMemoryLoadPercent) + System.Environment.NewLine;

                        strAbortReason = strAbortReason + String.Format("Private Memory Threshold {0:F2}% and Virtual Memory Threshold {1:F2}% have been reached.",
                                                                        m_PmUsageLoadPercentThreshold,
                                                                        m_VmUsageLoadPercentThreshold) + System.Environment.NewLine;
                        // The abort is dispatched first. Stop then ends sampling and disposes the
                        // timer from inside this timer callback, and the counter is reset so a
                        // later Start begins from zero.
                        DispatchAbortOps(strAbortReason);
                        Stop();

                        m_currentThresholdCount = 0;
                    }
                }
            }
        }

        /// <summary>
        /// The abort task runs as a separate pooled task, so the timer callback does not wait for
        /// the controller state change. A failure to start that task is only traced.
        /// </summary>
        private void DispatchAbortOps(String abortReason)
        {
            ITask watchDogAbortTask = new OpImportAbortTask(ControllerState.Error, 
                                                            ControllerSubState.ErrorOOM, 
                                                            abortReason);

            ThreadedPoolTask watchDogAbortPoolTask = new ThreadedPoolTask(watchDogAbortTask);

            try
            {
                DebugOutput("Dispatching request to abort IFC operations...");
                watchDogAbortPoolTask.StartTask();
            }
            catch(Exception ex)
            {
                DebugOutput(ex.Message);
            }
        }

        private void DebugOutput(String str)
        {
            // Every message gets the same prefix and an extra trailing newline, so Trace output
            // shows a blank line between entries.
            str = String.Format("AecIfcInterop Watchdog: {0}", str) + System.Environment.NewLine;
            Trace.WriteLine(str);
        }

        #endregion

        #region Attributes
        ThreadedTask    m_MemoryWatchWatchdogTask;
        ITask           m_MemoryWatchWatchdog;
		
		private System.Threading.Timer m_CheckThresholdTimer;
        
        bool    m_Is32Bit;
        /// <summary>
        /// Grows by one on each tick above both thresholds and returns to zero only after an abort.
        /// </summary>
        int     m_currentThresholdCount = 0;
        int     m_MaxThresholdCount = s_MaxThresholdCountDefault;

        double  m_VmUsageLoadPercentThreshold = s_VmUsageLoadPercentThresholdDefault;
        double  m_PmUsageLoadPercentThreshold = s_PmUsageLoadPercentThresholdDefault;

        /// <summary>
        /// The sampling interval in milliseconds, kept unless the constructor receives a value of
        /// 1000 or more.
        /// </summary>
        int m_Interval = 3000;
        #endregion
    }
}
