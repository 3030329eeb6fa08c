namespace ObleNex.IQPhoenix.Utils
{
    /// <summary>
    /// Holds what was last copied in the program: cameras, groups, or a list of both.
    /// </summary>
    public class IQmanagerClipboard
    {
        public object Content { get; set; }
    }
}
