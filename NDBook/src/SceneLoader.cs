/*
 * Loads the scene named SceneName once the first frame of this scene has finished rendering.
 */
using System;
using System.Collections;
using UnityEngine;

public class SceneLoader : MonoBehaviour 
{
	public String SceneName;

	System.Collections.IEnumerator Start () 
	{
		yield return new WaitForEndOfFrame();
		Application.LoadLevel(SceneName);
	}
}
