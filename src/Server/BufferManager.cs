using System.Net.Sockets;

namespace Snitch.Server;

/// <summary>
/// One large buffer sliced among the pooled SocketAsyncEventArgs, bytesPerArgs bytes each, so the
/// receive buffers are allocated once and never fragment the heap.
/// </summary>
public class BufferManager
{
    private readonly int _totalBytes;
    private readonly int _bytesPerArgs;
    private byte[] _buffer;
    private int _currentIndex;

    public BufferManager(int totalBytes, int bytesPerArgs)
    {
        _totalBytes = totalBytes;
        _bytesPerArgs = bytesPerArgs;
    }

    public void InitBuffer()
    {
        _buffer = new byte[_totalBytes];
        _currentIndex = 0;
    }

    /// <summary>
    /// Gives the args the next free slice; false when the buffer is used up.
    /// </summary>
    public bool SetBuffer(SocketAsyncEventArgs args)
    {
        if (_currentIndex + _bytesPerArgs > _totalBytes)
        {
            return false;
        }

        args.SetBuffer(_buffer, _currentIndex, _bytesPerArgs);
        _currentIndex += _bytesPerArgs;
        return true;
    }
}
