/*
 * Runs a countdown on a System.Timers.Timer and raises TimeElapsedComplete once the interval has
 * passed after Start. The Elapsed handler closes and stops the timer before raising the event, so
 * the countdown does not repeat. The event runs on a thread-pool thread, not on the caller's
 * thread.
 */
using System;
using System.Timers;

namespace ControllerLib.Business.Function
{
    /// <summary>
    /// 倒计时
    /// </summary>
    public class DuFunction
    {
        public Timer timersTimer;
        /// <summary>
        /// 倒计时
        /// </summary>
        public delegate void DountdownEventArgs();
        
        /// <summary>
        /// 时间到达
        /// </summary>
        public event DountdownEventArgs TimeElapsedComplete;
        public DuFunction(int TimeOut)
        {
            // TimeOut is in milliseconds. Because Enabled is false, nothing counts down until
            // Start is called.
            timersTimer = new Timer();
            timersTimer.Enabled = false;
            timersTimer.Interval = TimeOut;
            timersTimer.Elapsed += new ElapsedEventHandler(TimersTimer_Elapsed);
        }
        private void TimersTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (timersTimer != null)
            {
                timersTimer.Close();
                timersTimer.Stop();
            }
            if (TimeElapsedComplete != null)
            {
                TimeElapsedComplete();
            }
        }
        public void Stop()
        {
            if (timersTimer != null)
            {
                timersTimer.Close();
                timersTimer.Stop();
            }
        }
        public void Start(params Object[] Params)
        {
            if (timersTimer != null)
            {
                timersTimer.Close();
                timersTimer.Stop();
                timersTimer.Start();
            }
        }
    }
}
