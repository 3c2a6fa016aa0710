namespace AccessManagerCore
{
    /// <summary>
    /// Implicit numbering makes EQUAL 0, the default quantifier.
    /// </summary>
    public enum FILTERQUANTIFIER
    {
        /// <summary>
        /// Lower and upper value range
        /// </summary>
        EQUAL,

        EQUAL_GREATER,

        EQUAL_LESSER,

        GREATER_THAN,

        LESSER_THAN,
    }
}
