// Stand-in for Unity Netcode for GameObjects' serialization: INetworkSerializable, IReaderWriter,
// BufferSerializer<T>, FastBufferWriter and FastBufferReader over a real byte buffer (values are
// stored little-endian as laid out in memory, strings as a length and UTF-16 chars), and
// Unity.Collections' Allocator.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace Unity.Collections
{
    /// <summary>
    /// Only Temp exists here, while Unity.Collections' Allocator has further members such as
    /// Persistent.
    /// </summary>
    public enum Allocator
    {
        Temp
    }
}

namespace Unity.Netcode
{
    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    public interface IReaderWriter
    {
        bool IsWriter { get; }
        FastBufferReader GetFastBufferReader();
        FastBufferWriter GetFastBufferWriter();
    }

    /// <summary>Wraps the writer or the reader an INetworkSerializable goes through.</summary>
    internal sealed class BufferSerializerImpl : IReaderWriter
    {
        private readonly FastBufferReader m_Reader;
        private readonly FastBufferWriter m_Writer;

        internal BufferSerializerImpl(FastBufferReader reader, FastBufferWriter writer)
        {
            m_Reader = reader;
            m_Writer = writer;
        }

        public bool IsWriter => m_Writer != null;
        public FastBufferReader GetFastBufferReader() => m_Reader ?? throw new InvalidOperationException("This serializer is a writer.");
        public FastBufferWriter GetFastBufferWriter() => m_Writer ?? throw new InvalidOperationException("This serializer is a reader.");
    }

    /// <summary>
    /// Unlike Netcode's BufferSerializer, which also offers SerializeValue methods that read or
    /// write, this one only exposes IsWriter and the underlying reader or writer.
    /// </summary>
    public readonly struct BufferSerializer<TReaderWriter> where TReaderWriter : IReaderWriter
    {
        private readonly TReaderWriter m_Impl;

        internal BufferSerializer(TReaderWriter impl)
        {
            m_Impl = impl;
        }

        public bool IsWriter => m_Impl.IsWriter;
        public FastBufferReader GetFastBufferReader() => m_Impl.GetFastBufferReader();
        public FastBufferWriter GetFastBufferWriter() => m_Impl.GetFastBufferWriter();
    }

    public sealed class FastBufferWriter : IDisposable
    {
        /// <summary>Tells the INetworkSerializable overloads apart from the plain-value ones.</summary>
        public struct ForNetworkSerializable
        {
        }

        private byte[] m_Buffer;

        /// <summary>A buffer of size bytes.</summary>
        public FastBufferWriter(int size, Allocator allocator)
        {
            // The allocator argument is ignored: the bytes live in a managed array rather than in
            // native memory allocated with it.
            m_Buffer = new byte[size];
        }

        public int Length { get; private set; }

        public byte[] ToArray()
        {
            return m_Buffer.AsSpan(0, Length).ToArray();
        }

        public void WriteValueSafe<T>(in T value) where T : unmanaged
        {
            MemoryMarshal.Write(Reserve(Unsafe.SizeOf<T>()), in value);
        }

        public void WriteValueSafe(string s)
        {
            WriteValueSafe(s.Length);
            MemoryMarshal.AsBytes(s.AsSpan()).CopyTo(Reserve(s.Length * 2));
        }

        public void WriteValueSafe<T>(in T value, ForNetworkSerializable unused = default) where T : INetworkSerializable
        {
            value.NetworkSerialize(new BufferSerializer<BufferSerializerImpl>(new BufferSerializerImpl(null, this)));
        }

        public void Dispose()
        {
            m_Buffer = Array.Empty<byte>();
            Length = 0;
        }

        private Span<byte> Reserve(int count)
        {
            if (Length + count > m_Buffer.Length)
            {
                throw new OverflowException("Writing past the end of the buffer");
            }
            var span = m_Buffer.AsSpan(Length, count);
            Length += count;
            return span;
        }
    }

    public sealed class FastBufferReader : IDisposable
    {
        private byte[] m_Buffer;
        private int m_Position;

        public FastBufferReader(FastBufferWriter writer, Allocator allocator)
        {
            m_Buffer = writer.ToArray();
        }

        public void ReadValueSafe<T>(out T value) where T : unmanaged
        {
            value = MemoryMarshal.Read<T>(Take(Unsafe.SizeOf<T>()));
        }

        public void ReadValueSafe(out string s)
        {
            ReadValueSafe(out int length);
            s = new string(MemoryMarshal.Cast<byte, char>(Take(length * 2)));
        }

        public void ReadValueSafe<T>(out T value, FastBufferWriter.ForNetworkSerializable unused = default) where T : INetworkSerializable, new()
        {
            value = new T();
            value.NetworkSerialize(new BufferSerializer<BufferSerializerImpl>(new BufferSerializerImpl(this, null)));
        }

        public void Dispose()
        {
            m_Buffer = Array.Empty<byte>();
            m_Position = 0;
        }

        private ReadOnlySpan<byte> Take(int count)
        {
            if (m_Position + count > m_Buffer.Length)
            {
                throw new OverflowException("Reading past the end of the buffer");
            }
            var span = new ReadOnlySpan<byte>(m_Buffer, m_Position, count);
            m_Position += count;
            return span;
        }
    }
}
