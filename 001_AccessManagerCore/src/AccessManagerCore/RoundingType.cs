namespace AccessManagerCore
{
    /// <summary>
    /// DISABLE is 0, so rounding is off unless a type is set.
    /// </summary>
    public enum ROUNDINGTYPE
    {
        DISABLE,
        ROUND_UP,
        ROUND_DOWN,
        ROUND_BOTH
    };
}
