/*
 * Defines the device flag DID_DHCP as the lowest bit, 0x00000001.
 */
namespace IQDeviceDll
{
    public enum DEVICE_FLAGS
    {
        DID_DHCP = 0x00000001,
    }

}
