using UnityEngine;

// компонент - оставляет объект живым после загрузки новой сцены
public class KeepItAlive : MonoBehaviour {
	public bool KeepAlive = true;

	/// <summary>
	/// Acts only in Awake, so changing KeepAlive later has no effect.
	/// </summary>
	void Awake() {
		if (KeepAlive) {
			DontDestroyOnLoad(gameObject);
		}
	}
}
