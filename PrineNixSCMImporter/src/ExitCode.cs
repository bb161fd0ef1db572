using System;


namespace PrineNix.SCMImporter
{
    /// <summary>
    /// Console control signals passed to the handler routine; the values must match the native
    /// ones, hence the explicit 5.
    /// </summary>
    public enum CtrlTypes
    {
        CTRL_C_EVENT = 0,
        CTRL_BREAK_EVENT,
        CTRL_CLOSE_EVENT,
        CTRL_LOGOFF_EVENT = 5,
        CTRL_SHUTDOWN_EVENT
    }

    /// <summary>
    /// Process exit codes; scripts read these numbers, so existing values must not change.
    /// </summary>
    public enum ExitCode
    {
        /// <summary>
        /// Successful exit.
        /// </summary>
        Success = 0,

        /// <summary>
        /// Execution was interrupted by the user.
        /// </summary>
        Cancelled = 1,

        /// <summary>
        /// An unresolved exception occurred.
        /// </summary>
        Exception = 2,

        /// <summary>
        /// Connection to TFS or git failed.
        /// </summary>
        ConnectionFailed = 3,

        /// <summary>
        /// User could not be authenticated with the TFS.
        /// </summary>
        AuthenticationFailed = 4
    }

    /// <summary>
    /// Returns true when the signal was handled, otherwise the next handler is tried.
    /// </summary>
    public delegate bool HandlerRoutine(CtrlTypes CtrlType);
}
