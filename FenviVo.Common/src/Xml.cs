/*
 * Defines, as string constants, the element names used to build and read the XML that messages and
 * settings carry, so writers and readers share one spelling for each tag. The class holds no state
 * and has no methods. It only supplies values. Because the fields are const, C# copies each value
 * into every assembly that uses it at compile time, so a changed value reaches another assembly
 * only after that assembly is rebuilt. XML names are case-sensitive, so a value must match the
 * text in a document exactly, letter case included.
 */
namespace FenviVo.Common
{
    /// <summary>
    /// Tag and attribute names shared by every side of the protocol; changing a value breaks
    /// reading of messages and settings written with the old name, so both ends must change
    /// together.
    /// </summary>
    public class Xml
    {
        /// <summary>
        /// Wraps the inner payload of a message, distinct from the outer envelope tags.
        /// </summary>
        public const string NODE_DATA = "data";             // Inner xml data node
        /// <summary>
        /// Many values are shortened, such as 'ts' for the timestamp tag, so the text found in a
        /// document often differs from the constant name; search for the value here to find the
        /// matching constant.
        /// </summary>
        public const string NODE_TIMESTAMP = "ts";
        public const string NODE_LOGIN = "login";
        public const string NODE_LEVEL = "level";
        public const string NODE_IP = "ip";
        public const string NODE_ADDRESS = "addr";
        public const string NODE_PORT = "port";
        /// <summary>
        /// NODE_PORT, NODE_PRESENCE_PORT and NODE_DEDICATED_PORT are three separate names; XML
        /// compares whole names, so reading 'port' never picks up 'presence_port' or
        /// 'dedicated_port'.
        /// </summary>
        public const string NODE_PRESENCE_PORT = "presence_port";
        public const string NODE_DEDICATED_PORT = "dedicated_port";
        /// <summary>
        /// Holds a database connection string, so any document carrying this tag carries
        /// credentials.
        /// </summary>
        public const string NODE_DB_CONN_STRING = "db_conn_string";

        /// <summary>
        /// NODE_GRABBER ('grab'), NODE_GRABBER_STATUS ('grab_stat') and NODE_GRABBER_MODE
        /// ('grab_mode') share a prefix but are distinct names, and looking up one never matches
        /// the others.
        /// </summary>
        public const string NODE_GRABBER = "grab";
        public const string NODE_MODE = "mode";
        public const string NODE_AUTHENTICATION_RESULT = "auth_res";
        public const string NODE_ACCESS_TYPE = "access_type";
        public const string NODE_SERVICE_TYPE = "service_type";
        public const string NODE_USER_ACCOUNT_STATUS = "account_status";
        public const string NODE_DESCRIPTION = "descr";
        public const string NODE_USER_INFO = "user_inf";
        public const string NODE_PASSWORD = "psw";
        public const string NODE_GUID = "guid";
        public const string NODE_REGISTRATION_DATE = "reg_date";
        public const string NODE_ACTIVATION_DATE = "act_date";
        public const string NODE_SERVICE_PERIOD = "serv_per";
        public const string NODE_FIRST_NAME = "f_name";
        public const string NODE_LAST_NAME = "l_name";
        public const string NODE_EMAIL = "email";
        public const string NODE_GENDER = "gender";
        public const string NODE_COUNTRY = "country";
        /// <summary>
        /// List tags mostly end in 'lst' (user_lst, client_lst, guest_lst, grab_stat_lst), but
        /// NODE_SERVICE_LIST uses 'list', so a list tag cannot be formed by appending a fixed
        /// suffix to an item tag.
        /// </summary>
        public const string NODE_USER_LIST = "user_lst";
        public const string NODE_GRABBER_STATUS_LIST = "grab_stat_lst";
        public const string NODE_GRABBER_STATUS = "grab_stat";
        public const string NODE_HOST = "host";
        public const string NODE_ALIAS = "alias";
        public const string NODE_ENC_PROFILE = "enc_prof";
        public const string NODE_PUB_POINT = "pub_pt";
        public const string NODE_ON = "on";
        public const string NODE_OFF = "off";
        public const string NODE_ALWAYS_ON = "always_on";
        public const string NODE_STATE = "state";
        public const string NODE_CLIENT_LIST = "client_lst";
        public const string NODE_CLIENT = "client";
        /// <summary>
        /// Names the kind of sender, read as an eOriginatorType value.
        /// </summary>
        public const string NODE_CLIENT_TYPE = "client_type";   // Originator type
        /// <summary>
        /// NODE_TYPE ('type') differs from NODE_CLIENT_TYPE ('client_type'), and NODE_AUTHENTICATED
        /// ('auth') from NODE_AUTHENTICATION_RESULT ('auth_res'); picking the wrong one of either
        /// pair reads a different element.
        /// </summary>
        public const string NODE_TYPE = "type";
        public const string NODE_LAST_SEEN = "last_seen";
        public const string NODE_TAG = "tag";
        public const string NODE_RECEIVER = "rcvr";
        public const string NODE_SENDER = "sndr";
        public const string NODE_AUTHENTICATED = "auth";
        public const string NODE_CONNECTED_AT = "connected_at";
        public const string NODE_VERSION = "version";
        /// <summary>
        /// Element that Yield.ToXmlNode writes as the parent of a plan's limits and fee.
        /// </summary>
        public const string NODE_YIELD = "yield";
        public const string NODE_SIMULTANEOUS_BROADCAST = "simult_broad";
        public const string NODE_SIMULTANEOUS_WATCH = "simult_watch";
        /// <summary>
        /// NODE_MAX_BITRATE and NODE_BITRATE are separate tags, as are NODE_MAX_FRAMERATE
        /// ('max_framerate') and NODE_FRAME_RATE ('frame_rate'), which also differ by an
        /// underscore, so a maximum and a current value never share a name.
        /// </summary>
        public const string NODE_MAX_BITRATE = "max_bitrate";
        /// <summary>
        /// Yield writes and reads its fee under this tag, not under NODE_FEE.
        /// </summary>
        public const string NODE_CHARGE = "charge";
        public const string NODE_BONUS = "bonus";
        public const string NODE_SERVICE_LIST = "service_list";

