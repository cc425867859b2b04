    /*
     * Starts work as long-running tasks on the default scheduler, hinting a dedicated thread,
     * refusing attached children and using no cancellation when no token is given.
     */
    namespace Support 
    { 
        using System; 
        using System.CodeDom.Compiler; 
        using System.Threading; 
        using System.Threading.Tasks; 
        internal static class TaskHelpers 
        { 
            public static Task StartLongRunning(Action y, CancellationToken? z = null) 
            { 
                return Task.Factory.StartNew(y, 
                    z ?? CancellationToken.None, 
                    TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, 
                    TaskScheduler.Default); 
            } 

            public static Task<T> StartLongRunningTask<T>(Func<T> y, CancellationToken? z = null) 
            { 
                return Task.Factory.StartNew(y, 
                    z ?? CancellationToken.None, 
                    TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, 
                    TaskScheduler.Default); 
            } 

            public static Task<T> StartLongRunningTask<T>(Func<Task<T>> y, CancellationToken? z = null) 
            { 
                // Unwrap makes the returned task finish with the inner task's result, not when the
                // delegate hands back its task; the long-running thread only covers the delegate
                // up to its first await.
                return Task.Factory.StartNew(y, 
                    z ?? CancellationToken.None, 
                    TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, 
                    TaskScheduler.Default).Unwrap(); 
            } 
        } 
    } 
