namespace LyncAddOn.Constant
{
    public enum EnumLoginStatus
    {
        None,
        /// <summary>
        /// Signing in.
        /// </summary>
        SignIning,
        /// <summary>
        /// Signing out.
        /// </summary>
        SigningOut,
        /// <summary>
        ///  signed out.
        /// </summary>
        SignedOut,
        /// <summary>
        /// signed in.
        /// </summary>
        SignedIn,

        RequestCredential,
    }

    public enum EnumWebSiteStatus
    {
        None,
        /// <summary>
        /// Not reached web site.
        /// </summary>
        NotReached,
        /// <summary>
        /// web site doc not loaded;
        /// </summary>
        DocNotLoaded,
        /// <summary>
        /// web site doc loaded;
        /// </summary>
        DocLoaded,// web site doc loaded;
        /// <summary>
        /// web site plugin status loaded;
        /// </summary>
        WebPluginLoaded,// web site plugin status loaded;
    }

    public enum ContentConnectionStatus
    {
        IDLE,
        SENDING,
        RECEIVING,
        UNSUPPORTED,
    }

    public enum CallConnectionStatus
    {
        DISCONNECTING,
        DISCONNECTED,
        DIALING,
        CONNECTING,
        CONNECTED,
    }

    public enum CallDisconnectCode
    {
        ABORTED,               // Processing of the call was canceled.
        UNREACHABLE,           // The gateway or proxy returned a failure message.
        HANG_UP,				// A Hang Up user interface action was taken, disconnecting the call.
        NO_ANSWRE,				// The call timed out before a connection was established.
        BUSY,                  // Called number is busy.
        DEFLECTION,            // Call has been deflected elsewhere.
        SECURITY_DENIED,       // Security restrictions prevented the call to be established.
        LOST_CONNECTION,		// The clients network connection was lost during call setup.
        NO_PERMISSION,         // The user did not have permission to make the call.
        AUTH_FAILED,           // Authentication failed. 
        SERVER_REJECTED,       // The server is unable to accept this call.
        PEER_NOT_FOUND,        // Peer destination could not be determined. 
        UNABLE_PROCESS,        // A problem occurred processing the call.
        SERVER_ERROR,          // Other server error occurred.
        INVALIDFORMAT,         // Invalid IP format
        HOSTUNKNOWN,               // Unknown host
        NOCONNECT,                 // unable to bring up interface
        ENCRYPTIONCONFIGERROR,     // encryption become error
        STACKINITIALIZATIONFAIL,   // initializat tsc failure
        EXCEEDMAXIMUMCALLS,        // Exceeding the maximum number of multipoint calls allowed.
        INREGISTERING,              // in registering
    }
    /// <summary>
    /// Message Code.
    /// </summary>
    public enum MessageCode
    {
        None,
        /// <summary>
        /// Error UI uses this as MsgCode. Keep names stable, since localized strings may be keyed
        /// by them.
        /// </summary>
        DNS_SRV_FINDING_ERROR,
        CANNOT_ACCESS_SERVER,
        INVALID_CREDENTIAL,
        INVALID_SERVER,
        LICENSE_ERROR,
        NETWORK_ERROR,
        TIMEOUT,
        DATA_CORRUPTION,
        AUTOSEARCH_FAILURE,
        UNKNOWN_ERROR,
        SELF_CERT_ERROR,
        PEER_CERT_ERROR,
        EXCEED_DEVICE_COUNT_PER_USER,
        NACTIVE_USER,
        WEBPLUGIN_NOT_INSTALL,
        WEBPLUGIN_ALREADYINUSE,
        WEBPLUGIN_VERSION_NOT_MATCH,
        /// <summary>
        /// These values repeat CallDisconnectCode names, so one can be mapped by name; the ordinals
        /// differ.
        /// </summary>
        ABORTED,               // Processing of the call was canceled.
        UNREACHABLE,           // The gateway or proxy returned a failure message.
        HANG_UP,				// A Hang Up user interface action was taken, disconnecting the call.
        NO_ANSWRE,				// The call timed out before a connection was established.
        BUSY,                  // Called number is busy.
        DEFLECTION,            // Call has been deflected elsewhere.
        SECURITY_DENIED,       // Security restrictions prevented the call to be established.
        LOST_CONNECTION,		// The clients network connection was lost during call setup.
        NO_PERMISSION,         // The user did not have permission to make the call.
        AUTH_FAILED,           // Authentication failed. 
        SERVER_REJECTED,       // The server is unable to accept this call.
        PEER_NOT_FOUND,        // Peer destination could not be determined. 
        UNABLE_PROCESS,        // A problem occurred processing the call.
        SERVER_ERROR,          // Other server error occurred.
        INVALIDFORMAT,         // Invalid IP format
        HOSTUNKNOWN,               // Unknown host
        NOCONNECT,                 // unable to bring up interface
        ENCRYPTIONCONFIGERROR,     // encryption become error
        STACKINITIALIZATIONFAIL,   // initializat tsc failure
        EXCEEDMAXIMUMCALLS,        // Exceeding the maximum number of multipoint calls allowed.
        INREGISTERING,              // in registering
        REQUEST_CALL_PASSWORD,    // request call password.
        UNSUPPORTED_SHARE_TYPE,    // FECC or DCP: content not supported for second call error.
        UNSUPPORT_SHARE_IN_SECOND_CALL,    //Souce_contents_unsupported, show error message when share in second call.
        UNSUPPOERTED_WITHOUT_CALL,     // FECC or DCP: content not supported no call error.
        LICENSE_IS_INVALID,
        LICENSE_IS_EXPIRED,
        LICENSE_COUNT_EXHAUSTED,
        BLOCKED_BY_ADMIN,
        // Call processing error.
        CALL_LIC_SUCCESS,
        CALL_LIC_CLIENT_SERIAL_NUMBER_INVALID,
        CALL_LIC_QUERY_CALL_LICENSE_REQUEST_INVALID,
        CALL_LIC_LICENSE_IS_INVALID,
        CALL_LIC_LICENSE_IS_EXPIRED,
        CALL_LIC_LICENSE_COUNT_EXHAUSTED,
        CALL_LIC_QUERY_CALL_LICENSE_ERROR,
    }

