/*
 * Completion callbacks for per-camera operations started with delegate BeginInvoke. Each wrapper
 * is built with the camera and the AutoResetEvent that the bulk operation waits on. The matching
 * callback gets the delegate back from AsyncState, calls EndInvoke to finish it, and logs any
 * exception instead of rethrowing it. In a finally block it then marks the camera's interrupting
 * operation done and sets the event, so a failed or throwing operation still releases the waiter.
 */
using System;
using ObleNex.IQPhoenix.Controls;
using System.Threading;

namespace ObleNex.IQPhoenix.CamOps
{
    class AsynchResultWrapper
    {
        /// <summary>
        /// May be null, in which case the callbacks signal nothing.
        /// </summary>
        AutoResetEvent autoEvent;
        Camera camera;

        public AsynchResultWrapper(AutoResetEvent autoEvent, Camera camera)
        {
            this.autoEvent = autoEvent;
            this.camera = camera;
        }

        /// <summary>
        /// Expects AsyncState to be the UpdateFirmwareDelegate passed as BeginInvoke's last
        /// argument; any other object makes the cast throw, which is logged like an operation error
        /// while the finally block still runs.
        /// </summary>
        internal void FirmwareUpdateResult(IAsyncResult result)
        {
            try
            {
                UpdateFirmwareDelegate d = (UpdateFirmwareDelegate)result.AsyncState;
                d.EndInvoke(result);
            }
            catch (Exception ex)
            {
                Program.logger.Error("FirmwareUpdateAsynchResult exception: " + ex.GetType() + ", " + ex.Message, ex);
            }
            finally
            {
                camera.InterruptOpDone();
                if (autoEvent != null)
                {
                    autoEvent.Set();
                }
            }
           
        }

        internal void LoadingAppsResult(IAsyncResult result)
        {
            try
            {
                LoadAppsdelegate d = (LoadAppsdelegate)result.AsyncState;
                d.EndInvoke(result);
            }
            catch (Exception ex)
            {
                Program.logger.Error("ApplicationLoadAsynchResult exception: " + ex.GetType() + ", " + ex.Message, ex);
            }
            finally
            {
                camera.InterruptOpDone();
                if (autoEvent != null)
                {
                    autoEvent.Set();
                }
            }
           
        }

        internal void SetConfigResult(IAsyncResult ar)
        {
            try
            {
                SetConfigDelegate d = (SetConfigDelegate)ar.AsyncState;
                d.EndInvoke(ar);
            }
            catch (Exception ex)
            {
                Program.logger.Error("SetConfigAsynchResult exception: " + ex.GetType() + ", " + ex.Message, ex);
            }
            finally
            {
                camera.InterruptOpDone();
                if (autoEvent != null)
                {
                    autoEvent.Set();
                }
            }
            
        }

        internal void AssignIpResult(IAsyncResult ar)
        {
            try
            {
                // AsyncState is the delegate passed to BeginInvoke, so its type tells which
                // assignment ran; anything that is not an AssignStaticIpDelegate is taken as the
                // DHCP delegate.
                if (ar.AsyncState is AssignStaticIpDelegate)
                {
                    AssignStaticIpDelegate d = (AssignStaticIpDelegate)ar.AsyncState;
                    d.EndInvoke(ar);
                }
                else
                {
                    AssignIpDhcpDelegate d = (AssignIpDhcpDelegate)ar.AsyncState;
                    d.EndInvoke(ar);
                }
            }
            catch (Exception ex)
            {
                Program.logger.Error("AssignIPAsynchResult exception: " + ex.GetType() + ", " + ex.Message, ex);
            }
            finally
            {
                camera.InterruptOpDone();
                if (autoEvent != null)
                {
                    autoEvent.Set();
                }
            }
        }

        /// <summary>
        /// Shares the ResetCameraDelegate type with RebootResult; the two differ only in their log
        /// text.
        /// </summary>
        public void RestoreFactoryResult(IAsyncResult ar)
        {
            try
            {
                ResetCameraDelegate d = (ResetCameraDelegate)ar.AsyncState;
                d.EndInvoke(ar);
            }
            catch (Exception ex)
            {
                Program.logger.Error("FactoryDefaultAsynchResult exception: " + ex.GetType() + ", " + ex.Message, ex);
            }
            finally
            {
                camera.InterruptOpDone();
                if (autoEvent != null)
                {
                    autoEvent.Set();
                }
            }
        }

        public void RebootResult(IAsyncResult ar)
        {
            try
            {
                ResetCameraDelegate d = (ResetCameraDelegate)ar.AsyncState;
                d.EndInvoke(ar);
            }
            catch (Exception ex)
            {
                Program.logger.Error("RebootAsynchResult exception: " + ex.GetType() + ", " + ex.Message, ex);
            }
            finally
            {
                camera.InterruptOpDone();
                if (autoEvent != null)
                {
                    autoEvent.Set();
                }
            }
        }

        /// <summary>
        /// Unlike the other callbacks, this one does not call camera.InterruptOpDone, so it only
        /// finishes the call and sets the event.
        /// </summary>
        public void SetOidResult(IAsyncResult ar)
        {
            try
            {
                SetCamOidDelegate d = (SetCamOidDelegate)ar.AsyncState;
                d.EndInvoke(ar);
            }
            catch (Exception ex)
            {
                Program.logger.Error("AsyncResultWrapper.SetOidResylt exception: " + ex.GetType() + ", " + ex.Message, ex);
            }
            finally
            {
                if (autoEvent != null)
                {
                    autoEvent.Set();
                }
            }
        }

    }
}
