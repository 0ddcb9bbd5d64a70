/*
 * Serves as the base for the GUI windows. On each GUI pass with show set, OnGUI draws a draggable
 * window whose contents come from the overridable OpenFileWindow. It centers MessageWindow
 * instances on the screen and raises the static MouseOverMenue event when the pointer enters or
 * leaves. run opens the window with a title, and close hides it and raises closed.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;
using System.Linq.Expressions;
using UnityEngine;

using Utils;

public abstract class MenueWindow_abstract : MonoBehaviour
{
  public GUISkin skin;
  public ValroNo zentrale;

  public bool show;
  public Rect winRect = new Rect(110, 30, 100, 50);
  internal int winID = 0;
  internal string menuetitle;
  public string titel;
  private bool mouseOver = false;

  internal virtual void Start()
  {
    skin = ApplicationStatus.skin;
  }
  internal void setMenuetitle(string s)
  {
    menuetitle = s;
  }


  internal void run(bool _show, string _titel)
  {
    winRect = new Rect(winRect.x, winRect.y, 120, 50);
    show = _show;
    titel = _titel;
    setMenuetitle(_titel);
  }

  public static event EventHandler<MsgArgs1> MouseOverMenue;
  void OnGUI()
  {
    if (!show)
      return;
    GUI.skin = skin;
    if (this.GetType().Equals(typeof(MessageWindow)))
    {
      winRect.x = Screen.width / 2 - winRect.width / 2;
      winRect.y = Screen.height / 2 - winRect.height / 2;
    }
    
    winRect = GUILayout.Window(winID, winRect, DoMyWindow, menuetitle, GUI.skin.GetStyle("window"));
    Vector3 mPos = Input.mousePosition;
    // Input.mousePosition counts y from the bottom, while window rectangles count from the top.
    mPos.y = Screen.height - mPos.y;
    if (mouseOver != winRect.Contains(mPos))
    {
      mouseOver = winRect.Contains(mPos);
      if (MouseOverMenue != null)
        MouseOverMenue(this, new MsgArgs1(mouseOver));
    }
  }

  public event EventHandler guiChanged;

  void DoMyWindow(int windowID)
  {
    // Windows with an id above 99 are brought to the front and focused on every pass.
    if (winID > 99)
    {
      GUI.BringWindowToFront(windowID);
      GUI.FocusWindow(windowID);
    }
    OpenFileWindow();
    // Only the top 40 pixels act as the drag handle.
    GUI.DragWindow(new Rect(0, 0, 10000, 40));
    if (GUI.changed)
    {
      if (guiChanged != null)
        guiChanged(this, new EventArgs());
      // Resetting to 120x50 lets GUILayout size the window to its content again on the next pass.
      winRect = new Rect(winRect.x, winRect.y, 120, 50);
    }
  }

  internal virtual void OpenFileWindow()
  {
    GUILayout.Space(5); GUILayout.Space(5);
  }

  public event EventHandler closed;

  internal virtual void close()
  {
    // Reports the pointer as gone, so listeners do not stay in the "over menu" state after the
    // window hides.
    if (MouseOverMenue != null)
      MouseOverMenue(this, new MsgArgs1(false));
    this.show = false;
    if (closed != null)
      closed(this, null);
  }
}
