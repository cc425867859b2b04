// Stand-in for the licence library QlmLicenseLib (a licence server that can't be had): the exception the
// library throws when it finds a debugger attached.
namespace QlmLicenseLib
{
    using System;

    public class QlmExceptionDebugger : Exception
    {
        public QlmExceptionDebugger()
            : base("A debugger is attached to the licensed process.")
        {
        }

        public QlmExceptionDebugger(string message)
            : base(message)
        {
        }
    }
}
