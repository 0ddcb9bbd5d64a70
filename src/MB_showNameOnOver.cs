/*
 * Puts the object's IPresRowable description into EditorMenue.status while the pointer is over it,
 * and clears it on exit.
 */
using UnityEngine;

public class MB_showNameOnOver : MonoBehaviour
{
  private string _name;

  void Awake()
  {
    _name = ((IPresRowable)GetComponent(typeof(IPresRowable))).getDesciption();
    // For internal items, text from the last '&' on is replaced by a note, and every '§' is
    // removed.
    if (_name.Contains("§internal§"))
      _name = _name.Substring(0, _name.LastIndexOf("&")) + " -internal only";
    _name=_name.Replace("§","");
  }

  public void setTextToShow(string s)
  {
    _name = s;
  }

  void OnMouseOver()
  {
    EditorMenue.status = _name;
  }

  void OnMouseExit()
  {
    EditorMenue.status = "";
  }
}
