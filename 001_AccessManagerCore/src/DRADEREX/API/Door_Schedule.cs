/*
 * Declares an empty public class in the DRADEREX.API namespace.
 */
using log4net;
using AccessManagerCore;

namespace DRADEREX.API
{
    public class Door_Schedule
    {
    }
}
