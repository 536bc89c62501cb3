// Stand-in for the IFC framework's life-cycle interfaces (Autodesk.Aec.Ifc.Common.Interface) and
// its tasks (Autodesk.Aec.Ifc.Common.Tasks) that run a task on a thread of their own or of the pool.
using System.Threading;
using Autodesk.Aec.Ifc.Common.Interface;

namespace Autodesk.Aec.Ifc.Common.Interface
{
    public interface ICleanable
    {
        void Cleanup();
    }

    public interface IInitializable
    {
        void Initialize();
    }

    public interface IRegistable
    {
        void RegisterMe();
    }

    public interface ITask
    {
        void Execute();
        void Terminate();
    }
}

namespace Autodesk.Aec.Ifc.Common.Tasks
{
    public class ThreadedTask
    {
        private readonly ITask m_task;
        private Thread m_thread;

        public ThreadedTask(ITask task) { m_task = task; }

        public void StartTask()
        {
            m_thread = new Thread(m_task.Execute) { IsBackground = true };
            m_thread.Start();
        }

        public void StopTask()
        {
            m_task.Terminate();
            if (m_thread != null && m_thread.IsAlive)
                m_thread.Join(1000);
            m_thread = null;
        }
    }

    public class ThreadedPoolTask
    {
        private readonly ITask m_task;

        public ThreadedPoolTask(ITask task) { m_task = task; }

        public void StartTask() { ThreadPool.QueueUserWorkItem(_ => m_task.Execute()); }
    }
}
