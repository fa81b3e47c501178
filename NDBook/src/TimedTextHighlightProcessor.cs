/*
 * Plays timed text as a coroutine. The passage whose start time has been reached is drawn in a
 * highlight colour, with the plain text before and after it around it. StartProcesing creates a
 * ProcessingState and calls its Update once per frame with the clock's time, and each Update
 * redraws through Display_SpriteText. A negative time from the clock ends playback with a final
 * plain redraw.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// One timed passage: its text, the time it becomes highlighted, and whether it uses the
/// processor's highlight colour instead of its own.
/// </summary>
public class TimedTextHighlightData
{
    public ColoredText Text;
    public float Time;
    public bool UseDefaultColor;
}

public static class TimedTextHighlightProcessor
{
    private class ProcessingState
    {
        private enum GetBlockResult { NotAvailable, Available, Done }

        private GameObject m_text_object;
        private List<TimedTextHighlightData> m_data;
        private IDisplayColoredText m_text_display;
        /// <summary>
        /// Starts at -10, a value no real index (-1 or above) takes, so the first Update always
        /// draws.
        /// </summary>
        private int m_last_index = -10;
        private Color m_text_color = Color.white;
        private Color m_highlight_color = Color.red;

        public ProcessingState(GameObject textObject, Color textColor, Color highlightColor, IEnumerable<TimedTextHighlightData> data)
        {
            m_text_object = textObject;
            m_data = new List<TimedTextHighlightData>(data);
            m_text_display = new Display_SpriteText();
            m_text_color = textColor;
            m_highlight_color = highlightColor;
        }

        private static string ConcatText(List<TimedTextHighlightData> data, int startIndex, int endIndex)
        {
            StringBuilder sb = new StringBuilder();
            // A negative endIndex means up to the end, and the end is exclusive, so (1, -1) over
            // three passages joins passages 1 and 2.
            int end_index = endIndex < 0 ? data.Count : endIndex;
            for (int i = startIndex; i < end_index; ++i)
            {
                sb.Append(data[i].Text.Text);
            }

            return sb.ToString();
        }

        private GetBlockResult GetTextBlockIndex(float p_time, out int p_index)
        {
            p_index = -1;
            GetBlockResult result = GetBlockResult.NotAvailable;
            // The scan keeps the last passage whose start time has passed. With times 1, 2.5 and
            // 4, time 3 gives index 1, and time 0.5 gives NotAvailable with index -1.
            if (p_time >= 0)
            {
                for(int i = 0; i < m_data.Count; ++i)
                {
                    if (p_time >= m_data[i].Time)
                    {
                        p_index = i;
                        result = GetBlockResult.Available;
                    }
                }
            }
            else
            {
                result = GetBlockResult.Done;
            }

            return result;
        }

        public bool Update(float time)
        {
            int index;
            GetBlockResult result = GetTextBlockIndex(time, out index);

            // Redraws only when the highlighted passage changes; the finish always gets its final
            // redraw, since it shares index -1 with the time before the first passage.
            if (index == m_last_index && result != GetBlockResult.Done)
            {
                return true;
            }

            m_last_index = index;
            ColoredText[] text = null;

            // Before the first passage and at the finish, the full text is drawn in the plain
            // colour.
            if (result == GetBlockResult.NotAvailable || result == GetBlockResult.Done)
            {
                string all_text = ConcatText(m_data, 0, -1);

                text = new []
                {
                    new ColoredText
                    {
                        Text = all_text,
                        TextColor = m_text_color
                    },
                };
            }
            else
            {
                // Neighbours that come out empty stay as empty pieces, which Display_SpriteText
                // skips.
                string text_before_highlight_block = index > 0 ? ConcatText(m_data, 0, index) : string.Empty;
                string text_after_highlight_block = index == m_data.Count - 1 ? string.Empty : ConcatText(m_data, index + 1, -1);
                TimedTextHighlightData highlight_data = m_data[index];
                // A passage with its own colour is shown as parsed, keeping that colour; otherwise
                // its text is recoloured with the highlight colour.
                text = new []
                {
                    new ColoredText
                    {
                        Text = text_before_highlight_block,
                        TextColor = m_text_color,
                    },
                    highlight_data.UseDefaultColor
                        ? new ColoredText
                        {
                            Text = highlight_data.Text.Text,
                            TextColor = m_highlight_color,
                        }
                        : highlight_data.Text,
                    new ColoredText
                    {
                        Text = text_after_highlight_block,
                        TextColor = m_text_color,
                    }
                };
            }
            
            m_text_display.DisplayText(m_text_object, text);
            // Returning false ends the while loop in StartProcesing.
            return result != GetBlockResult.Done;
        }
    }

    public static IEnumerator StartProcesing(GameObject objectWithText, Color textColor, Color highlightColor, ITimeSource timeSource, IEnumerable<TimedTextHighlightData> data)
    {
        ProcessingState processing = new ProcessingState(objectWithText, textColor, highlightColor, data);

        // The first Update uses time zero rather than the clock, so passages starting at zero are
        // highlighted on the first frame.
        float t = 0;
        while (processing.Update(t))
        {
            t = timeSource.CurrentTime;
            yield return null;
        }
    }

    /// <summary>
    /// Joins every passage's text with no colour markup.
    /// </summary>
    public static string ConcatText(IEnumerable<TimedTextHighlightData> data)
    {
        StringBuilder sb = new StringBuilder();
        foreach (TimedTextHighlightData single_data in data)
        {
            sb.Append(single_data.Text.Text);
        }

        return sb.ToString();
    }
}
