/*
 * Declares StartLoggingDelegate, a parameterless delegate with no return value.
 */
namespace ObleNex.IQPhoenix.Utils
{
    #region Delegates
    internal delegate void StartLoggingDelegate();
    #endregion
}
