/*
 * Declares a serializable exception with no members of its own; each constructor passes its
 * arguments to Exception.
 */
using System;

namespace WelsaVik {
    [Serializable]
    public class CanException : Exception {
        public CanException() { }
        public CanException(string message) : base(message) { }
        public CanException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Called during deserialization to rebuild the exception from stored data.
        /// </summary>
        protected CanException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
