/*
 * Report log statuses; NONE is 0, the default, before shift and break events.
 */
namespace AccessManagerCore
{
    public enum REPORTLOGSTATUS
    {
        NONE,

        SHIFT_IN,

        SHIFT_OUT,

        BREAK_IN,

        BREAK_OUT
    }
}
