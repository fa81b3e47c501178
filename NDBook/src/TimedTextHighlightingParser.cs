/*
 * Parses text marked up with timing tags, such as "<0>Hello <t=1.5; c=1 0 0>world", into timed
 * passages. PrepareText finds each <...> tag and the text after it up to the next tag or the end
 * of the string. NewData reads a tag body either as a bare time or as ';'-separated key=value
 * pairs. Parse pairs the two and requires start times to strictly increase.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using UnityEngine;

public static class TimedTextHighlightingParser
{
    private class TagEntry
    {
        public int TagStart;
        public int TagStop;
        public int TextStart;
        public int TextStop;
    }

    private static List<TagEntry> PrepareText(string p_text)
    {
        List<TagEntry> result = new List<TagEntry>();

        char lt = '<';
        char gt = '>';

        // The scan alternates between looking for '<' and '>', and text before the first '<' is
        // never captured.
        char curr_char = lt;

        TagEntry tag_entry = null;
        int index = 0;
        while (index < p_text.Length)
        {
            index = p_text.IndexOf(curr_char, index);
            if (index < 0)
            {
                // With no further '<', the current passage runs to the end of the string. A '<'
                // with no matching '>' leaves an entry that is never added, so that trailing tag
                // is dropped.
                if (tag_entry != null)
                {
                    tag_entry.TextStop = p_text.Length - 1;
                }
                break;
            }

            if (curr_char == lt)
            {
                if (tag_entry != null)
                {
                    // The previous entry is already in the result list, so its text end is set
                    // through the shared reference. In "<0>Hi <1>x", the second '<' at 6 ends "Hi
                    // " at 5.
                    tag_entry.TextStop = index - 1;
                }

                tag_entry = new TagEntry
                {
                    TagStart = index,
                };

                curr_char = gt;
            }
            else
            {
                curr_char = lt;
                tag_entry.TagStop = index;
                tag_entry.TextStart = index + 1;
                result.Add(tag_entry);
            }
        }

        return result;
    }

    private static Color ParseColor(string p_text)
    {
        string[] components = p_text.Split(' ');
        // Missing components default to 1, so "1 0 0" is opaque red and "0.5" is (0.5, 1, 1, 1).
        // More than four components throws, and a doubled space yields an empty component that
        // float.Parse rejects.
        float[] values = new float[4] { 1, 1, 1, 1 };
        if (components.Length > 4)
        {
            throw new Exception(string.Format("Bad color '{0}'", p_text));
        }

        for (int i = 0; i < components.Length; ++i)
        {
            values[i] = float.Parse( components[i], CultureInfo.InvariantCulture );
        }

        return new Color(values[0], values[1], values[2], values[3]);
    }

    private static TimedTextHighlightData NewData(string p_text)
    {
        TimedTextHighlightData data = new TimedTextHighlightData
        {
            Text = new ColoredText
            {
                TextColor = Color.white,
                Text = string.Empty,
            },

            UseDefaultColor = true,
        };

        string[] attribs = p_text.Split(';');

        // A body with one part and no '=' is a bare start time, such as "1.5" or "1,500" (read as
        // 1500, since thousands separators are allowed), and it keeps the default highlight
        // colour.
        if (attribs.Length == 1 && !attribs[0].Contains("="))
        {
            if (!float.TryParse(p_text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out data.Time))
            {
                throw new Exception(string.Format("Bad float '{0}'", p_text));
            }
        }
        else
        {
            Dictionary<string, string> attrib_dict = new Dictionary<string, string>();
            foreach (string attrib in attribs)
            {
                // Every part must be exactly key=value. A trailing ';' leaves an empty part that
                // fails this check, and a repeated key makes Dictionary.Add throw.
                string[] key_value = attrib.Split('=');
                if (key_value.Length != 2)
                {
                    throw new Exception(string.Format("Invalid tag value '{0}' in '{1}'", attrib, p_text));
                }

                attrib_dict.Add(key_value[0].Trim(), key_value[1].Trim());
            }

            string time;
            if (!attrib_dict.TryGetValue("t", out time))
            {
                throw new Exception(string.Format("'t' value must be specified in '{0}'", p_text));
            }

            // Times and colours are read with the invariant culture, so the decimal separator is a
            // dot on every machine.
            data.Time = float.Parse(time, CultureInfo.InvariantCulture);

            string color;
            if (attrib_dict.TryGetValue("c", out color))
            {
                data.Text.TextColor = ParseColor(color);
                data.UseDefaultColor = false;
            }
        }

        return data;
    }

    public static List<TimedTextHighlightData> Parse(string p_text)
    {
        List<TimedTextHighlightData> result = new List<TimedTextHighlightData>();
        List<TagEntry> tag_entries = PrepareText(p_text);
        foreach (TagEntry tag_entry in tag_entries)
        {
            string data = p_text.Substring(tag_entry.TagStart + 1, tag_entry.TagStop - tag_entry.TagStart - 1);
            TimedTextHighlightData new_data = NewData(data);
            new_data.Text.Text = p_text.Substring(tag_entry.TextStart, tag_entry.TextStop - tag_entry.TextStart + 1);

            if (result.Count > 0)
            {
                TimedTextHighlightData last_data = result[result.Count - 1];
                // Start times must strictly increase, which lets the processor treat the last
                // passage reached as the current one.
                if (last_data.Time >= new_data.Time)
                {
                    throw new Exception(string.Format("Incorrect text timing - prev time '{0}' >= next time '{1}'", last_data.Time, new_data.Time));
                }
            }
            
            result.Add(new_data);
        }

        return result;
    }
}
