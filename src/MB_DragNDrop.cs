/*
 * Holds a drag-and-drop payload for a GameObject and moves colors and textures between objects
 * through it. getDnDObject fills the payload from this object's presenter components or material,
 * chosen by Fkt. setDnDObject adopts a dropped payload and writes its color or texture into this
 * object's shared material. DnDObject.disable swaps the owner's texture for a disabled icon and
 * later puts the saved texture back. The Fkt setter keeps the component's function and the
 * payload's function equal.
 */
using UnityEngine;

public class MB_DragNDrop : MonoBehaviour {

	/// <summary>
	/// Content is untyped; setDnDObject casts it by Function, so it must be a Color for SET_COLOR,
	/// a PRES_Texture2D for SET_TEXTURE and SET_SPECIAL, and a Texture2D for other functions.
	/// </summary>
	public class DnDObject {
		
		private Enums.Functions function;
		
		private Enums.ContentTypes contentType;

		private object content;

		private GameObject owner;

		public Enums.ContentTypes ContentType {
			get {
				return this.contentType;
			}
			set {
				contentType = value;
			}
		}
		
		public GameObject Owner {
			get {
				return this.owner;
			}
			set {
				owner = value;
			}
		}
		
		public object Content {
			get {
				return this.content;
			}
			set {
				content = value;
			}
		}
		
		public Enums.Functions Function {
			get {
				return this.function;
			}
			set {
				this.function = value;
			}
		}
		/// <summary>
		/// Texture saved by disable(true) and restored by disable(false); it only holds a
		/// meaningful value while isDisabled is true.
		/// </summary>
		private Texture _mainTex;
		/// <summary>
		/// Loaded from a Resources folder on the first disable, not while a MonoBehaviour is built, and
		/// shown while the owner is disabled.
		/// </summary>
		private Texture disableTex;
		/// <summary>
		/// Stops a second disable(true) from saving the disabled icon over the real texture.
		/// </summary>
		public bool isDisabled=false;

		//the constructors

		public DnDObject (Enums.Functions fkt) {
			this.Function=fkt;
			this.contentType=Enums.ContentTypes.NONE;
		}
		
		public DnDObject (Enums.Functions fkt, Enums.ContentTypes type) {
			this.Function=fkt;
			this.contentType=type;
		}
		
		public DnDObject () {}
		
		/// <summary>
		/// Only the first disable(true) saves the texture, and repeated calls do nothing;
		/// disable(false) restores only when the payload is disabled.
		/// </summary>
		public void disable(bool b) {
			if(b&&!isDisabled&&owner!=null) {
				// The owner is set by setDnDObject; the tool panel's payloads have none and show nothing.
				_mainTex=owner.renderer.sharedMaterial.mainTexture;
				if(disableTex==null) disableTex=Resources.Load("Icons/dndDisabled") as Texture;
				// The shared material is changed, so every renderer using that material shows the
				// icon too.
				owner.renderer.sharedMaterial.mainTexture=disableTex;
				isDisabled=true;
				}
			else if(!b&&isDisabled) {
				owner.renderer.sharedMaterial.mainTexture=_mainTex;
				isDisabled=false;
				}
			
			}
//------------------------------end internal class------------------------------------
	}

	/// <summary>
	/// Replaced by the dropped instance in setDnDObject, so later Fkt writes update that payload.
	/// </summary>
	private DnDObject dndObject = new DnDObject(Enums.Functions.NONE);
	
	private Enums.Functions fkt;
	
	public Enums.Functions Fkt {
		get {
			
			return this.fkt;
		}
		set {
			this.fkt = value;
			this.dndObject.Function=value;
		}
	}
	
	/// <summary>
	/// Refreshes Content before each hand-out and returns this component's own instance, so the
	/// receiver shares it.
	/// </summary>
	public DnDObject getDnDObject () {
		
		switch (this.Fkt) {

			case Enums.Functions.NONE:
			break;
			case Enums.Functions.SET_SYMBOL:
			this.dndObject.Content=this.gameObject.GetComponent<APresenterSymbolObject>();
			this.dndObject.ContentType=Enums.ContentTypes.SYMBOL;
			break;
			case Enums.Functions.SET_TEXTURE:
			this.dndObject.Content=this.gameObject.GetComponent<APresenterObject>().P_Texture;
			this.dndObject.ContentType=Enums.ContentTypes.TEXTURE;
			break;
			// Handled like SET_TEXTURE, so receivers see ContentType TEXTURE.
			case Enums.Functions.SET_SPECIAL:
			this.dndObject.Content=this.gameObject.GetComponent<APresenterObject>().P_Texture;
			this.dndObject.ContentType=Enums.ContentTypes.TEXTURE;
			break;
			case Enums.Functions.SET_COLOR:
			this.dndObject.Content=this.renderer.sharedMaterial.color;
			this.dndObject.ContentType=Enums.ContentTypes.COLOR;
			break;
			// Leaves ContentType as it was.
			default:
			this.dndObject.Content=this.renderer.sharedMaterial.mainTexture;
			break;
		}
		return this.dndObject;
	}

	/// <summary>
	/// Goes through Fkt so the payload's Function is set as well.
	/// </summary>
	public void INIT (Enums.Functions fkt) {
		this.Fkt=fkt;
	}

	/// <summary>
	/// Takes over the dropped payload itself, so it now belongs to this object and is re-enabled
	/// here; this component's function follows the payload's.
	/// </summary>
	public void setDnDObject(DnDObject dragObject) {
		this.dndObject=dragObject;	
		// Writes the field, not Fkt, since the payload already carries this function.
		this.fkt=dragObject.Function;
		this.dndObject.Owner=this.gameObject;
		this.dndObject.isDisabled=false;

		switch (dragObject.Function) {
			case Enums.Functions.NONE:
				break;
			case Enums.Functions.SET_SYMBOL:
				break;
			case Enums.Functions.SET_COLOR:
				// Unboxes Content, so it must hold a Color; the texture is cleared so the plain
				// color shows.
				this.renderer.sharedMaterial.color=(Color)dragObject.Content;
				this.renderer.sharedMaterial.mainTexture=null;
				break;
			case Enums.Functions.SET_TEXTURE:
				// White so the texture is shown without a tint.
				this.renderer.sharedMaterial.color=Color.white;
				this.renderer.sharedMaterial.mainTexture=((PRES_Texture2D)dragObject.Content).Base_Texture2D;
				break;
			case Enums.Functions.SET_SPECIAL:
				this.renderer.sharedMaterial.color=Color.white;
				this.renderer.sharedMaterial.mainTexture=((PRES_Texture2D)dragObject.Content).Base_Texture2D;
				break;
			default:
				this.renderer.sharedMaterial.color=Color.white;
				this.renderer.sharedMaterial.mainTexture=(Texture2D)dragObject.Content;
				break;
		}
	}
}
