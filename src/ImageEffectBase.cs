using UnityEngine;

/// <summary>
/// Base class for image effects.
/// </summary>
[RequireComponent (typeof(Camera))]
[AddComponentMenu("")]  // Hide in menu

public class ImageEffectBase : MonoBehaviour {
	
	// The shader that will be attached to the effect.
	public Shader shader;
	
	// The internal material created for the image effect. Do not access directly but instead use the material
	private Material m_Material;
	
	// Called when the object becomes active.
	protected void Start ()
	{
		// if the system doesn't support image effects then disable the script.
		if (!SystemInfo.supportsImageEffects)
		{
			// Returning here skips the shader check, which would be pointless without image effect
			// support.
			enabled = false;
			return;
		}
		
		// if the material doesn't exist or the shader isn't supported disable the script.
		if (!shader || !shader.isSupported)
			enabled = false;
	}
	
	/// <summary>
	/// Created lazily so subclasses can use it before Start; the shader field must be assigned
	/// first or the constructor receives null.
	/// </summary>
	protected Material material
	{
		get
		{
			// if the material hasn't already been created, create it.
			if (m_Material == null)
			{
				m_Material = new Material(shader);
				// Hidden and not saved, so it never ends up in the scene and must be destroyed by
				// hand in OnDisable.
				m_Material.hideFlags = HideFlags.HideAndDontSave;
			}
			return m_Material;
		}
	}
	
	// Makes sure that resources allocated for the script are cleaned up when the script is disabled.
	protected void OnDisable ()
	{
		if (m_Material)
		{
			// DestroyImmediate because the material is not saved with the scene and may be freed
			// in edit mode.
			DestroyImmediate(m_Material);
		}
	}

}
