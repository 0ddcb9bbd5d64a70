/*
 * Static on-screen text console: one instance's Awake binds the shared text, camera and queue that
 * every static method uses afterwards, so no method may be called before it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Utils;
using UnityEngine;

public class Textout : MonoBehaviour {

	private static Camera cam;
	private static GUIText guitext;
	private static GameObject presenter;
	/// <summary>
	/// Holds the displayed lines; print trims it to the newest entries.
	/// </summary>
	private static Queue queue;
	public static Modes currentMode = Modes.TEXTONLY;

	public enum Modes : byte { ALLCAMS=0, TEXTONLY=1 };

	public void Awake() {
		queue = new Queue();
		guitext = GetComponent(typeof(GUIText)) as GUIText;
		cam = GetComponent(typeof(Camera)) as Camera;
		cam.enabled = true;
		presenter = this.transform.root.gameObject;
		
	}

	/// <summary>
	/// Coroutine that animates a dot bar while the download runs; lentext cycles 1, 2 … 21, then 0
	/// and back to 1.
	/// </summary>
	public static IEnumerator downloadState(WWW www) {
		int lentext = 0;
		string text = ".....................";
		while(www.progress<1) {
			lentext = (lentext<text.Length)? ++lentext : 0;
			Textout.print("loading: "+text.Substring(0,lentext));
			yield return new WaitForSeconds(0.3f);
		}
		Textout.print("");
	}

	
	public static void setText(String s) {
		queue.Clear();
		queue.Enqueue(s);
		// Redraws the text without any extra trailing string.
		print("");
	}
	
	public static void addText(String s) {
		queue.Enqueue(s);
		print("");
	}
	
	public static void clearText() {
		queue.Clear();
		guitext.text = "";
	}
	
	/// <summary>
	/// Rebuilds the whole text as header, then every queued string, then s. The oldest entry is
	/// dropped only after drawing, so up to 16 can show at once.
	/// </summary>
	private static void print(String s) {
		guitext.text ="pep PRESENTER\n\n";
		foreach(String zeile in queue) guitext.text += zeile;
		
		guitext.text+= s;
		if(queue.Count>15) queue.Dequeue();
	}

	public static event EventHandler<MsgArgs1> ModeChanged;

	/// <summary>
	/// ALLCAMS hides this camera and blanks the text. TEXTONLY shows the camera and only the
	/// header. Listeners then receive the new mode with a null sender.
	/// </summary>
	internal static void setMode (Modes modes) {
		clearText();
		currentMode=modes;
		Debug.Log("setMode "+modes.ToString()+"  "+Time.timeSinceLevelLoad);
		switch (modes) {
			case Modes.ALLCAMS:
				cam.enabled = false;
				guitext.text = "";
				break;

			case Modes.TEXTONLY:
				cam.enabled = true;
				guitext.text ="pep PRESENTER\n\n";
				break;
		}
		if (ModeChanged!=null) 
			ModeChanged(null,new MsgArgs1(modes));
	}

	internal static Color getBgrColor() {
		return cam.backgroundColor;
	}
}
