/*
 * Awake is empty, so attaching this component changes nothing on its object.
 */
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour {
	void Awake () {
	}
}
