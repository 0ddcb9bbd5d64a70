/*
 * Draws two buttons at the top right of the screen, but only while Textout is in ALLCAMS mode. A
 * click fills a shared argument object and raises MenueSelectionEvt to any subscribers. The skin
 * and visibility are set from outside through setSkin and setInvisible.
 */
using UnityEngine;

using System;

public class PlayerMenue : MonoBehaviour, IMenue
{
    private ValroNo zentrale;
    bool invisible = false;

    private GUISkin skin;

    //Ereignis bei Selektion eines Contents
    //externe EventHandler müssen sich hier anmelden
    public event EventHandler<Utils.MsgArgs1> MenueSelectionEvt;

    /// <summary>
    /// Reused on every OnGUI pass; ret is cleared at the start of each pass, so the event fires
    /// only on a pass where a button was clicked.
    /// </summary>
    Utils.MsgArgs1 args1 = new Utils.MsgArgs1();

    // Use this for initialization
    void Awake() {
        zentrale = ValroNo.getInstance();
    }

    void HandleFmOK(object sender, Utils.MsgArgs1 e) {

        // Nothing is raised when no handler has subscribed or when the arguments are null.
        if (MenueSelectionEvt != null)
            if (e != null)
                MenueSelectionEvt(sender,e);
    }

    public void OnGUI() {

        GUI.skin=skin;

        if (invisible)
            return;

        args1.ret=null;

        if (Textout.currentMode==Textout.Modes.ALLCAMS) {
            if (GUI.Button(new Rect(Screen.width - 100, 0,100,20),Ba_TextFromCSV.getMsgText("viewpoints"))) {
                // Payload order: the function id as int, a key string, an empty string and false;
                // both buttons use this same shape.
                args1.ret= new object[] {(int)Enums.Functions.VIEWPOINTS,"viewpoints","",false};

            }

            if (GUI.Button(new Rect(Screen.width - 205, 0,100,20),Ba_TextFromCSV.getMsgText("Night/Day"))) {
                args1.ret= new object[] {(int)Enums.Functions.NIGHT_DAY,"night/day","",false};

            }
        }
        if (args1.ret!=null)
            HandleFmOK(this, args1);
    }

    public void setInvisible (bool b) {
        invisible=b;
    }
                                                                    
    public void setSkin(GUISkin _skin) {
        skin = _skin;
    }

}
