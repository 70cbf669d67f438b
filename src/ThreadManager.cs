/*
 * Runs work on BackgroundWorkers while the running count is within four times the core count, and
 * otherwise runs it inline on the caller's thread. The count goes up under a lock when a worker
 * starts. It goes down in a completion handler that is attached before the caller's handler.
 * Workers are also kept in a bag, which is replaced whenever no worker is counted as running.
 */
using System.Collections.Concurrent;
using System.ComponentModel;

namespace DiskStat {
    class ThreadManager {
        private static ConcurrentBag<BackgroundWorker> Threads;
        private static int _cpuCores;
        /// <summary>
        /// Workers started and not yet completed; it changes only under _workerThreadsLock.
        /// </summary>
        private static int _workerThreads;

        private static object _workerThreadsLock;

        static ThreadManager() {
            _workerThreadsLock = new object();

        Threads = new ConcurrentBag<BackgroundWorker>();
        }

        public static int CpuCores {
            get {
                // Cached on first read; zero marks the value as not yet fetched.
                if (_cpuCores == 0) {
                    _cpuCores = System.Environment.ProcessorCount;
                }
                return _cpuCores;
            }
        }

        public static bool ShouldStartNewThread() {
            // The check uses <=, so the cap is one over four times the cores. With 8 cores, a
            // worker still starts at a count of 32, which allows 33 at once.
            return _workerThreads <= (CpuCores * 4);
        }

        public static void StartThread(DoWorkEventHandler doWorkEventHandler, RunWorkerCompletedEventHandler runWorkerCompletedEventHandler) {
            // The bag only keeps references, so it is dropped once the count is back at zero.
            if (_workerThreads == 0) {
                Threads = new ConcurrentBag<BackgroundWorker>();
            }

            // The check and the count are taken together, so callers at the same time cannot all
            // pass the limit.
            bool startNewThread;
            lock (_workerThreadsLock) {
                startNewThread = ShouldStartNewThread();
                if (startNewThread) {
                    _workerThreads++;
                }
            }

            if (!startNewThread) {
                // On the inline path both handlers get null sender and args, run synchronously,
                // and leave the count unchanged.
                doWorkEventHandler.Invoke(null, null);
                if (runWorkerCompletedEventHandler != null) {
                    runWorkerCompletedEventHandler.Invoke(null, null);
                }
            } else {

                App.AddToLog("Create new thread: " + _workerThreads);

                var backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += doWorkEventHandler;
                // Subscribed before the caller's handler so the count drops first, since handlers
                // run in subscription order.
                backgroundWorker.RunWorkerCompleted += ThreadOnRunWorkerCompleted;
                if (runWorkerCompletedEventHandler != null) {
                    backgroundWorker.RunWorkerCompleted += runWorkerCompletedEventHandler;
                }
                backgroundWorker.RunWorkerAsync();

                Threads.Add(backgroundWorker);
            }
        }

        /// <summary>
        /// Runs on the context the worker was started from, or on a pool thread, hence the lock.
        /// </summary>
        private static void ThreadOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs) {
            App.AddToLog("FinishThread thread: " + _workerThreads);
            lock (_workerThreadsLock) {
                _workerThreads--;
            }
        }
    }
}
