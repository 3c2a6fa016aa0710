namespace AccessManagerCore
{
    /// <summary>
    /// OK is 0, so an unset response reads as success; callers must set failures explicitly.
    /// </summary>
    public enum LOGIN_RESPONSE
    {
        /// <summary>
        /// Login ok
        /// </summary>
        OK,

        /// <summary>
        /// No account in database
        /// </summary>
        NO_ACCOUNT,

        /// <summary>
        /// Password is incorrect
        /// </summary>
        INVALID_PASSWORD
    }
}
