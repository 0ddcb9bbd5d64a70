/*
 * Declares what a menu must offer: visibility, skin and a selection event.
 */
using System;
using UnityEngine;
using Utils;

public interface IMenue
{
	void setInvisible(bool b);
	void setSkin(GUISkin skin);
	event EventHandler<MsgArgs1> MenueSelectionEvt;
}
