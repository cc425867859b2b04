/*
 * Frames messages over a pair of streams supplied by a subclass, which also implements Connect and
 * WaitForConnection. Each message is written as a 4-byte length from BitConverter followed by the
 * payload, and read back the same way. Reads and writes take separate locks, so one read and one
 * write can run at once while concurrent readers, or concurrent writers, are serialised.
 * GetMessage reports every failure as a return of 0, while PutMessage swallows only some write
 * failures.
 */
using System.IO;
using System.Diagnostics.Tracing;
using System.Text;
using System;
using System.Threading;
using System.Buffers;
using Buffers;

namespace Experimentation;

internal abstract class StreamMessageTransport : IMessageChannel
{
	private readonly object readLock = new object();

	private readonly object writeLock = new object();

	protected abstract Stream ReadStream { get; }

	protected abstract Stream WriteStream { get; }

	protected virtual bool CanGetMessage => true;

	protected virtual bool CanPutMessage => true;

	public abstract void Connect();

	public abstract void WaitForConnection();

	/// <summary>
	/// Returns the payload length copied into buffer. It returns 0 for end of stream, a negative
	/// length, a length larger than buffer, or an IOException or ObjectDisposedException. A
	/// zero-length message also returns 0, so callers cannot tell it from failure.
	/// </summary>
	public int GetMessage(Span<byte> buffer, CancellationToken cancellationToken)
	{
		if (ReadStream == null)
		{
			throw new InvalidOperationException();
		}
		if (!CanGetMessage)
		{
			return 0;
		}
		try
		{
			lock (readLock)
			{
				byte[] array = new byte[4];
				int num = 0;
				while (num < 4)
				{
					int read = ReadStream.Read(array, num, 4 - num);
					if (read == 0)
					{
						return 0;
					}
					num += read;
				}
				// BitConverter uses the machine's byte order; on a little-endian machine the bytes
				// 05 00 00 00 announce a 5-byte payload.
				int num2 = BitConverter.ToInt32(array, 0);
				if (num2 < 0 || num2 > buffer.Length)
				{
					return 0;
				}
				byte[] array2 = new byte[num2];
				int num3;
				for (num = 0; num < num2; num += num3)
				{
					num3 = ReadStream.Read(array2, num, num2 - num);
					if (num3 == 0)
					{
						return 0;
					}
				}
				array2.CopyTo(buffer);
				return num2;
			}
		}
		catch (IOException)
		{
			return 0;
		}
		catch (ObjectDisposedException)
		{
			return 0;
		}
	}

	/// <summary>
	/// Only IOException and ObjectDisposedException instances that match the filters below are
	/// logged and dropped; any other exception reaches the caller.
	/// </summary>
	public void PutMessage(ReadOnlySpan<byte> message)
	{
		if (WriteStream == null)
		{
			throw new InvalidOperationException();
		}
		if (!CanPutMessage)
		{
			return;
		}
		try
		{
			lock (writeLock)
			{
				// The rented array may be longer than needed, so only message.Length + 4 bytes are
				// written: a 10-byte message sends 14 bytes.
				byte[] array = ArrayPool<byte>.Shared.Rent(message.Length + 4);
				BitConverter.GetBytes(message.Length).CopyTo(array, 0);
				Span<byte> span = array.AsSpan();
				message.CopyTo(span.Slice(4));
				WriteStream.Write(array, 0, message.Length + 4);
				WriteStream.Flush();
				ArrayPool<byte>.Shared.Return(array);
			}
		}
		catch (IOException ex) when (!CanPutMessage)
		{
			Console.WriteLine($"Failed to write message. Exception: {ex}");
		}
		catch (IOException ex2) when (ex2.Message.Contains("Pipe is broken"))
		{
			Console.WriteLine($"Failed to write message when pipe is broken. Exception: {ex2}");
		}
		catch (ObjectDisposedException ex3) when (!CanPutMessage)
		{
			Console.WriteLine($"Failed to write message when object is disposed. Exception: {ex3}");
		}
	}
}
