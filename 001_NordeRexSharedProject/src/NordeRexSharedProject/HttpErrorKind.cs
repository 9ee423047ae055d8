namespace NordeRexSharedProject
{
    public enum HttpErrorKind
    {
        /// <summary>
        /// Zero is success; the rest are failure kinds, with no meaning read from their order.
        /// </summary>
        HEK_SUCCESS = 0,
        HEK_TIMOUT = 1,
        HEK_CONNECT_FAILED = 2,
        HEK_PROXY_AUTHENTIFICATION = 3,
        HEK_NO_NETWORK = 4,
        HEK_FAILED_TO_SAVE_DOWNLOADED_FILE = 5,
        HEK_BAD_REQUEST = 6,
        HEK_UNAUTHORIZED = 7,
        HEK_FORBIDDEN = 8,
        HEK_NOT_FOUND = 9,
        HEK_CONFLICT = 10,
        HEK_INTERNAL_SERVER = 11,
        HEK_GATEWAY_TIMEOUT = 12,
    }
}
