/*
 * FP_SECURITY_LEVEL values from LOW (0) up to HIGHEST (3), serialised as a data contract enum.
 */
using System.Runtime.Serialization;

namespace DRADEREX.API
{
    [DataContract(Namespace = "http://vendor.example")]
    public enum FP_SECURITY_LEVEL
    {
        [EnumMember]LOW = 0,
        [EnumMember]NORMAL = 1,
        [EnumMember]HIGH = 2,
        [EnumMember]HIGHEST = 3
    }
}
