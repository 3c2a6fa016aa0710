/*
 * Sync database kinds with explicit values 1 and 2, so 0 is unnamed.
 */
namespace AccessManagerCore
{
    public enum SyncDBType
    {
        syncRegistration = 1,
        syncAddUser = 2,
    }
}
