/*
 * Defines HTTP upload outcome codes, numbered 0 to 3: Complete, NothingToDo, Fail and Unknow.
 */
using System.Net.NetworkInformation;

namespace ObleNex.IQPhoenix.Utils
{
    #region Enums    
    internal enum HttpUploadStatus : int
    {
        Complete = 0,
        NothingToDo = 1,
        Fail = 2,
        Unknow = 3
    }
    #endregion    
}
