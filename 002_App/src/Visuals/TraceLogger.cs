    /*
     * Writes log messages to System.Diagnostics.Trace, optionally prefixed and stamped with local
     * time, and notifies MessageLogged subscribers.
     */
    namespace Visuals 
    { 
        using System; 
        using System.CodeDom.Compiler; 
        using Support; 
        internal class TraceLogger : Experimentation.LoggerBase 
        { 
            private bool includeTimestamp; 
            private readonly string prefix; 
            public EventHandler<LogMessageEventArgs> MessageLogged; 
            public TraceLogger(string y = null, 
                bool z = false) 
            { 
                includeTimestamp = z; 
                prefix = y; 
            } 

            public string Prefix 
            { 
                get { return prefix; } 
            } 

            public override void LogMessage(string y) 
            { 
                // Subscribers get the raw message and prefix before either is applied; with prefix
                // X: and timestamps on, hi is written as [HH:mm:ss.fff] X: hi.
                this.MessageLogged?.Invoke(this, new LogMessageEventArgs(y, this.Prefix)); 
                if (this.Prefix != null) y = this.Prefix + y; 
                if (this.includeTimestamp) y = $"[{DateTime.Now:HH:mm:ss.fff}] {y}"; 

                System.Diagnostics.Trace.WriteLine(y); 
            } 
        } 
    } 
