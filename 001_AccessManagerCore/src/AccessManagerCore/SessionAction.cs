using System.Linq;

namespace AccessManagerCore
{
    /// <summary>
    /// Begin must precede Continue and End; BeginAndEnd covers a single-step session.
    /// </summary>
    public enum SessionAction
    {
        /// <summary>
        /// Start session from current point,
        /// session not ended, can not call another session
        /// </summary>
        Begin,

        /// <summary>
        /// Continue with current session, session not ended.
        /// </summary>
        Continue,

        /// <summary>
        /// End the session.
        /// </summary>
        End,

        /// <summary>
        /// Begin and End a session, session will be closed,
        /// </summary>
        BeginAndEnd

    }

}
