/*
 * Trigger keys: IN is 0 and OUT is 1, then F1 to F40.
 */
namespace AccessManagerCore
{
    public enum TRIGGERTYPE
    {
        IN,

        OUT,

        /// <summary>
        /// The function keys take values 2 to 41, so Fn equals n + 1.
        /// </summary>
        F1,

        F2,

        F3,

        F4,

        F5,

        F6,

        F7,

        F8,

        F9,

        F10,

        F11,

        F12,

        F13,

        F14,

        F15,
        F16,
        F17,
        F18,
        F19,
        F20,
        F21,
        F22,
        F23,
        F24,
        F25,
        F26,
        F27,
        F28,
        F29,
        F30,
        F31,
        F32,
        F33,
        F34,
        F35,
        F36,
        F37,
        F38,
        F39,
        F40,

        /// <summary>
        /// UNKNOWN follows F40 with value 42.
        /// </summary>
        UNKNOWN,
    }
}
