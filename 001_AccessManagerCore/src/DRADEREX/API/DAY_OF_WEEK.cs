using System.Runtime.Serialization;

namespace DRADEREX.API
{
    /// <summary>
    /// Monday is 1 and Sunday 7, with 0 for holiday. This differs from System.DayOfWeek, where
    /// Sunday is 0, so values must not be cast between the two.
    /// </summary>
    [DataContract (Namespace = "http://vendor.example")]
    public enum DAY_OF_WEEK
    {
        HOLIDAY = 0,
        MONDAY = 1,
        TUESDAY = 2,
        WEDNESDAY = 3,
        THURSDAY = 4,
        FRIDAY = 5,
        SATURDAY = 6,
        SUNDAY = 7
    }
}
