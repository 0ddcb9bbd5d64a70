/*
 * Holds a single Unity Material, built from a shader or copied from another material, and forwards
 * every property and call straight to it. Nothing is cached in the wrapper, so reads always show
 * the material's current state.
 */
using System;
using UnityEngine;

/// <summary>
/// Wrapper class around UnityEngine.Material (plain class; the wrapped material is an engine object)
/// </summary>
public class WRAPPER_Material {
	/// <summary>
	/// Set only by the constructors and never replaced, so every accessor below works on the same
	/// engine object. Edits made through Base_Material are seen here too.
	/// </summary>
	private Material material;

	public WRAPPER_Material(Shader shader) {
		// Starts from the shader's default property values.
		material = new Material(shader);
	}

	/// <summary>
	/// Copies the given material, so variants of one bundle material stay apart.
	/// </summary>
	public WRAPPER_Material(Material source) {
		material = new Material(source);
	}

	/// <summary>
	/// Hands out the wrapped object itself, not a copy, for code that needs a real Material.
	/// </summary>
	public Material Base_Material {
		get { return material; }
	}

	public String name {
		get { return material.name; }
		set { material.name = value; }
	}

	public Shader shader {
		get { return material.shader; }
		set { material.shader = value; }
	}

	/// <summary>
	/// color and mainTexture are Unity's shortcuts for the _Color and _MainTex properties.
	/// </summary>
	public Color color {
		get { return material.color; }
		set { material.color = value; }
	}

	public Texture mainTexture {
		get { return material.mainTexture; }
		set { material.mainTexture = value; }
	}

	public void SetColor(String propertyName, Color color) {
		material.SetColor(propertyName, color);
	}

	public Color GetColor(String propertyName) {
		return material.GetColor(propertyName);
	}

	public void SetFloat(String propertyName, Single value) {
		material.SetFloat(propertyName, value);
	}

	public Single GetFloat(String propertyName) {
		return material.GetFloat(propertyName);
	}

	public void SetVector(String propertyName, Vector4 vector) {
		material.SetVector(propertyName, vector);
	}

	public Vector4 GetVector(String propertyName) {
		return material.GetVector(propertyName);
	}

	public void SetTexture(String propertyName, Texture texture) {
		material.SetTexture(propertyName, texture);
	}

	public Texture GetTexture(String propertyName) {
		return material.GetTexture(propertyName);
	}

	public Boolean HasProperty(String propertyName) {
		return material.HasProperty(propertyName);
	}

	public void SetTextureOffset(String propertyName, Vector2 offset) {
		material.SetTextureOffset(propertyName, offset);
	}

	public Vector2 GetTextureOffset(String propertyName) {
		return material.GetTextureOffset(propertyName);
	}

	public void SetTextureScale(String propertyName, Vector2 scale) {
		material.SetTextureScale(propertyName, scale);
	}

	public Vector2 GetTextureScale(String propertyName) {
		return material.GetTextureScale(propertyName);
	}

	public String GetTag(String tag, Boolean searchFallbacks) {
		return material.GetTag(tag, searchFallbacks);
	}

	/// <summary>
	/// Overwrites this material's property values with those of mat; the wrapped material's shader
	/// is kept.
	/// </summary>
	public void CopyPropertiesFromMaterial(Material mat) {
		material.CopyPropertiesFromMaterial(mat);
	}
}
