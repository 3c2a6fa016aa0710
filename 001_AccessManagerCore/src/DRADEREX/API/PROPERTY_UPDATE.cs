using System.Runtime.Serialization;

namespace DRADEREX.API
{
    /// <summary>
    /// Set the properties for added, update, remove item(s)
    /// </summary>
    [DataContract(Namespace = "http://devices.example")]
    public enum PROPERTY_UPDATE
    {
        /// <summary>
        /// Do nothing
        /// </summary>
        [EnumMember]
        NONE = 0,

        /// <summary>
        /// Add new item or update if already exisiting
        /// </summary>
        [EnumMember]
        ADD_OR_UPDATE,

        /// <summary>
        /// Clear all, and add new item
        /// </summary>
        [EnumMember]
        REMOVE_AND_UPDATE,

        /// <summary>
        /// Remove the item
        /// </summary>
        [EnumMember]
        REMOVE = 4
    }
}
