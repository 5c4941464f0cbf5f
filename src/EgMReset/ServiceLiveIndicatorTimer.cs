/*
 * Keeps a liveness count for the service. A System.Timers.Timer fires every n milliseconds on a
 * thread-pool thread, adds one to the Live tag and refreshes the Error indicator from ErrorID.
 * IsStartF, guarded by RefleshLock, records whether the timer should be running, and a tick
 * restarts the timer only while it is set.
 */
using RTedge;
using System;
using System.Threading;
using Timer = System.Timers.Timer;


namespace EgMReset
{
    public class ServiceLiveIndicatorTimer
    {
        private object RefleshLock = new object();

        private Boolean IsStartF = false;

        private Timer timer = null;
        private EdgeService ServiceBody = null;

        public ServiceLiveIndicatorTimer(EdgeService _body, double n)
        {
            this.ServiceBody = _body;
            // Writes 0 through the tag, so CreateMntTag must have run before this constructor.
            this.ServiceBody.ServiceIndLive.Value = (UInt32)0;

            timer = new Timer(n);
            timer.Elapsed += OnTimedEvent;        // 指定インターバルでOnTimedEventメソッドを呼び出す。
        }

        /// <summary>
        /// タイマーの終了時に呼び出される処理
        /// </summary>
        private void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            /*******************************
            * ライブカウント
            * ******************************/
            try
            {
                // Stopping during the handler and restarting in finally stops ticks from
                // overlapping if a write is slow. The restart is skipped once RefleshStop has run.
                timer.Stop();
                // Reads the cached count, adds one and writes the result back; the cast needs the
                // value to stay boxed as UInt32.
                this.ServiceBody.ServiceIndLive.Value = (UInt32)this.ServiceBody.ServiceIndLive.Value + 1;

                //エラーインジケータの設定
                if ((UInt32)this.ServiceBody.ErrorID.Value != CDefine.SUCCESS)
                {
                    this.ServiceBody.ServiceIndError.Value = true;
                }
                else
                {
                    this.ServiceBody.ServiceIndError.Value = false;
                }
            }
            /************************************
             * OnTimedEventは、ErrorIDを1秒周期で判別するのみで、
             * 失敗しても処理を行う必要がない→Log不要
             * ************************************/
            catch (Exception eAll)
            {
                eAll.ToString();
            }
            finally
            {
                lock (this.RefleshLock)
                {
                    if (IsStartF)
                    {
                        timer.Start();
                    }
                }
            }
        }

        public void RefleshStart()
        {
            lock (this.RefleshLock)
            {
                // Calls made while the timer is already started do nothing.
                if (!IsStartF)
                {
                    /*******************************
                    * タイマースタート
                    * ******************************/
                    timer.Start();

                    IsStartF = true;
                }
            }
        }

        public void RefleshStop()
        {
            lock (this.RefleshLock)
            {
                timer.Stop();
                IsStartF = false;
            }
        }
    }
}
