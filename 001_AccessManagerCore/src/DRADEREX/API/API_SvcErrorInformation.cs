/*
 * Service response statuses for DataContract serialization, plus a schedule on/off flag.
 */
using System.Runtime.Serialization;

namespace DRADEREX.API
{
    [DataContract(Namespace = "http://devices.example")]
    public enum SVC_RESPONSE_STATUS
    {
        [EnumMember]
        OK,
        [EnumMember]
        ERROR,
        [EnumMember]
        LOGINFAIL,
        [EnumMember]
        SESSION_EXPIRED,
        [EnumMember]
        SESSION_INVALID,
        [EnumMember]
        WARNING,
    }

    /// <summary>
    /// This enum is not a data contract; DISABLE is 0 and ENABLE is 1.
    /// </summary>
    public enum Schedule_Status
    {
        DISABLE,
        ENABLE
    }
}
