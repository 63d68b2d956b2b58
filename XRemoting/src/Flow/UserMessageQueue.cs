using System;
using System.Threading;
using System.Collections.Generic;
using XRemoting.Data;

namespace XRemoting.Flow
{
    /// <summary>
    /// Queue that hands messages to consumer threads: producers enqueue and signal an event, and a
    /// consumer blocks in Dispatch until a message arrives or the wait times out.
    /// </summary>
    public class UserMessageQueue : MessageQueue
    {
        #region Ctors and dtor

        internal UserMessageQueue()
        {
            // The discard policy is kept on the base class and applied by CheckPolicy on every
            // dispatch.
            this.policy = new QueueDiscardPolicy();
            this.semaphore = new ManualResetEvent(false);
            this.queue = new Queue<Message>();
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Inserisce un messaggio in coda
        /// </summary>
        internal override void Enqueue(Message message)
        {
            lock(this)
            {
                this.queue.Enqueue(message);
                // The event is set inside the lock, so a waiting Dispatch cannot reset it between
                // this enqueue and the signal.
                this.semaphore.Set();
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Estrae il prossimo messaggio in coda
        /// </summary>
        public Message Dispatch(TimeSpan interval)
        {
            // A timeout returns null without taking the lock, so null means either a timeout or an
            // empty queue after the discard policy ran.
            bool isSignalled = this.semaphore.WaitOne(interval, false);
            Message result = null;

            if(isSignalled)
            {
                lock(this)
                {
                    /* Applico la politica di scarto messaggi */
                    base.CheckPolicy();

                    /* Estraggo il messaggio in attesa */
                    if(this.queue.Count > 0)
                    {
                        result = this.queue.Dequeue();
                    }
                    // The event is reset once the queue is drained, also by the discard policy
                    // or a clear, so further Dispatch calls return at once only while messages
                    // remain or after Dispose.
                    if(this.queue.Count == 0 && !this.disposed)
                        this.semaphore.Reset();
                }
            }

            return result;
        }
        
        /// <summary>
        /// Estrae il prossimo messaggio in coda
        /// </summary>
        public Message Dispatch(int milliseconds)
        {
            return Dispatch(TimeSpan.FromMilliseconds(milliseconds));
        }

        /// <summary>
        /// Estrae il prossimo messaggio in coda
        /// </summary>
        public Message Dispatch()
        {
            // Minus one milliseconds becomes an infinite wait, so this overload blocks until a
            // message arrives or the queue is disposed.
            return Dispatch(-1);
        }

        #endregion

        #region IDisposable Members

        public override void Dispose()
        {
            this.disposed = true;
            this.Clear();
            // The event is set after Clear so that blocked consumers wake up; they find an empty
            // queue and get null.
            this.semaphore.Set();
        }

        #endregion

        #region Public properties

        public override bool IsDisposed
        {
            get { return this.disposed; }
        }

        #endregion

        #region Private/protected members

        /// <summary>
        /// Evento bloccante
        /// </summary>
        private readonly ManualResetEvent semaphore;

        /// <summary>
        /// Esecuzione del dispose
        /// </summary>
        private bool disposed;

        #endregion
    }
}
