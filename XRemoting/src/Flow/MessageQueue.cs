using System.Collections.Generic;
using System.Threading;
using XRemoting.Data;

namespace XRemoting.Flow
{
    /// <summary>
    /// Cass that represent simple message queue. The main purpose of the class is to hide
    /// queues ops, in order to be able to replace the internal queue's implementation.
    /// </summary>
    public abstract class MessageQueue: System.IDisposable 
    {
        /// <summary>
        /// Protected queue. This is the main resource for the MessageQueue: in this queue 
        /// the MessageQueue class stores the messages.
        /// </summary>
        protected Queue<Message> queue;
        
        /// <summary>
        /// Discard policy for every messagequeue instance. Just read Discard policies topic
        /// for further information.
        /// </summary>
        protected QueueDiscardPolicy policy;

        /// <summary>
        /// Method to enqueue messages in the internal queue
        /// </summary>
        /// <param name="message">message to be enqueued</param>
        internal abstract void Enqueue(Message message);

        /// <summary>
        /// Get the number of the elements in the queue
        /// </summary>
        /// <returns>number of elements in the queue</returns>
        public int Count 
        {
            // The count is read without taking the lock.
            get { return queue.Count; }
        }

        /// <summary>
        /// Policy getter's method
        /// </summary>
        public QueueDiscardPolicy Policy
        {
            get { return policy; }
        }

        /// <summary>
        /// Forces to Clear the MessageQueue
        /// forcing to Clear the queue in a session context wont be safely, is not a good idea. 
        /// It can be used by connection in temporary queues.
        /// </summary>
        public void Clear() { lock (this) { queue.Clear(); } }
        
        /// <summary>
        /// Method to check the current discard policy for the current queue
        /// </summary>
        protected void CheckPolicy()
        {
            // The NeverDiscard policy type never discards, and a discard happens only when Count is
            // strictly greater than Limit.
            if (policy.PolicyType != QueuePolicyType.NeverDiscard)
            {
                if (queue.Count > policy.Limit)
                {
                    if (policy.PolicyType == QueuePolicyType.DiscardOldest)
                    {
                        // Dequeue messages in line
                        int amount = policy.DiscardAmount == -1 ? queue.Count : policy.DiscardAmount;
                        for (int i = 0; i < amount; i++)
                        {
                            // This stops early when the amount is larger than the number of
                            // messages queued.
                            if (queue.Count == 0) break;
                            queue.Dequeue();
                        }
                    }
                    if (policy.PolicyType == QueuePolicyType.DiscardNewest)
                    {
                        // amount of messages to discard
                        int amount = policy.DiscardAmount == -1 ? queue.Count : policy.DiscardAmount;
                        
                        // Clamping the amount keeps the subarray length from going negative.
                        if (amount > queue.Count) amount = queue.Count;
                        // ToArray returns the messages oldest first, so copying from index 0 keeps
                        // the oldest and drops the newest amount.
                        Message[] arr = queue.ToArray();
                        // Create a subarray
                        Message[] newMessagesArray = new Message[arr.Length - amount];
                        System.Array.Copy(arr, 0, newMessagesArray, 0, newMessagesArray.Length);
                        // Create the new Queue
                        queue = new Queue<Message>(newMessagesArray);
                    }
                }
            }
        }

        public abstract void Dispose();

        /// <summary>
        /// checks if the instance is diposed or not
        /// </summary>
        public abstract bool IsDisposed
        {
            get;
        }
    }

    /// <summary>
    /// When inherithing from message queue class, autodispatch queue is
    /// the message queue class which should be used.
    /// When an element is enqueued inside the queue, an autodispatch queue
    /// fires an event.
    /// </summary>
    public class AutoDispatchQueue : MessageQueue
    {
        /// <summary>
        /// Semaphore, this is an event to wait for enqueuing operation
        /// </summary>
        private readonly ManualResetEvent semaphore;
        
        /// <summary>
        /// Autodispatcher thread. Autodispatcher is the thread which waits for enqueing.
        /// When an element is enqueued by the class the method DefaultSink of the object
        /// is invoked. This means that autodispatch queue dispatch the message to the 
        /// object defined as proxy by the code
        /// </summary>
        private readonly Thread autodispatcher;

