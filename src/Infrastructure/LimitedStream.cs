/*
 * Wraps a stream so that reading from it stops with an exception once a byte limit is passed. A
 * caller can cap how much it consumes without knowing the length in advance. Every read overload
 * passes its result through Count, which keeps the running total that Position reports.
 */
namespace Nop.Plugin.Misc.InstagramAutomation.Infrastructure;

/// <summary>
/// Read-only wrapper that throws <see cref="InvalidOperationException"/> once more than the given
/// number of bytes has been read from the inner stream. The inner stream is not disposed.
/// </summary>
public class LimitedStream : Stream
{
    private readonly Stream _inner;
    private readonly long _maxBytes;
    private long _read;

    public LimitedStream(Stream inner, long maxBytes)
    {
        _inner = inner ?? throw new ArgumentNullException(nameof(inner));
        _maxBytes = maxBytes;
    }

    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => false;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => _read; set => throw new NotSupportedException(); }

    public override int Read(byte[] buffer, int offset, int count) => Count(_inner.Read(buffer, offset, count));

    public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        => Count(await _inner.ReadAsync(buffer.AsMemory(offset, count), cancellationToken));

    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        => Count(await _inner.ReadAsync(buffer, cancellationToken));

    private int Count(int read)
    {
        // Bytes are counted after the inner read, so the limit applies to the total. With a limit
        // of 10, reads of 6 and 4 pass, and a further read of 1 brings the total to 11 and throws.
        // A read of 0 at the end adds nothing.
        _read += read;
        if (_read > _maxBytes)
            throw new InvalidOperationException($"The body is larger than {_maxBytes} bytes.");
        return read;
    }

    public override void Flush() { }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
}
