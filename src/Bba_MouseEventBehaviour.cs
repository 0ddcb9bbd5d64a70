using System;
using Utils;
using UnityEngine;
/// <summary>
/// Start-script for this object
/// Set on hierarchy-lvl where you want the script using 
/// the object and set hovering, dblclick and click proc 
/// listeners to this instance.
/// </summary>
[RequireComponent(typeof(Collider))]
public class Bba_MouseEventBehaviour : MonoBehaviour
{
    private object anobject;
    public float dblClickTime = 1f;
    private Vector3 mousePosOnDown = Vector3.zero;
    private float dblClickTimer = 0f;
    private bool isInside = false;
    private bool isDown = false;
    public class MouseEventArgs : EventArgs { public object[] ret = null; public MouseEventArgs() { } public MouseEventArgs(object[] _ret) { ret = _ret; } }

    /// <summary>
    /// binds this instance to the hovering action
    /// </summary>
    /// <param name="sender">an arbitraty object, normally this</param>
    public Bba_MouseEventBehaviour INIT(object sender)
    {
        anobject = sender;
        return this;
    }
    /// <summary>
    /// Private accessor to the object
    /// (normally this)
    /// </summary>
    public object AnObject
    {
        get { return anobject; }
        set { anobject = value; }
    }
    // Use this for initialization
    void Start()
    {
        // Starting the timer at the limit means the first release cannot count as a double click.
        dblClickTimer = dblClickTime;
        // stelle sicher, dass das Objekt MouseOver erlaubt
        if (GetComponent<Collider>() != null) GetComponent<Collider>().isTrigger = true;
        // default schreibt sich das Bba_MouseEventBehaviour-Skript als sender ein.
        // Falls es überschrieben wird, dann muss der entsprechende Konstruktor
        // vom aufrufenden Instanzobjekt verwendet werden.
        if (anobject == null) anobject = this;
    }
    void Update()
    {
        // counter for double click
        if (dblClickTimer <= dblClickTime)
            dblClickTimer += Time.deltaTime;
    }
    private bool DblClick
    {
        get
        {
            // Reading has side effects: a hit sets the timer to the limit so a third click does
            // not chain, and a miss resets it to 0 to begin a new window.
            if (dblClickTimer < dblClickTime)
            {
                dblClickTimer = dblClickTime;
                return true;
            }
            else
            {
                dblClickTimer = 0f;
                return false;
            }

        }
        set
        {
            dblClickTimer = (value ? 0 : 1);
        }
    }

    /// <summary>
    /// registers the methods called at doubleclick
    /// </summary>
    public event EventHandler<EventArgs> dblClicked;

    /// <summary>
    /// registers the methods called at click
    /// </summary>
    public event EventHandler<EventArgs> clicked;

    /// <summary>
    /// registers the methods called at 
    /// mouse over
    /// </summary>
    public event EventHandler<EventArgs> onOver;

    void OnMouseEnter()
    {
        // just say if inside of the collider area of this object
        isInside = true;
        // Entering again cancels any pending double click.
        dblClickTimer = dblClickTime;
    }
    void OnMouseOver()
    {
        if (onOver != null)
            onOver(AnObject, new EventArgs());
    }
    void OnMouseDown()
    {
        isDown = true;
        // save position
        mousePosOnDown = Input.mousePosition;
    }
    // call special routine for click event
    void OnMouseUp()
    {
        // isDown is never cleared, so after the first press every release raises clicked.
        if (isDown)
            if (clicked != null)
                clicked(AnObject, new EventArgs());
        // call special routine for doubleclick event
        // check if mouse up occured within dblClick time
        if (DblClick)
        {
            if (dblClicked != null)
                dblClicked(AnObject, new EventArgs());
        }
    }
    void OnMouseExit()
    {
        isInside = false;
    }
    void OnMouseDrag()
    {
    }
}
