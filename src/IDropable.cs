/*
 * Declares the callbacks a drop target gets during drag hover and drop.
 */
using UnityEngine;

public interface IDropable
{
	void setDragOver(RaycastHit hit,MB_DragNDrop.DnDObject dndObject,bool b);
	void setDrop(RaycastHit hit,MB_DragNDrop.DnDObject dndObject);
}
