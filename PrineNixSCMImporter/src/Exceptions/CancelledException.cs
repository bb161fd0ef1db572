/*
 * Carries no data and signals cancellation through its type alone.
 */
using System;

namespace PrineNix.SCMImporter.Exceptions {
    class CancelledException : Exception {
        public CancelledException() {
        }
    }
}
