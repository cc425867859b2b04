/*
 * Defines an exception type that carries only a caller-supplied message.
 */
namespace Xml {
    internal class ProbeException : System.Exception {
        public ProbeException(string message) : base(message) {
        }
    }
}
