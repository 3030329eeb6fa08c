/*
 * Mirrors the enums and C structs of a native device library for P/Invoke marshalling. The structs
 * use sequential layout with ANSI strings, and fixed-size fields take their sizes from MAX_LEN.
 * Field order and sizes must therefore match the native definitions exactly. In both code enums,
 * negative values are failures.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace IQDeviceDll
{      
    #region Enums
    /// <summary>
    /// These are SizeConst values. For ByValTStr, the size includes the terminating null, so a
    /// 40-byte TAG_DATA_NAME buffer holds at most 39 characters and longer strings are truncated.
    /// </summary>
    internal enum MAX_LEN : int
    {
        ARRAY_MAC_ADDRESS = 6,
        ARRAY_CRYPTO_OPTIONS = 12,
        CONFIG_DATA = 1024,
        TAG_DATA_COMPANY = 32,
        TAG_DATA_FIRMWARE_VERSION = 40,
        TAG_DATA_PRODUCT = 16,
        TAG_DATA_NAME = 40,
        MAX_PATH = 260,
        BOOT_VERSION = 128,
        SOFTWARE_VERSION = 40,
        IMAGER_TYPE = 80
    };

    public enum DEVICE_STATUS : int
    {
        OK = 0,
        NO_ASSIGN = 1,
        NO_PRIV = 2,
    };

    /// <summary>
    /// Warnings are positive, SUCCESS is zero and every failure is negative, so a sign test
    /// separates failures from the rest.
    /// </summary>
    internal enum ERROR_CODE : int
    {
        WARNING_UPLOAD_PENDING = 3,
        WARNING_NO_MORE_GSAUCE_DEVICES = 2,
        WARNING = 1,
        SUCCESS = 0,
        FAILURE = -1,
        FAILURE_NOT_LOGGEDIN = -2,
        FAILURE_PARAMETER_INVALID = -3,
        FAILURE_PARAMETER_BUFFER_TOO_SMALL = -4,
        FAILURE_DEVICE_NOT_FOUND = -5,
        FAILURE_UNEXPECTED_GSAUCE_RESPONSE = -6,
        FAILURE_NETWORK_CONFIGURATION_FAILED = -7,
        FAILURE_MAC_ADDRESS_NOT_FOUND = -8,
        FAILURE_DEVICE_DATABASE_NOT_AVAILABLE = -9,
        FAILURE_NO_PRIVILEGES_FOR_REQUESTED_DEVICE_ACCESS = -10,
        FAILURE_NETWORK_SEND_ERROR = -11,
        FAILURE_ERROR_CODE_FAILURE_NETWORK_RECEIVE_ERROR = -12
    };

    public enum LOGGING_TYPE : int {
        OFF = 0,
        FILE_NAME = 1,
        FULLY_QUALIFIED_FILE_NAME = 2,
        CONSOLE = 3
    }

    /// <summary>
    /// Only CALIBRATED is zero. NOT_QUERIED is positive, so a sign test cannot tell a calibrated
    /// imager from one never queried.
    /// </summary>
    internal enum IMAGER_STATUS : int
    {
        NOT_QUERIED = 1,
		CALIBRATED = 0,
		UNCALIBRATED = -1,
		CALIBRATION_CORRUPT = -2
	};

    /// <summary>
    /// Unlike ERROR_CODE, success here is 1, not 0. Zero means idle, and 2 to 5 are upload
    /// warnings.
    /// </summary>
    internal enum UPDATE_STATUS_CODE : int
    {
        FAILURE_RESTART_TIMEOUT = -7,
	    FAILURE_RESPONSE_INVALID = -6, 
	    FAILURE_PARAMETER_ERROR = -5, 
	    FAILURE_UPLOAD_WRITE_ERROR = -4,
	    FAILURE_UPLOAD_SECURE_PAGE_ERROR = -3, 
	    FAILURE_UPLOAD_WININET_ERROR = -2, 
	    FAILURE_UPLOAD_ERROR = -1,
	    UPLOAD_IDLE = 0, 
	    SUCCESS_UPLOAD_COMPLETE = 1, 
	    WARNING_UPLOAD_NOT_ATTEMPTED = 2, 
	    WARNING_UPLOAD_IN_PROGRESS = 3, 
	    WARNING_UPLOAD_ABORT_IN_PROGRESS = 4, 
	    WARNING_UPLOAD_ABORTED = 5
    };
    #endregion

    #region Public Definition of C++ Structs
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DEVICE_INFO
    {
        public DEVICE_STATUS deviceStatus;
        public DEVICE_FLAGS deviceFlags;

        /// <summary>
        /// A ByValArray must hold exactly SizeConst elements, here 6, or marshalling the struct
        /// fails.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)MAX_LEN.ARRAY_MAC_ADDRESS)]
        public byte[] macAddr;

        public uint ipAddr;
        public uint subnet;
        public uint gateway;
        public int httpPort;
        public uint platform;
        
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)MAX_LEN.TAG_DATA_NAME)]
        public string name;
        
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)MAX_LEN.TAG_DATA_COMPANY)]
        public string company;
        
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)MAX_LEN.TAG_DATA_PRODUCT)]
        public string product;
        
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)MAX_LEN.TAG_DATA_FIRMWARE_VERSION)]
        public string firmwareVersion;
        
        public byte bootFlags;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)MAX_LEN.ARRAY_CRYPTO_OPTIONS)]
        public byte[] licenseBytes;
    }

    /// <summary>
    /// timeZone is LPStr, a pointer to a separate null-terminated ANSI string rather than an inline
    /// buffer, so it has no SizeConst limit.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DEVICE_TIME {
        public uint hour;
        public uint min;
        public uint sec;
        public uint month;
        public uint day;
        public uint year;
        [MarshalAs(UnmanagedType.LPStr)]
        public string timeZone;
    }

    /// <summary>
    /// The seven inline string buffers take 260+260+32+16+128+40+80 = 816 bytes. The two 4-byte
    /// fields follow, giving 824 bytes with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct DEVICE_PROPERTIES
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)MAX_LEN.MAX_PATH)]
        internal string softwareUpdateFileName;
        
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)MAX_LEN.MAX_PATH)]
        internal string bootloaderUpdateFileName;
        
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)MAX_LEN.TAG_DATA_COMPANY)]
        internal string companyName;
        
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)MAX_LEN.TAG_DATA_PRODUCT)]
        internal string productName;
        
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)MAX_LEN.BOOT_VERSION)]
        internal string bootVersion;
        
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)MAX_LEN.SOFTWARE_VERSION)]
        internal string softwareVersion;
        
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)MAX_LEN.IMAGER_TYPE)]
     	internal string imagerType;

        internal uint totalRam;
        internal IMAGER_STATUS imagerCalibrationStatus;
    };
    #endregion
}
