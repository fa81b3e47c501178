/*
 * Two buttons each start a timed highlight of the Text object. Each reads a tagged section from
 * DemoText, parses it into timing data and runs the highlight coroutine. The simple run takes its
 * time from the system clock and highlights in red. The audio run restarts this object's audio
 * source, follows its playback time and highlights in green.
 */
using UnityEngine;
using System.Collections.Generic;

public class Demo_TextHighlight : MonoBehaviour 
{
    public TextAsset DemoText;
    public GameObject Text;

    private void Start()
    {
    }

	private void OnGUI () 
	{
        if (GUI.Button(new Rect(5, 5, 150, 20), "Start simple"))
        {
            StartDefaultText();
        }

        if (GUI.Button(new Rect(5, 35, 150, 20), "Start audio"))
        {
            StartWithAudio();
        }
	}

    private void StartDefaultText()
    {
        ITextSource textSource = new TextSource_FromTagText(DemoText.text);
        string text = textSource.GetText("DemoText01");

        List<TimedTextHighlightData> processingDescriptor = TimedTextHighlightingParser.Parse(text);
        StartCoroutine(TimedTextHighlightProcessor.StartProcesing(Text, Color.white, Color.red, new TimeSource_System(), processingDescriptor));
    }

    private void StartWithAudio()
    {
        ITextSource textSource = new TextSource_FromTagText(DemoText.text);
        string text = textSource.GetText("DemoText02");

        List<TimedTextHighlightData> processingDescriptor = TimedTextHighlightingParser.Parse(text);

        // Rewinding before Play makes the audio time source and the highlighting both start from
        // zero.
        audio.time = 0;
        audio.Play(); 
        StartCoroutine(TimedTextHighlightProcessor.StartProcesing(Text, Color.white, Color.green, new TimeSource_AudioSource(audio), processingDescriptor));
    }
}
