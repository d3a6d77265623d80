// Stand-in for the few Windows Runtime base types the program uses (Windows.Foundation,
// Windows.Storage.Streams, and the buffer extensions of System.Runtime.WindowsRuntime).
// Windows Runtime is not here; this lets the code that uses it run under Mono.
namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Storage.Streams
{
    /// <summary>A block of bytes handed to and from the runtime.</summary>
    public interface IBuffer
    {
        uint Length { get; }
    }

    sealed class ByteBuffer(byte[] bytes) : IBuffer
    {
        public byte[] Bytes { get; } = bytes;
        public uint Length => (uint)Bytes.Length;
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    using global::Windows.Storage.Streams;

    public static class WindowsRuntimeBufferExtensions
    {
        public static IBuffer AsBuffer(this byte[] bytes) => new ByteBuffer(bytes);
        public static byte[] ToArray(this IBuffer buffer) => ((ByteBuffer)buffer).Bytes.ToArray();
    }
}
