using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Snitch.Server
{
    /// <summary>
    /// State for one pending read: a buffer, the caller's memory, the completion source to finish,
    /// and its cancellation token.
    /// </summary>
    readonly struct AsyncReadToken
    {
        public readonly byte[] RentedBuffer;
        public readonly System.Memory<byte> UserBuffer;
        public readonly System.Threading.Tasks.TaskCompletionSource<ReceiveResult> CompletionSource;
        public readonly System.Threading.CancellationToken CancellationToken;

        public AsyncReadToken(byte[] rentedBuffer, System.Memory<byte> userBuffer, System.Threading.Tasks.TaskCompletionSource<ReceiveResult> tcs, System.Threading.CancellationToken cancellationToken = default)
        {
            RentedBuffer = rentedBuffer;
            UserBuffer = userBuffer;
            CompletionSource = tcs;
            CancellationToken = cancellationToken;
        }
    }

    /// <summary>
    /// Write counterpart of AsyncReadToken; its completion source yields an int.
    /// </summary>
    readonly struct AsyncWriteToken
    {
        public readonly byte[] RentedBuffer;
        public readonly System.Memory<byte> UserBuffer;
        public readonly System.Threading.Tasks.TaskCompletionSource<int> CompletionSource;
        public readonly System.Threading.CancellationToken CancellationToken;

        public AsyncWriteToken(byte[] rentedBuffer, System.Memory<byte> userBuffer, System.Threading.Tasks.TaskCompletionSource<int> tcs, System.Threading.CancellationToken cancellationToken = default)
        {
            RentedBuffer = rentedBuffer;
            UserBuffer = userBuffer;
            CompletionSource = tcs;
            CancellationToken = cancellationToken;
        }
    }

    /// <summary>
    /// One finished receive: the args that ran it, the received memory, the byte count and the
    /// sender's endpoint.
    /// </summary>
    public readonly struct ReceiveResult
    {
        public readonly SocketAsyncEventArgs ClientArgs;
        public readonly System.Memory<byte> Contents;
        public readonly int Count;
        public readonly System.Net.EndPoint RemoteEndPoint;

        public ReceiveResult(SocketAsyncEventArgs clientArgs, System.Memory<byte> contents, int count, System.Net.EndPoint remoteEndPoint)
        {
            ClientArgs = clientArgs;
            Contents = contents;
            Count = count;
            RemoteEndPoint = remoteEndPoint;
        }
    }

    public class SocketAsyncEventArgsPool
    {
        /// <summary>
        /// A stack, so the most recently pushed instance is handed out first.
        /// </summary>
        private Stack<SocketAsyncEventArgs> m_pool;
        // Initializes the object pool to the specified size
        //
        // The "capacity" parameter is the maximum number of 
        // SocketAsyncEventArgs objects the pool can hold
        public SocketAsyncEventArgsPool(int capacity)
        {
            // Capacity only presizes the stack; Push past it still succeeds.
            m_pool = new Stack<SocketAsyncEventArgs>(capacity);
        }

        // Add a SocketAsyncEventArg instance to the pool
        //
        //The "item" parameter is the SocketAsyncEventArgs instance to add to the pool
        public void Push(SocketAsyncEventArgs item)
        {
            // Null is rejected before taking the lock, so the stack never holds null.
            if (item == null) { throw new ArgumentNullException("Items added to a SocketAsyncEventArgsPool cannot be null"); }
            lock (m_pool)
            {
                m_pool.Push(item);
            }
        }

        // Removes a SocketAsyncEventArgs instance from the pool
        // and returns the object removed from the pool
        public SocketAsyncEventArgs Pop()
        {
            // Pop on an empty pool throws InvalidOperationException. Count is read without this
            // lock, so a value checked earlier may no longer hold when Pop runs.
            lock (m_pool)
            {
                return m_pool.Pop();
            }
        }
        // The number of SocketAsyncEventArgs instances in the pool
        public int Count { get { return m_pool.Count; } }
    }
}
