/*
 * Days of the week as a data contract enum, MONDAY 1 through SUNDAY 7, with HOLIDAY as 0.
 */
using System.Runtime.Serialization;

namespace DRADEREX.API
{
    [DataContract (Namespace = "http://vendor.example")]
    public enum DAY_OF_WEEK
    {
        [EnumMember]HOLIDAY = 0,
        [EnumMember]MONDAY = 1,
        [EnumMember]TUESDAY = 2,
        [EnumMember]WEDNESDAY = 3,
        [EnumMember]THURSDAY = 4,
        [EnumMember]FRIDAY = 5,
        [EnumMember]SATURDAY = 6,
        [EnumMember]SUNDAY = 7
    }
}
