namespace ObleNex.IQPhoenix.Controls
{
    /// <summary>
    /// Indexes of the camera list columns that sort by value rather than by text.
    /// </summary>
    internal enum CameraColumns : int
    {
        IP = 3,
        UP_TIME = 5
    }
}