        private bool started;
        /// <summary>
        /// The dispatch loop runs while this is true, and setting it to false ends the loop after
        /// its current iteration.
        /// </summary>
        internal bool Started
        {
            get
            {
                return started;
            }
            set
            {
                started = value;
            }
        }

        // Use a delegate to invoke the client remote method
        /// <summary>
        /// Method used to dispatch an enqueued message.
        /// The delegate is about the proxy method which needs to be invoked
        /// </summary>
        private readonly MessageDequeuedDelegate clientMethod;

        /// <summary>
        /// Boolean parameter to identify if the AutoDispatchQueue object is disposed o not
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Delegate method representation
        /// </summary>
        /// <param name="message">Message representation to pass to our proxy methods</param>
        public delegate void MessageDequeuedDelegate(Message message);

        /// <summary>
        /// Constructor about autodispatch queue.
        /// It receives a method by the constructor, this are the delegates
        /// which are used by autodispatcher.
        /// </summary>
        /// <param name="messageDequeuedAddress">Proxy method for the dispatch</param>
        internal AutoDispatchQueue(MessageDequeuedDelegate messageDequeuedAddress)
            : base()
        {
            //discard policies
            policy = new QueueDiscardPolicy();

            clientMethod = messageDequeuedAddress;
            semaphore = new ManualResetEvent(false);
            // Internal queue
            queue = new Queue<Message>();
            // Started must be set before the thread starts, or the loop exits at once.
            Started = true;
            // Start the autodispather
            autodispatcher = new Thread(AutoDispatch);
            autodispatcher.Name = "AutoDispatcher";
            autodispatcher.IsBackground = true;
            autodispatcher.Start();
        }

        /// <summary>
        /// Basic constructor
        /// </summary>
        internal AutoDispatchQueue()
        {
            //discard policies
            policy = new QueueDiscardPolicy();

            // This constructor creates no thread, so messages queue up but are never dispatched.
            semaphore = new ManualResetEvent(false);
            // Internal queue
            queue = new Queue<Message>();
            Started = false;
        }
        
        internal override void Enqueue(Message message)
        {
            // The disposed check is made outside the lock, so an enqueue that races with Dispose
            // can still succeed.
            if (disposed) throw new System.ObjectDisposedException("AutoDispatchQueue");
            lock (this)
            {
                queue.Enqueue(message);
                // A manual-reset event stays signalled until the queue is empty, so one signal
                // covers a burst of messages.
                semaphore.Set();
            }
        }

        private void AutoDispatch()
        {
            while (Started)
            {
                semaphore.WaitOne();
                // This lets Dispose wake the thread and stop it without dequeuing anything more.
                if (disposed) break;
                Message firedMessage;
                lock (this)
                {
                    try
                    {
                        // Check what to do
                        CheckPolicy();
                        firedMessage = queue.Dequeue();
                    }
                    catch (System.Exception)
                    {
                        // Any failure, including an empty queue, becomes a skipped iteration.
                        firedMessage = null;
                    }
                    finally
                    {
                        // The event is reset only when the queue is empty, so the thread keeps
                        // looping while messages remain.
                        if (queue.Count == 0) semaphore.Reset();
                    }
                }
                // The delegate is called outside the lock so that Enqueue is not blocked, and an
                // exception from it skips that message only.
                try
                {
                    if (firedMessage != null) clientMethod(firedMessage);
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Method used to dispose of the object
        /// This could be in shutdown phase.
        /// Unwaits those pending threads in queue, unblocking the threads
        /// and making them to be continous
        /// </summary>
        public override void Dispose()
        {
            // Dispose does not join the thread or close the event. Setting the event wakes the
            // dispatcher so that it can see the disposed flag.
            lock (this)
            {
                // Stop autodispath
                started = false;
                // Signal the object as disposed
                disposed = true;
                // Unlock the object: or threads waiting for a message will stack.
                semaphore.Set();
            }
        }

        /// <summary>
        /// checks if the instance is diposed or not
        /// </summary>
        public override bool IsDisposed
        {
            get { return disposed; }
        }
    }
}
