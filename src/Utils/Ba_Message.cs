using UnityEngine;

namespace Utils {
public class Ba_Message {

	/// <summary>
	/// Each message gets a fresh window id, starting at 101.
	/// </summary>
	private static int win_counter=100;

	public Ba_Message() {}
	
	/// <summary>
	/// Shows an OK message as a side effect of construction.
	/// </summary>
	public Ba_Message(string s) {
		show(s,0);//standard message only OK button
		}
	
	public static MessageWindow show_OK(string s) {
		return show(s,0);	//standard message only OK button
		}
	
	public static MessageWindow show_YES_NO(string s) { 	//message with YES NO and cancel Button
		return show(s,1);
		}
	
	private static MessageWindow show(string s, int t) {
		GameObject go=new GameObject("message");
		win_counter+=1;
		return go.AddComponent<MessageWindow>().INIT(s,t,win_counter);	
		}
	}
}
