namespace AccessManagerCore
{
    /// <summary>
    /// Terminal version.
    /// </summary>
    public enum TERMINAL_VERSION
    {
        /// <summary>
        /// UNKNOWN TERMINAL
        /// </summary>
        UNKNOWN,

        /// <summary>
        /// ACTA 2
        /// </summary>
        ACTA2,

        /// <summary>
        /// ACTA 3
        /// </summary>
        ACTA3,

        /// <summary>
        /// EUROPA 2
        /// </summary>
        EUROPA2,

        /// <summary>
        /// AMPROX 2 (no model code maps to it here)
        /// </summary>
        AMPROX2,
    };

    /// <summary>
    /// Terminal user model
    /// </summary>
    public enum TERMINAL_USER_MODEL
    {
        /// <summary>
        /// Members only name capacity tiers; their numbers run from 0 to 8 in declared order, not
        /// the user counts.
        /// </summary>
        USERS_20,
        USERS_1k,
        USERS_3k,
        USERS_5k,
        USERS_7k,
        USERS_10k,
        USERS_15k,
        USERS_20k,
        USERS_30k
    }

    public enum TERMINAL_CARDTYPE
    {
        /// <summary>
        /// NONE is explicitly 0, so a default value means no card reader; the rest count up from 1.
        /// </summary>
        NONE = 0,
        MIFARE,
        HID_PROX,
        HID_ICLASS,
        EM,
        ACS,
        FELICA,
        BARCODE,
        INVENGO_X500,
        LEGIC,
        HID14443AB,
        CEPAS
    };

    /// <summary>
    /// NONE is 0, so a terminal defaults to having no fingerprint reader.
    /// </summary>
    public enum TERMINAL_FPTYPE
    {
        NONE,
        FAM,
        FLI
    };
}
