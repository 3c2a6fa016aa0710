/*
 * Administrator levels from PERSONALUSER (0) up to SUPERADMIN (3), serialised as a data contract
 * enum.
 */
using System.Runtime.Serialization;

namespace DRADEREX.API
{
    [DataContract(Namespace = "http://vendor.example")]
    public enum ADMIN_LEVEL
    {
        [EnumMember]PERSONALUSER = 0,
        [EnumMember]NETWORKADMIN = 1,
        [EnumMember]USERADMIN = 2,
        [EnumMember]SUPERADMIN = 3
    }
}
