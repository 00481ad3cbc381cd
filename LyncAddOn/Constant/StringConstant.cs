using System.Windows;

namespace LyncAddOn.Constant
{
    public class StringConstant
    {
        public const string SYS_DPI_ADDR = @"HKEY_CURRENT_USER\Control Panel\Desktop";
        public const string SYS_DPI_NAME = "LogPixels";
        public const string LYNC_MODEL_ASSEMBLY = "Microsoft.Lync.Model";
        public const string LYNC_UC_ASSEMBLY = "Microsoft.Office.Uc";

        public const string LYNC_2013_REG_LM_ROOT = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\15.0\Lync";
        public const string LYNC_2010_REG_LM_ROOT = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Communicator";
        public const string LYNC_2013_REG_CU_ROOT = @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Office\15.0\Lync";
        public const string LYNC_2010_REG_CU_ROOT = @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Communicator";

        public const string LYNC_REG_PATH_KEY = "InstallationDirectory";

        public const string AUTO_FIND_SERVER = "AUTO_FIND_SERVER";
        public const string SERVER_ADDRESS = "SERVER_ADDRESS";
        public const string SAVE_PASSWORD = "SAVE_PASSWORD";
        public const string USER_NAME = "USER_NAME";
        public const string PASSWORD = "PASSWORD";
        

        public const string LOGIN_SUCCESS = "LOGIN_SUCCESS";
        public const string LOGOUT_SUCCESS = "LOGOUT_SUCCESS";
        public const string PROVISION_START = "PROVISION_START";
        public const string PROVISION_SUCCESS = "PROVISION_SUCCESS";

        public const string INVALID_CREDENTIAL = "INVALID_CREDENTIAL";
        public const string INVALID_SERVER = "INVALID_SERVER";
        public const string LICENSE_ERROR = "LICENSE_ERROR";
        public const string NETWORK_ERROR = "NETWORK_ERROR";
        public const string TIMEOUT = "TIMEOUT";
        public const string DATA_CORRUPTION = "DATA_CORRUPTION";
        public const string AUTOSEARCH_FAILURE = "AUTOSEARCH_FAILURE";
        public const string UNKNOWN_ERROR = "UNKNOWN_ERROR";
        public const string SELF_CERT_ERROR = "SELF_CERT_ERROR";
        public const string PEER_CERT_ERROR = "PEER_CERT_ERROR";
        public const string EXCEED_DEVICE_COUNT_PER_USER = "EXCEED_DEVICE_COUNT_PER_USER";
        public const string NACTIVE_USER = "NACTIVE_USER";
    }

    public class NumConst
    {
        public static int LYNC_2010_MIN_WIDTH = 380 + 2 * (int)SystemParameters.ResizeFrameVerticalBorderWidth;
        public static int LYNC_2013_MIN_WIDTH = 428 + 2 * (int)SystemParameters.ResizeFrameVerticalBorderWidth;
        public static int LYNC_2013_MIN_WIDTH_IM = 704 + 2 * (int)SystemParameters.ResizeFrameVerticalBorderWidth;
    }
}
