/*
 * Stores a Guid as its string so it serializes, and parses it once on first read into a cache that
 * is not serialized.
 */
using System;

[Serializable]
public class NDBRuntimeId
{
    public string strId;

    [NonSerialized]
    Guid? m_guid;

    public NDBRuntimeId()
    {
        strId = Guid.Empty.ToString();
    }

    public Guid Id
    {
        get
        {
            if (!m_guid.HasValue)
            {
                m_guid = new Guid(strId);
            }
            return m_guid.Value;
        }
        set
        {
            strId = value.ToString();
            m_guid = value;
        }
    }
}
