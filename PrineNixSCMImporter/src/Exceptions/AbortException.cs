/*
 * Carries the ExitCode to end the program with, along with an optional message or a wrapped
 * exception whose message it reuses.
 */
using System;

namespace PrineNix.SCMImporter.Exceptions {
    class AbortException : Exception {

        public ExitCode ExitCode { get; set; }

        public AbortException(ExitCode code) {
            this.ExitCode = code;
        }

        public AbortException(ExitCode code, string message)
            :base(message) {
            this.ExitCode = code;
        }

        /// <summary>
        /// e must not be null, since its Message is read for the base constructor.
        /// </summary>
        public AbortException(ExitCode code, Exception e) : base(e.Message, e) {
            this.ExitCode = code;
        }
    }
}