        public const string NODE_SYSADMIN = "sysadmin";
        public const string NODE_PRESENCE_SERVER = "presence_server";
        public const string NODE_REPORTER = "reporter";
        public const string NODE_CLIENT_HANDLER_POOL_SIZE = "client_handler_pool_size";
        /// <summary>
        /// The three removal timeout tags use "inactivity" in their value though the constant names
        /// say "removal"; code must use the constants, not guess the text.
        /// </summary>
        public const string NODE_ADMIN_CLIENT_REMOVAL_TIMEOUT = "admin_client_inactivity_timeout";
        public const string NODE_GRABBER_CLIENT_REMOVAL_TIMEOUT = "grabber_client_inactivity_timeout";
        public const string NODE_WEB_CLIENT_REMOVAL_TIMEOUT = "web_client_inactivity_timeout";
        public const string NODE_NOTIFICATION = "notification";
        public const string NODE_DESTINATION = "destination";
        public const string NODE_MAIL_RECIPIENTS = "mail_recipients";
        public const string NODE_SMTP = "smtp";
        public const string NODE_SMTP_HOST = "smtp_host";
        public const string NODE_SMS_GATEWAY = "sms_gateway";
        public const string NODE_IP_UPDATE = "ip_update";
        public const string NODE_URL = "url";
        public const string NODE_INTERVAL = "interval";
        /// <summary>
        /// Activation-related values are spelled three ways, 'activ_type', 'act_date' and
        /// 'activation', so none of them can be derived from another; copy the constant instead of
        /// rebuilding the text.
        /// </summary>
        public const string NODE_ACTIVATION_TYPE = "activ_type";
        public const string NODE_MIN_GRABBER_VERSION = "min_grabber_version";
        public const string NODE_MIN_REMOTE_ACCESS_VERSION = "min_remote_access_version";
        /// <summary>
        /// NODE_MAJOR and NODE_MINOR carry no prefix, so the same two names can sit under each of
        /// the min-version elements; only the parent element tells which version they belong to.
        /// </summary>
        public const string NODE_MAJOR = "major";
        public const string NODE_MINOR = "minor";
        public const string NODE_BITRATE = "bitrate";
        public const string NODE_SESSION = "session";
        public const string NODE_ACTIVATION = "activation";
        public const string NODE_LOGOUT = "logout";
        public const string NODE_ID = "id";
        public const string NODE_DATETIME = "datetime";
        public const string NODE_STATISTICS = "statistics";
        public const string NODE_DIAGNOSTICS = "diagnostics";
        /// <summary>
        /// 'sessions_count' uses a plural before 'count' while 'user_count' and 'client_count' use
        /// the singular, so the exact value must be taken from the constant.
        /// </summary>
        public const string NODE_SESSIONS_COUNT = "sessions_count";
        public const string NODE_UPLOAD = "upload";
        public const string NODE_DOWNLOAD = "download";
        public const string NODE_SIZE = "size";
        public const string NODE_ACTIVE = "active";
        public const string NODE_TOTAL = "total";
        public const string NODE_INDEX = "index";
        public const string NODE_RESTART = "restart";
        public const string NODE_CAPTURE = "capture";
        public const string NODE_USER = "user";
        public const string NODE_REMOTE_ACCESS = "rem_access";
        public const string NODE_LOCAL_STATION_PARAMETERS = "local_station_params";
        public const string NODE_COUNT = "count";
        public const string NODE_OWNER = "owner";
        public const string NODE_GUEST_LIST = "guest_lst";
        public const string NODE_SERVER_NOTIFICATION = "server_notification";
        public const string NODE_CHANNEL = "channel";
        public const string NODE_TO = "to";
        public const string NODE_FROM = "from";
        public const string NODE_SUBJECT = "subject";
        public const string NODE_BODY = "body";
        public const string NODE_INVOICE = "invoice";
        public const string NODE_FEE = "fee";
        public const string NODE_FREE_SERVICE_DAYS = "free_service_days";
        public const string NODE_ALLOWED = "allowed";
        public const string NODE_REASON = "reason";
        public const string NODE_CREDENTIALS = "credentials";
        public const string NODE_LAST_UPDATE = "last_update";
        public const string NODE_ONLINE = "online";
        public const string NODE_SYSTEM_INFO = "system_info";
        public const string NODE_IN_QUEUE_SIZE = "in_queue_size";
        public const string NODE_IN_QUEUE_PROC_RATE = "in_queue_proc_rate";
        /// <summary>
        /// NODE_OUT_QUEUE_SIZE and NODE_OUT_QUEUE_PROC_RATE are the out-queue tags that
        /// SystemInfo.ToXmlNode writes beside the in-queue ones.
        /// </summary>
        public const string NODE_OUT_QUEUE_SIZE = "out_queue_size";
        public const string NODE_OUT_QUEUE_PROC_RATE = "out_queue_proc_rate";
        public const string NODE_TOTAL_CLIENT_HANDLER_COUNT = "total_client_handler_count";
        public const string NODE_ACTIVE_CLIENT_HANDLER_COUNT = "active_client_handler_count";
        /// <summary>
        /// NODE_UPLOAD_RATE and NODE_DOWNLOAD_RATE are separate from NODE_UPLOAD ('upload') and
        /// NODE_DOWNLOAD ('download'), so a rate and an amount are stored under different element
        /// names.
        /// </summary>
        public const string NODE_UPLOAD_RATE = "upload_rate";
        public const string NODE_DOWNLOAD_RATE = "download_rate";
        public const string NODE_USER_COUNT = "user_count";
        public const string NODE_CLIENT_COUNT = "client_count";
        public const string NODE_START_TIME = "start_time";
        public const string NODE_MAX_DEDICATED_CONNECTIONS = "max_dedicated_connections";
        public const string NODE_PUBLIC = "public";
        public const string NODE_GRABBER_MODE = "grab_mode";
        /// <summary>
        /// Short tag for the client's user agent string.
        /// </summary>
        public const string NODE_USER_AGENT = "ua";
        public const string NODE_FRAME_STREAM_QUALITY = "frame_stream_quality";
        public const string NODE_FRAME_RATE = "frame_rate";
        public const string NODE_IMAGE_PERCENTAGE = "image_percentage";
        public const string NODE_MIN_MOBILE_CLIENT_VERSION = "min_mobile_client_version";
        public const string NODE_MAX_FRAMERATE = "max_framerate";
        public const string NODE_MAX_SMOOTHNESS = "max_smoothness";
        public const string NODE_MEDIA_TRANSPORT = "media_transport";
        public const string NODE_PREVIEW = "preview";
        /// <summary>
        /// NODE_CLIENT_SETTINGS_URL and NODE_IP_SETTINGS_URL carry their purpose in the name
        /// itself, while NODE_URL ('url') is generic; reading NODE_URL returns neither of these
        /// two.
        /// </summary>
        public const string NODE_CLIENT_SETTINGS_URL = "client_settings_url";
        public const string NODE_IP_SETTINGS_URL = "ip_settings_url";
        public const string NODE_XMPP_GATEWAY = "xmpp_gateway";
        public const string NODE_CHECK_FOR_UPDATE = "check_for_update";
        public const string NODE_TCP_SERVER_THREADS_COUNT = "tcp_server_threads_count";
        public const string NODE_IMEI = "imei";
        public const string NODE_VIEWER = "viewer";
        /// <summary>
        /// A new tag added anywhere in the class must use a value not already taken, since no two
        /// constants here share a value and a reused one would make two fields name the same
        /// element.
        /// </summary>
        public const string NODE_DEFAULT_DIR = "default_dir";
    }
}
