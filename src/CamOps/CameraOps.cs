/*
 * Declares the camera operations as enum values and the delegate signatures for camera actions
 * such as IP assignment, reset, firmware and configuration transfer, and OID setting. Every
 * bool-returning delegate takes a single Camera as its first argument. The Bulk delegates take no
 * camera, only the operation's parameters.
 */
using System;

using ObleNex.IQPhoenix.Utils;
using System.Windows.Forms;

namespace ObleNex.IQPhoenix.CamOps
{
    #region Camera Operation Related Enums

    /// <summary>
    /// Each member has an explicit value, running without gaps from 0 (AssignIp) to 12 (SetConfig).
    /// </summary>
    internal enum CameraOperationsEnum : int
    {
        AssignIp = 0,
        Edit = 1,
        PingCamera = 2,
        GoToBrowser = 3,
        Reboot = 4,
        FactoryDefault = 5,
        SendCmd = 6,
        EnterPassword = 7,
        ChangePassword = 8,
        GetLogs = 9,
        FirmwareUpdate = 10,
        GetConfig = 11,
        SetConfig = 12
    }
    #endregion

    #region Internal Delegate Defintions
    internal delegate bool ResetCameraDelegate(Camera camera);
    /// <summary>
    /// startingIp and maxIp, like subnet and gateway, are uint, the same type as the ipAddr, subnet
    /// and gateway fields of DEVICE_INFO.
    /// </summary>
    internal delegate void BulkAssignIPDelegate(uint startingIp, uint maxIp, uint subnet, uint gateway);
    internal delegate bool AssignStaticIpDelegate(Camera camera, uint newIP, uint subnet, uint gateway, AsynchResultWrapper resultWrapper);
    internal delegate bool AssignIpDhcpDelegate(Camera camera);
    internal delegate bool RefreshCameraDelegate(Camera camera);
    internal delegate bool UpdateFirmwareDelegate(Camera camera, string updateFile, byte [] fileBytes);
    internal delegate bool SetConfigDelegate(Camera camera, byte [] fileBytes);
    internal delegate bool GetConfigurationDelegate(Camera camera, string configFileName);
    internal delegate bool LoadAppsdelegate(Camera camera, string loadfile, byte[] fileBytes);
    internal delegate void BulkResetDelegate();
    internal delegate void BulkUpdateDelegate(string uploadFile);
    internal delegate void BulkSetOidDelegate(string oid, string value);
    internal delegate void SetCamOidDelegate(Camera cam, string oid, string value);

    #endregion
}
