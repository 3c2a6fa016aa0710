/*
 * Two-state flag for automatic syncing; OFF is 0, the default.
 */
namespace AccessManagerCore
{
    public enum AUTOSYNCSTATUS
    {
        OFF,
        ON
    };
}
