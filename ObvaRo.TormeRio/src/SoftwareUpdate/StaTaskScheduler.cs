using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ObvaRo.TormeRio.SoftwareUpdate
{
    /// <summary>
    /// Provides a task scheduler that runs tasks on a dedicated STA thread.
    /// </summary>
    public sealed class StaTaskScheduler : TaskScheduler, IDisposable
    {
        /// <summary>The threads used by the scheduler.</summary>
        private readonly List<Thread> _threads;
        /// <summary>The task queue of the scheduler.</summary>
        private BlockingCollection<Task> _tasks;


        public StaTaskScheduler()  
        {
            // A single thread keeps every queued task on the same STA thread, so COM and UI
            // objects created by one task stay usable by the next.
            const int numberOfThreads = 1;

            // Initialize the tasks collection
            _tasks = new BlockingCollection<Task>();

            // Create the threads to be used by this scheduler
            _threads = Enumerable.Range(0, numberOfThreads).Select(i=>
            {
                // Background thread so a scheduler that is never disposed does not keep the
                // process alive.
                var thread = new Thread(() =>
                {
                    // Continually get the next task and try to execute it.
                    // This will continue until the scheduler is disposed and no more tasks remain.
                    foreach (var t in _tasks.GetConsumingEnumerable())
                    {
                        // The return value is ignored because a task that was already started or
                        // cancelled elsewhere simply fails to run here.
                        TryExecuteTask(t);
                    }
                }) { IsBackground = true };
                // The apartment state must be set before Start; it cannot be changed once the
                // thread runs.
                thread.SetApartmentState(ApartmentState.STA);
                return thread;
            }).ToList();
           
            // Start up the threads.
            _threads.ForEach(t => t.Start());
        }

        // Queues a task to the scheduler.
        protected override void QueueTask(Task task)
        {
            // Push it into the blocking collection of tasks
            _tasks.Add(task);
        }

        // Provides a list of the scheduled tasks for the debugger to consume.
        protected override IEnumerable<Task> GetScheduledTasks()
        {
            // Serialize the contents of the blocking collection of tasks for the debugger
            return _tasks.ToArray();
        }

        // Provides an indication of how real this scheduler's parallelism is.
        public override int MaximumConcurrencyLevel { get { return _threads.Count; } }

        /// <summary>
        /// Tasks are run inline only when the caller is itself on an STA thread, otherwise they
        /// stay queued for the dedicated thread.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Inlining is only supported on STA threads
            return (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA) && TryExecuteTask(task);
        }

        /// <summary>
        /// Cleans up the scheduler by indicating that no more tasks will be queued.
        /// This method blocks until all threads successfully shutdown.
        /// </summary>
        public void Dispose()
        {
            // Setting _tasks to null below makes a second Dispose call do nothing.
            if (_tasks != null)
            {
                // Indicate that no new tasks will be coming in
                _tasks.CompleteAdding();

                // Wait for all threads to finish processing tasks
                foreach (var thread in _threads) thread.Join();

                // Cleanup
                _tasks.Dispose();
                _tasks = null;
            }
        }
    }
}
