/*
 * Declares a callback type that receives an uptime value as a string.
 */
#region Namespaces
#endregion

namespace ObleNex.IQPhoenix
{
    #region Public Delegates
    public delegate void UptimeRefreshedDelegate(string uptime);    
    #endregion
}
