using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using Scheduling;

namespace Xml;

/// <summary>
/// Owns three inheritable anonymous pipes that are handed to a child process, plus two background
/// threads that turn the child's standard output and standard error into log lines.
/// </summary>
internal class ProcessOutputRelay : IDisposable
{
    private readonly AnonymousPipeServerStream errorPipe;

    private readonly AnonymousPipeServerStream inputPipe;

    private readonly AnonymousPipeServerStream outputPipe;

    private readonly CancellationTokenSource outputCancellation;

    private readonly CancellationTokenSource errorCancellation;

    private readonly Thread outputThread;

    private readonly Thread errorThread;

    private readonly ILogSink logger;

    private string processName = string.Empty;

    /// <summary>
    /// Gets a reference to the anonymous pipe for Standard Output (from the process perspective)
    /// </summary>
    public AnonymousPipeServerStream OutputPipe => outputPipe;

    /// <summary>
    /// Gets a reference to the anonymous pipe for Standard Error (from the process perspective)
    /// </summary>
    public AnonymousPipeServerStream ErrorPipe => errorPipe;

    /// <summary>
    /// Gets a reference to the anonymous pipe for Standard Input (from the process perspective)
    /// </summary>
    public AnonymousPipeServerStream InputPipe => inputPipe;

    private CancellationTokenSource OutputCancellation => outputCancellation;

    private CancellationTokenSource ErrorCancellation => errorCancellation;

    private Thread OutputThread => outputThread;

    private Thread ErrorThread => errorThread;

    private string ProcessName
    {
        get
        {
            return processName;
        }
        set
        {
            processName = value;
        }
    }

    private ILogSink Logger => logger;

    /// <summary>
    /// Initializes a new instance of <see cref="ProcessOutputRelay"/> with the specified logger
    /// </summary>
    /// <param name="scriptHostLogger">The logger for logging script host operations</param>
    public ProcessOutputRelay(ILogSink scriptHostLogger)
    {
        logger = scriptHostLogger;
        // The output and error ends are read here (In) and the input end is written here (Out);
        // Inheritable lets the client handles be passed down to the child process.
        outputPipe = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable);
        errorPipe = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable);
        inputPipe = new AnonymousPipeServerStream(PipeDirection.Out, HandleInheritability.Inheritable);
        outputCancellation = new CancellationTokenSource();
        errorCancellation = new CancellationTokenSource();
        // The threads are only created here and are started by Start, so the pipes can be handed
        // to the child before any reading begins.
        outputThread = new Thread(ReadOutput);
        errorThread = new Thread(ReadError);
    }

    /// <summary>
    /// Starts a thread for reading process output and errors until such time as the logger is disposed
    /// </summary>
    /// <param name="processName">A name to prepend to lines of output and error</param>
    public void Start(string processName)
    {
        // This must be set before the threads start, because each thread builds its line prefix
        // from it as it begins.
        ProcessName = processName;
        OutputThread.Start();
        ErrorThread.Start();
    }

    /// <summary>
    /// Dispose of the disposable resources
    /// </summary>
    public void Dispose()
    {
        // Cancelling first makes each loop stop at its next check. Disposing the pipes then makes
        // a blocked Read throw, and that ends the loop through its catch.
        OutputCancellation.Cancel();
        ErrorCancellation.Cancel();
        OutputPipe.Dispose();
        ErrorPipe.Dispose();
        InputPipe.Dispose();
        try
        {
            // Each thread gets at most one second to finish. Any exception from Join, such as for
            // a thread that was never started, is swallowed so Dispose itself does not throw.
            OutputThread.Join(TimeSpan.FromSeconds(1.0));
            ErrorThread.Join(TimeSpan.FromSeconds(1.0));
        }
        catch
        {
        }
    }

    private void ReadOutput()
    {
        CaptureOutput(OutputCancellation, OutputPipe, isError: false, "[" + ProcessName + "]", Logger);
    }

    private void ReadError()
    {
        CaptureOutput(ErrorCancellation, ErrorPipe, isError: true, "[" + ProcessName + " ERROR]", Logger);
    }

    /// <summary>
    /// state must be a CancellationTokenSource; any other object throws InvalidCastException on the
    /// cast below.
    /// </summary>
    private static void CaptureOutput(object state, AnonymousPipeServerStream pipe, bool isError, string prefix, ILogSink logger)
    {
        byte[] buffer = new byte[4096];
        CancellationTokenSource cancellationTokenSource = (CancellationTokenSource)state;
        while (!cancellationTokenSource.IsCancellationRequested)
        {
            int num = 0;
            try
            {
                // Any read failure, including the pipe being disposed underneath the read, ends
                // this thread.
                num = pipe.Read(buffer, 0, buffer.Length);
            }
            catch
            {
                break;
            }
            if (num == 0)
            {
                break;
            }
            if (num > 0)
            {
                // Each chunk of up to 4096 bytes is decoded and logged on its own. One log entry
                // can therefore hold several lines, and one line can be split across entries.
                string text = Encoding.UTF8.GetString(buffer, 0, num);
                DateTime utcNow = DateTime.UtcNow;
                // Only minutes, seconds and milliseconds of UTC are shown, e.g. "[07:03.125] [pip]
                // Collecting numpy".
                string text2 = $"[{utcNow:mm:ss.fff}] {prefix} {text}";
                if (isError)
                {
                    logger.LogErrorMessage(text2);
                }
                else
                {
                    logger.LogMessage(text2);
                }
            }
        }
    }
}
