namespace AccessManagerCore
{
    /// <summary>
    /// Values are explicit and gapped; RES1 and RES2 hold slots 2 and 4, so keep every number fixed
    /// when adding modes.
    /// </summary>
    public enum APBTYPE
    {
        /// <summary>
        /// APB mode off
        /// </summary>
        DISABLE = 0,

        /// <summary>
        /// Auto mode
        /// </summary>
        AUTOINOUT = 1,

        /// <summary>
        /// In/out mode
        /// </summary>
        RES1 = 2,

        /// <summary>
        /// Reject mode
        /// </summary>
        REJECT = 3,

        /// <summary>
        /// Reserved
        /// </summary>
        RES2 = 4,

        /// <summary>
        /// APB mode on
        /// </summary>
        APB = 5,

        /// <summary>
        /// APB mode lunch
        /// </summary>
        LUNCHINOUT = 6
    };
}
