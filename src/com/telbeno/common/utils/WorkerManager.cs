/*
 * Runs queued jobs on a fixed set of background threads. start creates the workers, addJob counts,
 * enqueues and signals each job, and waitForJobsEnd polls the pending count while reporting
 * progress and checking the interrupt condition. stop ends the workers and drops queued jobs.
 * Calls go in the order start, addJob for each job, waitForJobsEnd, then stop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine.Profiling;
using com.telbeno.common.log;

namespace com.telbeno.common.utils
{
    public class WorkerManager
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(WorkerManager));

        private int workerCount;
        private ConcurrentQueue<IWorkerJob> jobQueue = new ConcurrentQueue<IWorkerJob>();
        private List<Worker> workers = new List<Worker>();
        private Action<float, string> progressCallback;
        private Func<bool> interruptCondition;
        readonly ManualResetEvent addSignal = new ManualResetEvent(false);
        private float total;
        /// <summary>
        /// Raised per added job and lowered by a worker after each job, even one that threw, so
        /// zero means every queued job has finished.
        /// </summary>
        private int pending;
        public bool wasInterrupted;

        public class Worker
        {
            private readonly WorkerManager manager;
            public bool running = true;
            public bool processing;
            public Thread thread;

            public Worker(WorkerManager manager)
            {
                this.manager = manager;
                thread = new Thread(execute);
                thread.IsBackground = true;
                thread.Start();
            }

            public void execute()
            {
                CustomSampler.Create("Worker Manager");

                while (running)
                {
                    // The 100 ms timeout makes each worker recheck running and the queue
                    // periodically.
                    manager.addSignal.WaitOne(100);

                    if(manager.jobQueue.TryDequeue(out var job))
                    {
                        processing = true;
                        try 
                        {
                            job.execute();
                        }
                        catch (Exception e)
                        {
                            logger.EXCEPTION(LogCategory.WORKER, e);
                        }
                        Interlocked.Decrement(ref manager.pending);
                    }
                    processing = false;
                }
                Profiler.EndThreadProfiling();
            }

            public void stop()
            {
                running = false;
                // Setting the signal wakes waiting workers so they see running is false; a job
                // already in progress still finishes.
                manager.addSignal.Set();
            }
        }

        public WorkerManager(int workerCount, Action<float, string> progressCallback, Func<bool> interruptCondition)
        {
            this.workerCount = workerCount;
            this.progressCallback = progressCallback;
            this.interruptCondition = interruptCondition;
        }

        public void start()
        {
            for (int i = 0; i < workerCount; i++)
            {
                var worker = new Worker(this);
                workers.Add(worker);
            }

            // Returns only once every worker thread has started.
            while (workers.Any(x => !x.thread.IsAlive))
            {
                Thread.Sleep(20);
            }
        }

        public void addJob(IWorkerJob job)
        {
            total++;
            Interlocked.Increment(ref pending);
            jobQueue.Enqueue(job);
            addSignal.Set();
        }

        public void stop()
        {
            workers.ForEach(x => x.stop());
            
            workers.Clear();
            // Threads are not joined; jobs not yet taken are discarded with the replaced queue.
            jobQueue = new ConcurrentQueue<IWorkerJob>();
        }

        public void waitForJobsEnd()
        {
            var processing = workers.Count(x => x.processing);
            // With nothing pending the loop is skipped, so progress is not reported and total is
            // never divided.
            while (Volatile.Read(ref pending) > 0 && !wasInterrupted)
            {
                Thread.Sleep(250);
                
                // Total minus queued jobs plus the workers marked processing on the previous poll,
                // capped at total, e.g. total 10, 4 queued and 2 processing give 0.8 and "8 of
                // 10".
                var done = Math.Min(total, total - jobQueue.Count + processing);

                progressCallback?.Invoke(done/total, $"{(int)done} of {(int)total}");

                processing = workers.Count(x => x.processing);
                // Once the condition holds the workers are stopped, and wasInterrupted ends the
                // loop while pending is still above zero.
                if (interruptCondition() && !wasInterrupted)
                {   
                    wasInterrupted = true;
                    stop();
                }
            }
        }
    }
}
