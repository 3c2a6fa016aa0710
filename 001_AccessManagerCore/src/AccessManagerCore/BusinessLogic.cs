namespace AccessManagerCore.BusinessLogic
{
    /// <summary>
    /// The AccessManager module's session settings: the timeout that the DAOs' default
    /// constructors pass to nHibernateSession.getNewInstance.
    /// </summary>
    public static class NHibernateModule
    {
        public const int AccessManager = Common.DB_DEFAULT_TIMEOUT;
    }

    /// <summary>
    /// TriggerTermMap.TriggerStatus: 1 is enabled ("T" on the terminal), 0 disabled.
    /// </summary>
    public enum TriggerStatusType
    {
        Disable = 0,
        Enable = 1
    }
}
