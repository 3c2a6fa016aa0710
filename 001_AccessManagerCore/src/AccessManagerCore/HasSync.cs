/*
 * Sync flag as an enum; FALSE is 0 and TRUE is 1.
 */
namespace AccessManagerCore
{
    public enum HasSync
    {
        FALSE,
        TRUE,
    }
}
