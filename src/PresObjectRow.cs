using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Enums;

/// <summary>
/// Scrolling row of IPresRowable items (image planes) under the editor's ImgScale.
/// </summary>
public class PresObjectRow : MonoBehaviour {

	private const string internMarker = "&§internal§";

	private ContentTypes type;
	private string folder;
	private Functions fkt = Functions.SET_TEXTURE;
	private List<IPresRowable> items = new List<IPresRowable>();
	private float length = 0;
	private int filling = 0;

	public PresObjectRow INIT(ContentTypes type, string folder, GameObject scaleParent) {
		this.type = type;
		this.folder = folder;
		name = "row_" + type;
		transform.parent = scaleParent.transform;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
		return this;
	}

	/// <summary>
	/// Shows the .png and .jpg images of folder (and its subfolders when subdir); items of other
	/// images go unless in use or read from a .bin.
	/// </summary>
	public IEnumerator createImgPlanes(string folder, bool subdir, Functions fkt) {
		int run = ++filling;
		this.folder = folder;
		this.fkt = fkt;
		List<string> files = new List<string>();
		if (Directory.Exists(folder))
			foreach (string f in Directory.GetFiles(folder, "*.*", subdir ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)) {
				string ext = Path.GetExtension(f).ToLower();
				if (ext == ".png" || ext == ".jpg") files.Add(f);
			}
		files.Sort();

		foreach (IPresRowable item in items.ToArray()) {
			string n = item.getTransform().name;
			if (files.Contains(n)) files.Remove(n);
			else if (!item.getUsed() && !isIntern(item)) {
				items.Remove(item);
				item.destroy();
			}
		}
		foreach (IPresRowable item in items)
			item.getTransform().GetComponent<MB_DragNDrop>().Fkt = fkt;
		layout();
		// new images one a frame, until the row is filled again
		foreach (string f in files) {
			if (run != filling) yield break;
			newItem(f);
			layout();
			yield return 0;
		}
	}

	/// <summary>
	/// An item for a texture read from a .bin, unless one with its UniqueId is there.
	/// </summary>
	public object addItem(object tex) {
		PRES_Texture2D t = (PRES_Texture2D)tex;
		foreach (IPresRowable item in items)
			if (item.getName() == t.UniqueId) return item;
		// the plane takes its name from fileName; the marker makes MB_showNameOnOver show it as internal
		string f = t.fileName;
		t.fileName = Path.GetFileNameWithoutExtension(f) + internMarker + Path.GetExtension(f);
		IPresRowable added = newItem(t);
		t.fileName = f;
		layout();
		return added;
	}

	public void removeInterntextures() {
		foreach (IPresRowable item in items.ToArray())
			if (isIntern(item)) {
				items.Remove(item);
				item.destroy();
			}
		layout();
	}

	public PRES_Texture2D getTextureFromItem(string id) {
		foreach (IPresRowable item in items)
			if (item.getName() == id) return (PRES_Texture2D)item.getContent();
		return null;
	}

	/// <summary>
	/// Re-reads images whose files changed and lays the row out again.
	/// </summary>
	public void updateRow() {
		foreach (IPresRowable item in items) {
			PresImagePlane p = item as PresImagePlane;
			string f = p.name;
			if (File.Exists(f) && File.GetLastWriteTime(f) != p.imgLastWriteTime) {
				p.reloadImg();
				p.imgLastWriteTime = File.GetLastWriteTime(f);
			}
		}
		layout();
	}

	/// <summary>
	/// Scrolls by dx (world units, as the mouse moves), from the first item at the start to the last one there.
	/// </summary>
	public void translateX(float dx) {
		Vector3 p = transform.localPosition;
		p.x = Mathf.Clamp(p.x + dx / transform.parent.localScale.x, -length, 0);
		transform.localPosition = p;
	}

	private IPresRowable newItem(object imgFile) {
		GameObject go = new GameObject("imgPlane", typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
		PresImagePlane p = go.AddComponent<PresImagePlane>().INIT(this, imgFile);
		// made at the world origin: parenting keeps that place, so it is moved into the row
		p.transform.localPosition = Vector3.zero;
		p.GetComponent<MB_DragNDrop>().Fkt = fkt;
		items.Add(p);
		return p;
	}

	private bool isIntern(IPresRowable item) {
		return item.getTransform().name.Contains(internMarker);
	}

	/// <summary>
	/// Items side by side from x=0, each as wide as its mesh times XSize, with a small gap.
	/// </summary>
	private void layout() {
		float x = 0;
		length = 0;
		foreach (IPresRowable item in items) {
			float w = item.getTransform().GetComponent<MeshFilter>().sharedMesh.bounds.size.x * item.XSize;
			item.XPosition = x + w / 2;
			length = x;
			x += w * 1.1f;
		}
	}
}
