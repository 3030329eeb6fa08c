/*
 * Holds the string keys of the camera list view's columns, from name and type through MAC, IP,
 * firmware, uptime, port, folder, group and problem.
 */
namespace ObleNex.IQPhoenix.Controls
{
    // Contains the properties of the camera list view. 
    public class CameraProperties
    {
        public const string COLUMN_NAME = "name";
	    public const string COLUMN_TYPE = "type";
	    public const string COLUMN_MAC = "mac";
	    public const string COLUMN_IP = "ip";
	    public const string COLUMN_FIRMWARE = "firmware";
	    public const string COLUMN_UPTIME = "uptime";
	    public const string COLUMN_PORT = "port";
	    public const string COLUMN_FOLDER = "folder";
	    public const string COLUMN_GROUP = "group";
	    public const string COLUMN_PROBLEM = "problem";
    }
}
