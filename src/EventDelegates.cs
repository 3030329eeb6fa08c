/*
 * Declares delegate types for camera status changes, local and range-based discovery,
 * discovery-result processing, interrupting an operation, showing an image and thumbnail interval
 * changes.
 */
using ObleNex.IQPhoenix.Controls;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ObleNex.IQPhoenix
{
    public delegate void CameraStatusChangeDelegate(Camera camera);
    internal delegate List<Camera> DiscoverLocalDelegate();
    /// <summary>
    /// Range discovery returns nothing; results go to the ProcessCamerasDelegate callback, and
    /// cameras already known in the range are passed in as a string-keyed dictionary.
    /// </summary>
    internal delegate void DiscoverGlobalDelegate(string startIp, string endIp, int httpPort, string password, Dictionary<string,Camera> knowCamerasInRange, ProcessCamerasDelegate clientCallback);

    public delegate void ProcessCamerasDelegate(List<Camera> discoveryResult);
    public delegate void InterruptOpDelegate();
}

namespace ObleNex.IQPhoenix.Controls
{
    internal delegate void ShowImageDelegate(Image img);

    public delegate void ThumbnailIntervalChanged(int newIntervalSec);
}
