// Stand-in for the optimizer library com.opttek.optquest (an outside optimizer that can't be had): the
// error it raises for a bad model or a failed run.
namespace com.opttek.optquest
{
    using System;

    public class COptQuestException : Exception
    {
        public COptQuestException(string message)
            : base(message)
        {
        }

        public string getMessage()
        {
            return Message;
        }
    }
}