    /// <summary>
    /// Message kind.
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Can not access server.
        /// </summary>
        General,
        /// <summary>
        /// Call share or other related events occur error.
        /// </summary>
        Website,
        /// <summary>
        /// Web plugin occurs error.
        /// </summary>
        WebPlugin,
        /// <summary>
        /// Provision occurs error.
        /// </summary>
        Provision,
        /// <summary>
        /// There is error in call.
        /// </summary>
        CallFailure,
    }

    /// <summary>
    /// Shared window style.
    /// </summary>
    public enum ShareType
    {
        /// <summary>
        /// Share all desktop.
        /// </summary>
        Desktop = 46305,
        /// <summary>
        /// Share one program.
        /// </summary>
        Program = 63651,
        /// <summary>
        /// Share primary moiniter.
        /// </summary>
        Primary_Monitor = 46321,
        /// <summary>
        /// Share secondary moiniter.
        /// </summary>
        Secondary_Monitor = 46322,
        /// <summary>
        /// Other.
        /// </summary>
        UnknownShareType = -1
    }

    public enum CallPasswordStatus
    {
        None,

        PASSWORD_NEEDED,

        PASSWORD_WRONG,

        PASSWORD_RIGHT

    }

    /// <summary>
    /// The member names are used as JavaScript function names. Renaming one changes the script
    /// call.
    /// </summary>
    public enum JSFunctionName
    {
        inputPassword,
        inputCachedPassword,
        shareContent,
        stopContent,
        dialTerminal,
        hangupCall,
        loginWithPasswdAndUserName,
        loginAsDefault,
        logout,
        setSipUserName,
        getApplicationList,
        getAddOnDownloadAddress,
    };



    public enum WebPluginStatus
    {
        PLUGIN_INITIALIZED,
        PLUGIN_ALREADYINUSE,
        NOT_INSTALL,
        VERSION_NOT_MATCH,
        CRASHED,
    };

    /// <summary>
    /// The reasons that call license is invalid.
    /// </summary>
    public enum CallLicenseStatus
    {
        /// <summary>
        /// Query successfully.
        /// </summary>
        SUCCESS,
        /// <summary>
        /// The client serial number passed is invalid.
        /// </summary>
        CLIENT_SERIAL_NUMBER_INVALID,
        /// <summary>
        /// The client serial number passed is invalid.
        /// </summary>
        QUERY_CALL_LICENSE_REQUEST_INVALID,
        /// <summary>
        /// The license is invalid.
        /// </summary>
        LICENSE_IS_INVALID,
        /// <summary>
        /// The license is expired.
        /// </summary>
        LICENSE_IS_EXPIRED,
        /// <summary>
        /// The license count is exhausted.
        /// </summary>
        LICENSE_COUNT_EXHAUSTED,
        /// <summary>
        /// Encounter an unknown error.
        /// </summary>
        QUERY_CALL_LICENSE_ERROR
    };

    /// <summary>
    /// Command name for Command object.
    /// </summary>
    public enum CommandName
    {
        None,
        RETRY,
        DELETE
    };
}
