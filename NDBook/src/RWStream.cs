/*
 * A growable in-memory byte stream that is both a Stream and a typed reader and writer over one
 * byte array. Writes go through requireBuffer, which reserves room at the current position, grows
 * the array in 1024-byte steps and advances position and length. Reads copy from the same array up
 * to the length. Typed values are written with BitConverter or BinaryFormatter and read back
 * through a small scratch buffer. SwitchToWriter and SwitchToReader set the mode and rewind, and
 * DoneWrite and DoneRead rewind and clear the mode; the mode only changes what CanRead and
 * CanWrite report.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Runtime.InteropServices;

[Serializable]
public sealed class RWStream : Stream, IStreamReader, IStreamWriter
{
    /// <summary>
    /// Backing store whose size is a multiple of alignment and may exceed m_length, so bytes past
    /// m_length are not stream content.
    /// </summary>
    private byte[] m_buffer = new byte[alignment];
    /// <summary>
    /// Scratch space for typed reads, grown in 8-byte steps and reused, so its contents are
    /// overwritten by the next typed read.
    /// </summary>
    private byte[] m_temp_buffer = new byte[temp_alignment];

    /// <summary>
    /// Position and length are ints, so the long values given to Position, Seek and SetLength are
    /// cast down.
    /// </summary>
    private int m_position = 0;
    private int m_length = 0;

    private RWStreamMode m_mode = RWStreamMode.None;

    /// <summary>
    /// Not serialized; getFormatter recreates it on first use after deserialization.
    /// </summary>
    [NonSerialized]
    private IFormatter m_formatter = null;

    private static readonly int alignment = 1024;
    private static readonly int temp_alignment = 8;

    public RWStream()
    {
    }

    /// <summary>
    /// Copies the bytes in and leaves Position at count, not at 0.
    /// </summary>
    public RWStream(byte[] p_buffer, int offset, int count)
    {
        Write(p_buffer, offset, count);
    }

    /// <summary>
    /// Copies all of p_other's content whatever its position, restores that position afterwards,
    /// and leaves this stream rewound.
    /// </summary>
    public RWStream(RWStream p_other)
    {
        var pos = p_other.Position;

        p_other.Position = 0;
        p_other.WriteTo((Stream)this);
        p_other.Position = pos;

        Position = 0;
    }

    /// <summary>
    /// Keeps m_length at the furthest position written, so writing after a backward Seek overwrites
    /// without shrinking the stream.
    /// </summary>
    private void fitLengthRelativePosition()
    {
        if (m_position > m_length)
            m_length = m_position;
    }

    /// <summary>
    /// Rounds up to a multiple: 1500 with 1024 gives k = 2 and 2048, while 1024 stays 1024.
    /// </summary>
    private int getAlignedSize(int p_size, int p_alignment)
    {
        if (p_size % p_alignment == 0)
            return p_size;

        var k = p_size / p_alignment + 1;
        return k * p_alignment;
    }

    /// <summary>
    /// Reserves p_size bytes at the current position by growing the array if needed, copying the
    /// old content, then moving the position past the reserved bytes and extending the length; the
    /// caller fills buffer from offset. For example, at position 1000 asking for 100 bytes in a
    /// 1024 array grows it to 2048, returns offset 1000 and moves the position to 1100.
    /// </summary>
    private void requireBuffer(int p_size, out int offset, out byte[] buffer)
    {
        var old_pos = m_position;
        if (m_position + p_size > m_buffer.Length)
        {
            var new_buff = new byte[getAlignedSize(m_position + p_size, alignment)];
            m_buffer.CopyTo(new_buff, 0);
            m_buffer = new_buff;
        }
        m_position = old_pos + p_size;
        fitLengthRelativePosition();

        offset = old_pos;
        buffer = m_buffer;
    }

    /// <summary>
    /// ReadGuid asks for 16 bytes, which grows the initial 8-byte buffer to 16; the other typed
    /// reads need at most 8.
    /// </summary>
    private byte[] requireTempBuffer(int p_size)
    {
        if (m_temp_buffer.Length < p_size)
            m_temp_buffer = new byte[getAlignedSize(p_size, temp_alignment)];
        return m_temp_buffer;
    }

    private void writeBuffer(byte[] p_bytes)
    {
        Write(p_bytes, 0, p_bytes.Length);
    }

    private IFormatter getFormatter()
    {
        if (m_formatter == null)
            m_formatter = new BinaryFormatter();
        return m_formatter;
    }

    private delegate T ReadNativeFunc<T>( byte[] bytes );
    private static ReadNativeFunc<bool> rn_bool = (byte[] b) => BitConverter.ToBoolean(b, 0);
    private static ReadNativeFunc<int> rn_i32 = (byte[] b) => BitConverter.ToInt32(b, 0);
    private static ReadNativeFunc<long> rn_i64 = (byte[] b) => BitConverter.ToInt64(b, 0);
    private static ReadNativeFunc<float> rn_f32 = (byte[] b) => BitConverter.ToSingle(b, 0);
    private static ReadNativeFunc<double> rn_f64 = (byte[] b) => BitConverter.ToDouble(b, 0);

    /// <summary>
    /// A bool is read as one byte because BitConverter.GetBytes(bool) writes one, whereas
    /// Marshal.SizeOf reports 4 for bool.
    /// </summary>
    private T readNative<T>( ReadNativeFunc<T> f )
    {
        var size = 0;
        if (typeof(T) == typeof(bool))
            size = 1;
        else
            size = Marshal.SizeOf(typeof(T));
        
        var buff = requireTempBuffer(size);
        Read(buff, 0, size);
        return f(buff);
    }

    /// <summary>
    /// Copies only the first m_length bytes, independent of the current position.
    /// </summary>
    public byte[] CopyInternalBuffer()
    {
        var ret = new byte[m_length];
        Array.Copy(m_buffer, ret, m_length);
        return ret;
    }

    public IStreamReader SwitchToReader()
    {
        m_mode = RWStreamMode.Read;
        m_position = 0;
        return this;
    }

    public IStreamWriter SwitchToWriter()
    {
        m_mode = RWStreamMode.Write;
        m_position = 0;
        return this;
    }

    public void DoneWrite()
    {
        Seek(0, SeekOrigin.Begin);
        m_mode = RWStreamMode.None;
    }

    public void DoneRead()
    {
        Seek(0, SeekOrigin.Begin);
        m_mode = RWStreamMode.None;
    }

    /// <summary>
    /// Writes from the current position to the end without moving this stream's position.
    /// </summary>
    public void WriteTo(Stream p_stream)
    {
        var c = m_length - m_position;
        if (c > 0) p_stream.Write(m_buffer, m_position, c);
    }

    public void WriteTo(IStreamWriter p_writer)
    {
        var c = m_length - m_position;
        if (c > 0) p_writer.WriteRaw(m_buffer, m_position, c);
    }

    /// <summary>
    /// Reserves p_count bytes first, so position and length already cover them before the source is
    /// read; the returned count is then checked against p_count.
    /// </summary>
    public void ReadFrom(Stream p_stream, int p_count)
    {
        int pos;
        byte[] buff;
        requireBuffer(p_count, out pos, out buff);
        var c = p_stream.Read(m_buffer, pos, p_count);
        Inv.Ensure( c == p_count, "Require to read [{0}] bytes, but read only [{1}]", p_count, c );
    }

    public void ReadFrom(IStreamReader p_reader, int p_count)
    {
        int pos;
        byte[] buff;
        requireBuffer(p_count, out pos, out buff);
        p_reader.ReadRaw(m_buffer, pos, p_count);
    }

    /// <summary>
    /// Empties the stream by setting the length to 0; the array keeps its size.
    /// </summary>
    public void Reset()
    {
        SetLength(0);
    }

    #region Stream

    /// <summary>
    /// These report the mode set by SwitchToReader or SwitchToWriter; Read and Write work in any
    /// mode.
    /// </summary>
    public override bool CanRead { get { return m_mode == RWStreamMode.Read; } }
    public override bool CanSeek { get { return true; } }
    public override bool CanTimeout { get { return false; } }
    public override bool CanWrite { get { return m_mode == RWStreamMode.Write; } }
    public override long Length { get { return m_length; } }
    public override long Position { get { return m_position; } set { m_position = (int)value; } }

    public override int ReadTimeout { get { throw new InvalidOperationException(); } set { throw new InvalidOperationException(); } }
    public override int WriteTimeout { get { throw new InvalidOperationException(); } set { throw new InvalidOperationException(); } }

    public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
    {
        throw new NotSupportedException();
    }

    public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
    {
        throw new NotSupportedException();
    }

    public override int EndRead(IAsyncResult asyncResult)
    {
        throw new NotSupportedException();
    }

    public override void EndWrite(IAsyncResult asyncResult)
    {
        throw new NotSupportedException();
    }

    public override void Flush()
    {
    }

    /// <summary>
    /// Copies at most the bytes left before m_length: at position 10 with length 14, a request for
    /// 8 returns 4 and moves to 14. When nothing is left it returns 0 and keeps the position.
    /// </summary>
    public override int Read(byte[] p_buffer, int p_offset, int p_count)
    {
        int new_pos = 0;
        int rc = 0;

        int requested_end = m_position + p_count;
        if (requested_end > m_length)
        {
            new_pos = m_length;
            rc = m_length - m_position;
        }
        else
        {
            new_pos = requested_end;
            rc = p_count;
        }

        if (rc > 0)
        {
            Array.Copy(m_buffer, m_position, p_buffer, p_offset, rc);
            m_position = new_pos;
        }

        return rc;
    }

    public override int ReadByte()
    {
        if (m_position < m_length)
            return m_buffer[m_position++];
        return -1;
    }

    /// <summary>
    /// The result is not clamped, so it can land past the length, and a later Write there extends
    /// the length.
    /// </summary>
    public override long Seek(long p_offset, SeekOrigin p_origin)
    {
        int relative_base = 0;
        switch (p_origin)
        {
            case SeekOrigin.Begin:
                relative_base = 0;
                break;
            case SeekOrigin.Current:
                relative_base = m_position;
                break;
            case SeekOrigin.End:
                relative_base = m_length;
                break;
        }

        m_position = relative_base + (int)p_offset;
        return m_position;
    }

    /// <summary>
    /// Rewinds to 0 so that requireBuffer reserves exactly p_value bytes and grows the array if
    /// needed. It then restores the old position clamped to the new length, so position 50 after
    /// SetLength(20) becomes 20.
    /// </summary>
    public override void SetLength(long p_value)
    {
        int old_pos = m_position;
        m_position = 0;

        m_length = (int)p_value;
        byte[] buff;
        int offset;
        requireBuffer(m_length, out offset, out buff );

        if (old_pos > m_length)
            m_position = m_length;
        else
            m_position = old_pos;
    }

    /// <summary>
    /// Room is reserved first, so position and length advance before the bytes are copied in.
    /// </summary>
    public override void Write(byte[] p_buffer, int p_offset, int p_count)
    {
        int pos;
        byte[] buff;
        requireBuffer(p_count, out pos, out buff);
        Array.Copy(p_buffer, p_offset, buff, pos, p_count);
    }

    public override void WriteByte(byte value)
    {
        int pos;
        byte[] buff;
        requireBuffer(1, out pos, out buff);
        buff[pos] = value;
    }

    #endregion

    #region IStreamWriter Members

    public void WriteRaw(byte[] p_buffer, int p_offset, int p_size)
    {
        Write(p_buffer, p_offset, p_size);
    }

    /// <summary>
    /// Typed writes use BitConverter in the machine's byte order and are read back by the matching
    /// Read methods in that same order.
    /// </summary>
    public void WriteBool(bool p_val)
    {
        writeBuffer(BitConverter.GetBytes(p_val));
    }
    public void WriteInt32(int p_val)
    {
        writeBuffer(BitConverter.GetBytes(p_val));
    }

    public void WriteInt64(long p_val)
    {
        writeBuffer(BitConverter.GetBytes(p_val));
    }

    public void WriteSingle(float p_val)
    {
        writeBuffer(BitConverter.GetBytes(p_val));
    }

    public void WriteDouble(double p_val)
    {
        writeBuffer(BitConverter.GetBytes(p_val));
    }

    public void WriteGuid(System.Guid p_val)
    {
        writeBuffer(p_val.ToByteArray());
    }

    /// <summary>
    /// BinaryFormatter writes through this stream's Write at the current position; ReadObj reads
    /// the object back from the same position.
    /// </summary>
    public void WriteObj(object p_val)
    {
        getFormatter().Serialize(this, p_val);
    }

    void IStreamWriter.WriteByte(byte p_val)
    {
        WriteByte(p_val);
    }

    #endregion

    #region IStreamReader Members

    public void ReadRaw(byte[] p_buffer, int p_offset, int p_count)
    {
        // A negative count means the whole length of the target buffer.
        var c = p_count < 0 ? p_buffer.Length : p_count;
        Read(p_buffer, p_offset, c);
    }

    public bool ReadBool()
    {
        return readNative<bool>(rn_bool);
    }
    public int ReadInt32()
    {
        return readNative<int>(rn_i32);
    }

    public long ReadInt64()
    {
        return readNative<long>(rn_i64);
    }

    public float ReadSingle()
    {
        return readNative<float>(rn_f32);
    }

    public double ReadDouble()
    {
        return readNative<double>(rn_f64);
    }

    /// <summary>
    /// new Guid(byte[]) needs exactly 16 bytes, which the scratch buffer has here because no read
    /// asks for more than 16.
    /// </summary>
    public System.Guid ReadGuid()
    {
        var size = 16;
        var buff = requireTempBuffer(size);
        Read(buff, 0, size);
        return new Guid(buff);
    }

    public object ReadObj()
    {
        return getFormatter().Deserialize(this);
    }

    byte IStreamReader.ReadByte()
    {
        return (byte)ReadByte();
    }
    
    #endregion
}
