/*
 * Runs an update operation's work on a thread of its own. Execute starts a new thread that records
 * the start time, calls the subclass's Do, records the end time and then raises
 * UpdateOperationFinishEvent on that same worker thread. UpdateDaemon calls Prepare first and
 * starts nothing when it returns false. It also subscribes to the event before calling Execute, so
 * the finish cannot be missed.
 */
using System;
using System.Threading;
namespace Evbetix.ClientAgent
{
    public abstract class AsynchronousUpdateOperation : UpdateOperation
    {
        private Thread m_thread;
        private DateTime m_startTime;
        private DateTime m_endTime;

        public abstract bool Prepare();
        
        protected abstract void Do();
        
        public sealed override bool IsSynchronousCall()
        {
            return false;
        }

        public sealed override void Execute()
        {
            // Each call creates a new thread, and m_thread keeps only the latest one, which is the
            // one Stop acts on.
            m_thread = new Thread(this.DoAndNotify);
            m_thread.Start();
        }

        private void DoAndNotify()
        {
            // StartTime and EndTime hold default DateTime values until the worker thread sets
            // them.
            m_startTime = DateTime.Now;

            Do();

            m_endTime = DateTime.Now;

            // Handlers run on the worker thread, so they must do their own locking, as
            // UpdateDaemon's handler does with its lock.
            if (UpdateOperationFinishEvent != null)
            {
                UpdateOperationFinishEvent(this, new UpdateOperationFinishEventArgs());
            }
        }

        public DateTime StartTime
        {
            get { return m_startTime; }
        }

        public DateTime EndTime
        {
            get { return m_endTime; }
        }

        public virtual void Stop()
        {
            if (m_thread!=null)
            {
                m_thread.Abort();
            }
        }

        public class UpdateOperationFinishEventArgs : EventArgs
        {
            public UpdateOperationFinishEventArgs()
            {
            }
        }

        public delegate void UpdateOperationFinishHandler(object sender, UpdateOperationFinishEventArgs args);

        public event UpdateOperationFinishHandler UpdateOperationFinishEvent;
    }
}
