/*
 * Database backends numbered 0 to 5, with NO_DATABASE last.
 */
namespace AccessManagerCore
{
    public enum DATABASE_TYPE
    {
        SQLSERVER,
        MYSQL,
        ORACLE,
        SQLEXPRESS,
        LOCALDB,
        NO_DATABASE
    };
}
