namespace AccessManagerCore
{
    /// <summary>
    /// Implicit values: USER_ADMIN is 0, so a default level never grants admin page access.
    /// </summary>
    public enum DRADEREX_Admin_Level
    {
        /// <summary>
        /// Admin level is user
        /// Can not access admin page
        /// </summary>
        USER_ADMIN,
        /// <summary>
        /// Admin level is super admin
        /// Can access admin page
        /// </summary>
        SUPER_ADMIN
    };
}
