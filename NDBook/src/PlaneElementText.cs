/*
 * Renders a string as a centred row of textured quads, one PlaneElement child per character.
 * Setting Text fetches each character's texture through the Events singleton, sizes the letter to
 * Height while keeping the texture's aspect ratio, and spreads the letters along local x;
 * GetLetters pools and reuses the child letters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlaneElementText : MonoBehaviour
{
	public float Height = 1;
	public float Space = 0.5f;
	public Color TextColor = Color.white;
	public string InitialText = "0";
	private List<PlaneElement> m_available_letters = new List<PlaneElement>();
	private string m_text = String.Empty;

	private void Start()
	{
		Text = InitialText;
	}

	public string Text {
		get{ return m_text; }
		set{
			m_text = value;
			float letters_width = 0;
			var letters = GetLetters( value.Length );
			for(int i=0; i<value.Length; i++){
				var c = value.Substring(i, 1);
				var letter = letters[i];
				// Set letter properties.
				letter.Color0 = TextColor;
				letter.name = c;
				var texture = MonoBehaviourWrappedSingleton<Events>.Self.SendR<Texture, string>("GetLetterTexture", c);
				var wide_to_height = (float)texture.width/texture.height;
				letter.Texture0 = texture;
				var letter_width = wide_to_height * Height;
				letter.Size = new Vector2(letter_width, Height);
				
				// The total includes one trailing Space after the last letter, which the offset
				// leaves out so the row is centred.
				letters_width += letter_width + Space;
			}
			// Example: Height 1, Space 0.5 and letter widths 0.5 and 1 give letters_width 2.5 and
			// a start offset of -1, so the centres land at -0.75 and 0.5 and the row spans -1 to
			// 1.
			var offset = -(letters_width - Space)/2;
			foreach(var letter in letters){
				offset += letter.Size.x/2;
				letter.transform.localPosition = new Vector3(offset, 0, 0);
				
				offset += letter.Size.x/2 + Space;
			}
		}
	}

	private PlaneElement[] GetLetters( int p_letters_count )
	{
		// The pool only grows; letters beyond the requested count are deactivated, not destroyed,
		// and are reused for longer text.
		if(m_available_letters.Count < p_letters_count){
			var to_create = p_letters_count - m_available_letters.Count;
			for(int i=0; i<to_create; i++){
				m_available_letters.Add(CreateLetter());
			}
		}
		PlaneElement[] result = new PlaneElement[p_letters_count];
		for(int i=0; i<m_available_letters.Count; i++){
			if(i<p_letters_count){
				m_available_letters[i].gameObject.active = true;
				result[i] = m_available_letters[i];
			}
			else{
				m_available_letters[i].gameObject.active = false;
			}
		}
		return result;
	}
	
	private PlaneElement CreateLetter()
	{
		var letter_object = new GameObject();
		// Parenting to this object makes the localPosition set in Text relative to the text's own
		// transform.
		letter_object.transform.parent = transform;
		var letter = letter_object.AddComponent<PlaneElement>();
		letter.AlphaBlending = true;
		return letter;
	}
}
