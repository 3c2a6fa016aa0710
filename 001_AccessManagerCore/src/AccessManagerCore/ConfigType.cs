/*
 * Configuration setting keys numbered from 1, so 0 names no member.
 */
namespace AccessManagerCore
{
    public enum ConfigType
    {
        AutoSync = 1,
        DBVersion,
        SMSversion,
        Emailversion,
        APBMode
    }
}
