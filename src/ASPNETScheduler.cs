using System;
using System.Threading;
using System.Web;
using System.Net;

namespace Resources
{
    /// <summary>
    /// Runs a delegate on its own thread: first waits WaitTimeout seconds, then calls it every
    /// Interval seconds until Stop or Dispose.
    /// </summary>
    public class ASPNETScheduler : IDisposable
    {
             private SchedulingMethodDelegate scheduledMethod;
        private string PingAddress;
        
        // public properties
        public bool Async = false;

        private bool _Canceled = false;
            public bool Canceled
        {
            get { return _Canceled; }
            set { _Canceled = value; }
        }
        public ASPNETScheduler()
        {
            Async = false;
        }
        public ASPNETScheduler(bool Async)
        {
            this.Async = Async;
        }


        /// <summary>
        /// Both values are seconds; Run multiplies them by 1000 for WaitOne, so 60 becomes 60000
        /// ms.
        /// </summary>
        private int WaitTimeout = 60;
        private int Interval = 60;

        /// <summary>
        /// Starts the periodic scheduler process.
        /// </summary>
        /// <param name="schedulingMethod">Delegate to a Void Method that doesn't take parameters.
        /// Typically used like this:
        /// PeriodicProcessor.Start(MyStaticClass.SomeMethod);
        /// </param>
        public void Start(SchedulingMethodDelegate schedulingMethod, int waitTimeout, string pingAddress)
        {
            // This overload uses waitTimeout both as the first delay and as the interval.
            Start(schedulingMethod, waitTimeout, waitTimeout, pingAddress);
        }
        /// <summary>
        /// Starts the periodic scheduler process.
        /// </summary>
        /// <param name="schedulingMethod">Delegate to a Void Method that doesn't take parameters.
        /// Typically used like this:
        /// PeriodicProcessor.Start(MyStaticClass.SomeMethod);
        /// </param>
        public void Start(SchedulingMethodDelegate schedulingMethod, int waitTimeout, int interval, string pingAddress)
        {
            WaitTimeout = waitTimeout;
            Interval = interval;

            Canceled = false;
            scheduledMethod = schedulingMethod;
            PingAddress = pingAddress;

            // Each Start makes a new thread. A second Start runs a second loop that shares the
            // same Canceled flag and wait handle.
            Thread thread = new Thread(Run);
            thread.Start();
        }


        object SyncLock = new object();
        AutoResetEvent WaitHandle = new AutoResetEvent(false);
        public void Stop()
        {
            lock (SyncLock)
            {
                if (Canceled)
                    return;
                Canceled = true;
                // Setting the event wakes Run out of either wait at once, instead of after the
                // full timeout.
                WaitHandle.Set();
            }
        }

        private void Run()
        {
            // Wait until application is running
            WaitHandle.WaitOne(WaitTimeout * 1000, true);
            while (!Canceled)
            {
                try
                {
                    // With Async the delegate is started through BeginInvoke and this call returns
                    // at once. Its exceptions never reach this catch, and the next wait starts
                    // without waiting for it to finish.
                    if (Async)
                        scheduledMethod.BeginInvoke(null, null);
                    else
                        scheduledMethod();
                }
                catch
                {
                    // failed attempt - keep trying
                }

                // An Interval of zero means a single run: one call after the first wait, then the
                // thread ends without pinging.
                if (Interval == 0)
                    return;

                // The server is requested once per round and the reply is ignored.
                PingServer(PingAddress);

                // Wait until next interval or cancelled 
                WaitHandle.WaitOne(Interval * 1000, true);
            }
        }

        /// <summary>
        /// Never throws. A failed request returns the exception message in place of the body.
        /// </summary>
        public static string PingServer(string PingAddress)
        {
            string result = "";

            try
            {
                WebClient client = new WebClient();
                result = client.DownloadString(PingAddress);
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }

            return result;
        }

        
        /// <summary>
        /// Method that is fired on each interval. It's recommended that
        /// this method is short and sweet.
        /// </summary>
        public delegate void SchedulingMethodDelegate();


        /// <summary>
        /// Dispose just calls Stop, which returns early once Canceled is set.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }

    }
}
