using UnityEngine;
using Utils;

/// <summary>
/// Modal message box; the answer reaches listeners through MessageReturn when the window closes.
/// </summary>
public class MessageWindow : MenueWindow_abstract {

	public event System.EventHandler<MsgArgs> MessageReturn;

	/// <summary>
	/// 0 shows only OK; any other value shows Yes, No and Cancel.
	/// </summary>
	private int msgType=0;
	private string msgText="";
	/// <summary>
	/// Defaults to CANCEL, so listeners get CANCEL if no button set another answer.
	/// </summary>
	private MsgArgs args=new MsgArgs();
	
	internal MessageWindow INIT(string s, int t, int wincounter){
		winID=wincounter;
		// The title and the message are both looked up as text keys.
		this.run(true,Ba_TextFromCSV.getMsgText("message") );
		msgText=s;
		msgType=t;
		return this;
		
}//INIT
	
	
	internal override void OpenFileWindow () {
		base.OpenFileWindow();

		GUILayout.BeginVertical();
		GUILayout.Label(Ba_TextFromCSV.getMsgText(msgText));
		GUILayout.Space(5);
		GUILayout.EndVertical();

		GUILayout.BeginHorizontal();
		if(msgType==0) {
			if(GUILayout.Button(Ba_TextFromCSV.getMsgText("ok"))) { /* .............. OK button pressed ...................*/
				this.args.ret=MsgReturns.OK;
				close();											/* ................... close the window */
				}//if Button ok
			}//end 0
		else {
			if(GUILayout.Button(Ba_TextFromCSV.getMsgText("yes"))) { /* .............. yes button pressed ...................*/
				this.args.ret=MsgReturns.YES;
				close();											/* ................... close the window */
				}//if Button yes
			if(GUILayout.Button(Ba_TextFromCSV.getMsgText("no"))) { /* .............. no button pressed ...................*/
				this.args.ret=MsgReturns.NO;
				close();											/* ................... close the window */
				}//if Button no
			if(GUILayout.Button(Ba_TextFromCSV.getMsgText("cancel"))) { /* .............. cancel button pressed ...................*/
				this.args.ret=MsgReturns.CANCEL;
				close();											/* ................... close the window */
				}//if Button cancel
			}
		GUILayout.EndHorizontal();
		
 }//OpenFileWindow

	/// <summary>
	/// Listeners are told before the object is destroyed, so they may still read this window.
	/// </summary>
	internal override void close() {
		base.close();
		if(this.MessageReturn!=null) this.MessageReturn(this,args);
		// Destroys the whole host object, as Ba_Message creates one object per message.
		Object.DestroyImmediate(this.gameObject,true);
}
}//end MessageWindow class
