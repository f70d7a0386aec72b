/*
 * Runs a caller-supplied delegate on its own thread and reports how much processor time that
 * thread uses relative to whole-machine load. Run starts the thread, whose entry point first finds
 * the matching ProcessThread and stores it under a lock before calling the delegate; until then
 * CpuUsage returns 0. Each CpuUsage read compares the thread's cumulative processor time with the
 * previous read and divides by the system-wide processor percentage, so reads are stateful and the
 * gap between them sets the measured window.
 */
using System;
using System.Threading;
using System.Diagnostics;

namespace Daybreak.Core
{
    public class Cpu : IDisposable
    {
        private Thread _thread;
        static int ProcessID = Process.GetCurrentProcess().Id;
        ThreadStart _programm;

        /// <summary>
        /// Set up in the constructor to read total processor time across all CPUs.
        /// </summary>
        PerformanceCounter _cpuCounter = new PerformanceCounter();
        ProcessThread _threadInfo;
        /// <summary>
        /// Thread processor time in milliseconds at the previous CpuUsage read; it starts at 0, so
        /// the first read covers all time since the thread began.
        /// </summary>
        double oldCpuUsage;

        public Cpu(ThreadStart programm)
        {
            _programm=programm;

            _cpuCounter.CategoryName = "Processor";
            _cpuCounter.CounterName = "% Processor Time";
            _cpuCounter.InstanceName = "_Total";
        }

        public void Run()
        {
            _thread = new Thread(new ThreadStart(ExecuteProgramm));
            _thread.Start();
        }

        void ExecuteProgramm(){
            ProcessThreadCollection threads = Process.GetCurrentProcess().Threads;
            ProcessThread thread=null;
            // Compared against ProcessThread.Id, which holds OS thread ids; if nothing matches,
            // _threadInfo stays null and CpuUsage keeps returning 0.
            int osThreadId = AppDomain.GetCurrentThreadId();
            foreach (ProcessThread item in threads)
            {
                if (item.Id == osThreadId)
                {
                    thread = item;
                }
            }

            lock (this)
            {
                _threadInfo = thread;
            }

            // Called on this same thread, so the delegate's work is what _threadInfo measures.
            _programm();
        }

        public float CpuUsage
        {
            get
            {
                if (_threadInfo == null)
                {
                    return 0;
                }
                else
                {
                    double totalProcessorTime = _threadInfo.TotalProcessorTime.TotalMilliseconds;
                    // Milliseconds used since the last read, divided by total processor percent;
                    // e.g. 50 ms at 25% gives 2. A counter reading of 0 gives 0.
                    float currentCpuUsage = CurrentCpuUsage;
                    float totalCpuUsage = currentCpuUsage == 0 ? 0 : (float)((totalProcessorTime - oldCpuUsage) / (currentCpuUsage));
                    // Stored so the next read measures only the time used after this one.
                    oldCpuUsage = totalProcessorTime;
                    return totalCpuUsage;
                }
            }
        }

        float CurrentCpuUsage
        {
            get
            {
                return (_cpuCounter.NextValue());
            }
        }

        public void Dispose()
        {
            _cpuCounter.Dispose();
        }


    }
}
