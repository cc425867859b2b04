    /*
     * Carries one logged message with its prefix kept apart; TraceLogger raises it with the text
     * before any prefix or timestamp is added.
     */
    namespace Support 
    { 
        using System; 
        internal class LogMessageEventArgs : EventArgs 
        { 
            public readonly string Message; 
            public readonly string Prefix; 
            public LogMessageEventArgs(string y, 
                string prefix) 
            { 
                Message = y; 
                Prefix = prefix; 
            } 
        } 
    } 
