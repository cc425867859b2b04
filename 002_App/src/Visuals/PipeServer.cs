/*
 * Serves a message transport over a pipe that already exists at the given path and is opened like
 * a file. One stream opens the path and keeps the handle, and two more streams wrap that same
 * handle, one for reading and one for writing. Connect and WaitForConnection do nothing, because
 * the pipe is open once construction ends.
 */
using System;
using System.IO;
using System.IO.Pipes;
using Microsoft.Win32.SafeHandles;

namespace Visuals;

internal class PipeServer : Experimentation.StreamMessageTransport, IDisposable
{
    private readonly string pipePath;
    private readonly FileStream readFileStream;
    private readonly FileStream writeFileStream;
    // Opens the pipe and owns its handle while the server lives (File.OpenHandle is not in Mono).
    private readonly FileStream handleOwner;

    public PipeServer(string path)
    {
        pipePath = path;
        // FileShare.None makes any other open of this path fail while the server holds it, and
        // FileMode.Open throws if the path is missing.
        handleOwner = new FileStream(
            path: this.GetPipePath(),
            mode: FileMode.Open,
            access: FileAccess.ReadWrite,
            share: FileShare.None,
            bufferSize: 1,
            options: FileOptions.None);
        SafeFileHandle handle = handleOwner.SafeFileHandle;
        // A bufferSize of 1 turns off FileStream buffering, so each write reaches the pipe at
        // once.
        readFileStream = new FileStream(
            handle: handle,
            access: FileAccess.Read,
            bufferSize: 1,
            isAsync: false);
        writeFileStream = new FileStream(
            handle: handle,
            access: FileAccess.Write,
            bufferSize: 1,
            isAsync: false);
    }

    private string GetPipePath()
    {
        return pipePath;
    }

    private FileStream GetReadFileStream()
    {
        return readFileStream;
    }

    private FileStream GetWriteFileStream()
    {
        return writeFileStream;
    }

    protected override Stream ReadStream
    {
        get
        {
            return this.GetReadFileStream();
        }
    }

    protected override Stream WriteStream
    {
        get
        {
            return this.GetWriteFileStream();
        }
    }

    public override void Connect()
    {
    }

    public override void WaitForConnection()
    {
    }

    /// <summary>
    /// The read and write streams are disposed before handleOwner, the stream that opened the
    /// shared handle.
    /// </summary>
    public void Dispose()
    {
        this.GetReadFileStream()
            .Dispose();
        this.GetWriteFileStream()
            .Dispose();
        handleOwner.Dispose();
    }
}
