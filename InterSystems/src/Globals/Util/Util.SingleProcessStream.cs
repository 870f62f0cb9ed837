/*
 * Stream that passes bytes to and from a native connection object in the same process instead of
 * over a network socket. The constructor takes the native handle from an already connected
 * SingleProcessSocket. Each Write or Read copies through an unmanaged buffer that the native
 * methods in __implMethods read or fill. The two unmanaged buffers start at 1,024 bytes, grow on
 * demand and are freed only by Close, and seeking, length and position are not supported.
 */
namespace InterSystems.Globals.Util {
using System;
using System.IO;
using System.Runtime;
using System.Runtime.InteropServices;


/// <summary> SingleProcessStream is an implementation of Stream that routes its bytes not
/// through the network, but in-process to a server execution of Cache'.
/// <para>
/// SingleProcessStream is instantiated in a call to <see cref="SingleProcessSocket.SingleProcessSocket"></see>.
/// </para>
/// 
/// </summary>
/// <seealso cref="SingleProcessSocket">
/// </seealso>
sealed internal class SingleProcessStream: Stream {

    // No-argument constructor initial buffer sizes.
    private const int __initialBufferSize = 1024;

    /// <summary>
    /// Current capacities of the two unmanaged buffers; each is compared with the request size
    /// before every transfer.
    /// </summary>
    private int     __outputBufferSize = __initialBufferSize;
    private int     __inputBufferSize = __initialBufferSize;

    // These buffers are used internally to communicate across
    // the C++ Streams API boundary.
    private IntPtr __inputBuffer = Marshal.AllocHGlobal(__initialBufferSize), __outputBuffer = Marshal.AllocHGlobal(__initialBufferSize);

    // Here is the class discovery for our native methods.
    static internal MethodWrapper __implMethods;

    // This points to a native Stream object.
    private long      __impl;

    /// <summary>
    /// The socket must already be connected, since its handle is copied once here and used for
    /// every later call.
    /// </summary>
    public SingleProcessStream(SingleProcessSocket spcSocket) {
        __impl = spcSocket.GetConnectionHandle();
    }

    /// <summary>
    /// Not used, occurs only when flushing a BufferedStream
    /// </summary>
    /// <param name="b">byte value to be written</param>
    public override void                    WriteByte(byte b)
    {
        // Should never be hit since we don't have a BufferedStream
    }

    /// <summary> Write a chunk of the byte array to the Cache stream.  Will result in a SYSTEM ERROR if
    /// the Cache stream called reads in bytes and isn't expecting them.
    /// 
    /// </summary>
    public unsafe override void            Write(byte[] buffer, Int32 offset, Int32 length)
    {
        // Grows the buffer first so the whole request fits, because Marshal.Copy writes length
        // bytes into the unmanaged buffer.
        if (length > __outputBufferSize) GrowOutputBuffer(length);
        Marshal.Copy(buffer, offset, __outputBuffer, length);
        __implMethods.SingleProcessStream_writeDotNetImpl(__impl, (char *)__outputBuffer, length);
    }

    /// <summary>
    /// No-op since BufferedStream was not used.
    /// </summary>
    public override void                    Flush() {
        // Should never be hit, since we aren't using a BufferedStream.
    }

    /// <summary> Read a chunk of the byte array from the Cache stream. 
    /// 
    /// </summary>
    public unsafe override Int32            Read(byte[] buffer, Int32 offset, Int32 length)
    {
        // The requested length is clipped to the room left in the caller's array after offset, so
        // the copy back cannot overrun it. The value reported to the caller is the native read's
        // return value.
        int bufferLength = buffer.Length - offset; // amount of space left in buffer
        if (length > bufferLength) length = bufferLength;
        if (length > __inputBufferSize) GrowInputBuffer(length);
        Int32 res = __implMethods.SingleProcessStream_readDotNetImpl(__impl, (char *)__inputBuffer, length);
        Marshal.Copy(__inputBuffer, buffer, offset, length);
        return res;
    }

    ///<summary> Close the stream. </summary>
    public override void                    Close() {
        Marshal.FreeHGlobal(__outputBuffer);
        Marshal.FreeHGlobal(__inputBuffer);
        __outputBuffer = __inputBuffer = IntPtr.Zero;
    }

    /// <summary>
    /// Frees the old buffer without copying it, which works because a transfer always fills the
    /// buffer afterwards. The size doubles, or jumps to needed plus 1,024 if doubling is not
    /// enough: starting from 1,024, a need of 1,500 gives 2,048 and a need of 3,000 gives 4,024.
    /// </summary>
    private void GrowOutputBuffer(int needed)
    {
        Marshal.FreeHGlobal(__outputBuffer);
        __outputBufferSize *= 2;
        if (needed > __outputBufferSize) __outputBufferSize = needed + __initialBufferSize;
        __outputBuffer = Marshal.AllocHGlobal(__outputBufferSize);
    }

    /// <summary>
    /// Uses the same growth rule as the output buffer.
    /// </summary>
    private void GrowInputBuffer(int needed)
    {
        Marshal.FreeHGlobal(__inputBuffer);
        __inputBufferSize *= 2;
        if (needed > __inputBufferSize) __inputBufferSize = needed + __initialBufferSize;
        __inputBuffer = Marshal.AllocHGlobal(__inputBufferSize);
    }

    /// <summary>
    /// Forward-only channel: reads and writes are supported, and every operation involving position
    /// or length throws NotSupportedException.
    /// </summary>
    public override bool CanRead { get { return true; } }
    public override bool CanSeek { get { return false; } }
    public override bool CanWrite { get { return true; } }
    public override long Length { get { throw new NotSupportedException(); } }
    public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
    public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
    public override void SetLength(long value) { throw new NotSupportedException(); }
}
}
