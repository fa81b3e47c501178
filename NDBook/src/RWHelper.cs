/// <summary>
/// Brackets a write or a read on an RWStream: it switches the stream to writer or reader mode, runs
/// the callback, and calls the matching Done method from a finally block, even when the callback
/// throws.
/// </summary>
public static class RWHelper
{
    public static void ScopedWrite(RWStream p_stream, System.Action<IStreamWriter> p_write_func )
    {
        IStreamWriter writer = p_stream.SwitchToWriter();

        try
        {
            p_write_func(writer);
        }
        finally
        {
            p_stream.DoneWrite();
        }        

    }

    public static void ScopedRead(RWStream p_stream, System.Action<IStreamReader> p_read_func)
    {
        IStreamReader reader = p_stream.SwitchToReader();

        try
        {
            p_read_func(reader);
        }
        finally
        {
            p_stream.DoneRead();
        }

    }
}
