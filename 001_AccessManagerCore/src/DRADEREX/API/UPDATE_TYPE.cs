/*
 * Update kinds exchanged as a data contract under the devices namespace.
 */
using System.Xml.Serialization;

namespace DRADEREX.API
{
    [System.Runtime.Serialization.DataContract(Namespace = "http://devices.example")]
    public enum UPDATE_TYPE
    {
        /// <summary>
        /// Every member carries EnumMember, so all four values serialize by name.
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        UPDATE,
        [System.Runtime.Serialization.EnumMember]
        UPDATEPARTIAL,
        [System.Runtime.Serialization.EnumMember]
        ADD,
        [System.Runtime.Serialization.EnumMember]
        ADDORUPDATE
    };
}
