/*
 * Shows one named block of a text source on the attached SpriteText. When that block's options
 * turn timing on, it also parses timed highlight data so the text can be highlighted in step with
 * the announcer audio. Picking the text toggles the announcer, and the announcer's start and stop
 * events start and stop the highlight coroutine. Disabling the component acts like a stop.
 */
using UnityEngine;
using System.Collections.Generic;


// Holds localized text 
[RequireComponent(typeof(SpriteText))]
[RequireComponent(typeof(EventsAutoSubscriber))]
public class NDBPageText : MonoBehaviour
{
    public string TextBlockName = "PageText";

    List<TimedTextHighlightData> m_timingData;

    Color m_text_color = Color.black;

    /// <summary>
    /// Timing is on only if the source implements ITextOptions and this block's "timing" value
    /// parses as a bool to true; bool.TryParse ignores case. A missing, null or unparsable value
    /// gives false.
    /// </summary>
    bool UseTiming(ITextSource p_textSource)
    {
        ITextOptions options = p_textSource as ITextOptions;
        if(options == null)
        {
            return false;
        }

        bool res = false;

        Dictionary<string, string> option_dictionary = options.GetTextOptions(TextBlockName);
        string res_str;
        if (option_dictionary != null && option_dictionary.TryGetValue("timing", out res_str))
        {
            if( !bool.TryParse(res_str, out res))
            {
                res = false;
            }
        }
        
        return res;
    }

	public void SetText(ITextSource p_text_source)
	{
		bool use_timing = UseTiming(p_text_source);
		MeshRenderer rend = Utils.GetOrAddcomponent<MeshRenderer>(gameObject);

		SpriteText spriteText = Utils.GetOrAddcomponent<SpriteText>(gameObject);
		string tagged_text = p_text_source.GetText(TextBlockName);
		
		// With at least one parsed entry, the text shown is the entries joined, not the tagged
		// source. Otherwise the raw text is shown and m_timingData is cleared, so the audio
		// handlers do nothing.
		if (use_timing)
		{
			m_timingData = TimedTextHighlightingParser.Parse(tagged_text);
			if (m_timingData == null || m_timingData.Count == 0)
			{
				spriteText.Text = tagged_text;
				m_timingData = null;
			}
			else
			{
				string fullText = TimedTextHighlightProcessor.ConcatText(m_timingData);
				spriteText.Text = fullText;
			}
		}
		else
		{
			spriteText.Text = tagged_text;
		}
		
		// refresh the collider's dimensions
		BoxCollider box = Utils.GetOrAddcomponent<BoxCollider>(gameObject);
		// The center is moved down by the renderer's half-height so the box extends below the
		// pivot; for example, extents.y 0.4 gives center y -0.4.
		box.center = new Vector3(0f,-rend.bounds.extents.y,0f);
		box.extents = rend.bounds.extents;
	}

    [EventHandler(EventName = "NDBook.Game.ObjectPicked")]
    void OnPicked(GameObject p_picked)
    {
        if (p_picked == gameObject)
        {
            // The reply from the announcer's handler decides the direction: if it is speaking the
            // pick stops it, otherwise it starts it.
            bool isSpeak = Events.Self.SendR<bool>("NDBook.Sound.DictorIsPlayed");
            if (isSpeak)
            {
                Events.Self.Send("NDBook.Game.AnnouncerDisabled");
            }
            else
            {
                Events.Self.Send("NDBook.Game.AnnouncerEnabled");
            }
        }
    }

    [EventHandler(EventName = "NDBook.Sound.DictorAudioStarted")]
    void OnDictorAudioStarted(AudioSource p_audio_source)
    {
        if (m_timingData != null)
        {
            var spriteText = this.GetComponent<SpriteText>();
            // Stores the colour so the stop handler can restore it; a stop that comes without a
            // start restores the initial black. The highlight colour is red unless the first timed
            // entry sets its own.
            m_text_color = spriteText.Color;
            spriteText.Color = Color.white;
            Color defaultTimedTextColor = Color.red;
            if (!m_timingData[0].UseDefaultColor)
                defaultTimedTextColor = m_timingData[0].Text.TextColor;
            
            StartCoroutine(
                TimedTextHighlightProcessor.StartProcesing(gameObject, 
                    m_text_color, 
                    defaultTimedTextColor, 
                    new TimeSource_AudioSource(p_audio_source), 
                    m_timingData));
        }
    }

    [EventHandler(EventName = "NDBook.Sound.DictorAudioStoped")]
    void OnDictorAudioStoped()
    {
        // Restores the joined text and saved colour, then stops every coroutine on this component,
        // not only the highlight one.
        if (m_timingData != null)
        {
            SpriteText txt = GetComponent<SpriteText>();
            string fullText = TimedTextHighlightProcessor.ConcatText(m_timingData);
            txt.Text = fullText;
            txt.Color = m_text_color;
            StopAllCoroutines();
        }
    }

    private void OnDisable()
    {
        OnDictorAudioStoped();
    }
}
