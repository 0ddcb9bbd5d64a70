// Stand-in of Unity's engine (not Unity's code): Animation (clips and play state, no curve playback), Rigidbody, GUIText.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationCurve
	{
		internal readonly List<Vector2> keys = new List<Vector2>();
		public int AddKey(float time, float value) { keys.Add(new Vector2(time, value)); return keys.Count - 1; }
	}
	public class AnimationClip : Object
	{
		internal readonly Dictionary<string, AnimationCurve> curves = new Dictionary<string, AnimationCurve>();
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { curves[relativePath + "/" + propertyName] = curve; }
	}
	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public bool isPlaying { get; private set; }
		public float time { get; private set; }
		public void AddClip(AnimationClip c, string newName) { clips[newName] = c; }
		/// <summary>
		/// Unlike Unity, nothing animates and time stays put; isPlaying only stays true until Stop.
		/// </summary>
		public bool Play() { isPlaying = clip != null; return isPlaying; }
		public void Stop() { isPlaying = false; }
		public void Rewind() { time = 0; }
	}
	public class Rigidbody : Component
	{
		public bool freezeRotation { get; set; }
	}
	public class GUIText : Behaviour
	{
		public string text { get; set; } = "";
	}
}
