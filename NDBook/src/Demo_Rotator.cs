/*
 * Spins its object about the up axis each frame, scaled by frame time.
 */
using UnityEngine;

public class Demo_Rotator : MonoBehaviour
{
	void Update ()
    {
		float angle = Time.deltaTime * 2.0f;
		transform.RotateAround(Vector3.up, angle);
	}
}
