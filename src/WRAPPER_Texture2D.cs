using System;
using UnityEngine;

/// <summary>
/// Wrapper class around UnityEngine.Texture2D
/// </summary>
public class  WRAPPER_Texture2D : ScriptableObject {
	private UnityEngine.Texture2D texture2D;
	internal   String name;

	public    WRAPPER_Texture2D() { }

	/// <summary>
	/// Creates the wrapped texture. The parameterless constructor leaves it null, so every member
	/// that forwards to it throws until Base_Texture2D is assigned.
	/// </summary>
	public    WRAPPER_Texture2D(int width, int height) { 
		Base_Texture2D=new UnityEngine.Texture2D(width, height);
	}
	
    public    WRAPPER_Texture2D(int width, int height, TextureFormat format, bool mipmap) {
		Base_Texture2D=new UnityEngine.Texture2D(width, height, format, mipmap);
	}
	
    /// <summary>
    /// Exposes the wrapped engine texture. Replacing it changes the target of every forwarding
    /// member, and the previous texture is not destroyed here.
    /// </summary>
    public UnityEngine.Texture2D Base_Texture2D {
        get { return texture2D; }
        set { texture2D = value; }
    }

    /// <summary>
    /// Forwards to the wrapped texture, so reading it before a texture is set throws.
    /// </summary>
    public TextureFormat format { get { return texture2D.format; }}

    public Int32 mipmapCount { get { return texture2D.mipmapCount; }}

    /// <summary>
    /// Pixel writes made with SetPixel or SetPixels reach the GPU copy only after Apply is called.
    /// </summary>
    public void Apply() { 
		 texture2D.Apply();
	}

    public void Apply(Boolean updateMipmaps) { 
		 texture2D.Apply(updateMipmaps);
	}

    public void Compress(Boolean highQuality) { 
		 texture2D.Compress(highQuality);
	}

    public Byte[] EncodeToPNG() { 
	
		 return texture2D.EncodeToPNG();
	}

    public Color GetPixel(Int32 x, Int32 y) { 
	
		 return texture2D.GetPixel(x, y);
	}

    public Color GetPixelBilinear(Single u, Single v) { 
	
		 return texture2D.GetPixelBilinear(u, v);
	}

    public Color[] GetPixels() { 
	
		 return texture2D.GetPixels();
	}

    public Color[] GetPixels(Int32 miplevel) { 
	
		 return texture2D.GetPixels(miplevel);
	}

    public Color[] GetPixels(Int32 x, Int32 y, Int32 blockWidth, Int32 blockHeight) { 
	
		 return texture2D.GetPixels(x, y, blockWidth, blockHeight);
	}

    public Color[] GetPixels(Int32 x, Int32 y, Int32 blockWidth, Int32 blockHeight, Int32 miplevel) { 
	
		 return texture2D.GetPixels(x, y, blockWidth, blockHeight, miplevel);
	}

    /// <summary>
    /// Loading replaces the size and content of the wrapped texture with those of the decoded
    /// image, so any width or height read earlier becomes stale.
    /// </summary>
    public Boolean LoadImage(Byte[] data) { 
	
		 return texture2D.LoadImage(data);
	}

    public Rect[] PackTextures(Texture2D[] textures, Int32 padding) { 
	
		 return texture2D.PackTextures(textures, padding);
	}

    public Rect[] PackTextures(Texture2D[] textures, Int32 padding, Int32 maximumAtlasSize) { 
	
		 return texture2D.PackTextures(textures, padding, maximumAtlasSize);
	}

    public void ReadPixels(Rect source, Int32 destX, Int32 destY) { 
		 texture2D.ReadPixels(source, destX, destY);
	}

    public void ReadPixels(Rect source, Int32 destX, Int32 destY, Boolean recalculateMipMaps) { 
		 texture2D.ReadPixels(source, destX, destY, recalculateMipMaps);
	}

    /// <summary>
    /// Resizing changes the dimensions but not the pixels; the caller must refill the content and
    /// then call Apply.
    /// </summary>
    public Boolean Resize(Int32 width, Int32 height) { 
	
		 return texture2D.Resize(width, height);
	}

    public Boolean Resize(Int32 width, Int32 height, TextureFormat format, Boolean hasMipMap) { 
	
		 return texture2D.Resize(width, height, format, hasMipMap);
	}

    public void SetPixel(Int32 x, Int32 y, Color color) { 
		 texture2D.SetPixel(x, y, color);
	}

    public void SetPixels(Color[] colors) { 
		 texture2D.SetPixels(colors);
	}

    public void SetPixels(Color[] colors, Int32 miplevel) { 
		 texture2D.SetPixels(colors, miplevel);
	}

    public void SetPixels(Int32 x, Int32 y, Int32 blockWidth, Int32 blockHeight, Color[] colors) { 
		 texture2D.SetPixels(x, y, blockWidth, blockHeight, colors);
	}

    public void SetPixels(Int32 x, Int32 y, Int32 blockWidth, Int32 blockHeight, Color[] colors, Int32 miplevel) { 
		 texture2D.SetPixels(x, y, blockWidth, blockHeight, colors, miplevel);
	}


    /// <summary>
    /// \brief Sets Anisotropic limit on texture.
    /// </summary>
    public Int32 anisoLevel {
        get { return texture2D.anisoLevel; }
        set { texture2D.anisoLevel = value; }
    }

    /// <summary>
    /// \brief Global anisotropic filtering mode.
    /// </summary>
    public static AnisotropicFiltering anisotropicFiltering {
        // Engine-wide setting shared by every texture, not only this one.
        get {
            return Texture.anisotropicFiltering;
        }
        set {
            Texture.anisotropicFiltering = value;
        }
    }

    /// <summary>
    /// \brief Filtering mode of the texture.
    /// </summary>
    public FilterMode filterMode {
        get { return texture2D.filterMode; }
        set { texture2D.filterMode = value; }
    }

    /// <summary>
    /// \brief Height of the texture expressed in pixels.
    /// </summary>
    public virtual Int32 height {
        get { return texture2D.height; }
        // The engine's texture has no height setter, so the setter resizes; as with Resize, the
        // pixels are discarded.
        set { texture2D.Resize(texture2D.width, value); }
    }

    /// <summary>
    /// \brief Global texture mipmap limit.
    /// </summary>
    public static Int32 masterTextureLimit {
        // Engine-wide limit: each step skips one top mip level on every texture at once.
        get {
            return Texture.masterTextureLimit;
        }
        set {
            Texture.masterTextureLimit = value;
        }
    }

    /// <summary>
    /// \brief Mip map bias of the texture.
    /// </summary>
    public Single mipMapBias {
        get { return texture2D.mipMapBias; }
        set { texture2D.mipMapBias = value; }
    }

    /// <summary>
    /// \brief This function returns the texel size.
    /// </summary>
    public Vector2 texelSize {
        get { return texture2D.texelSize; }
    }

    /// <summary>
    /// \brief Width of the texture expressed in pixels.
    /// </summary>
    public virtual Int32 width {
        get { return texture2D.width; }
        // The engine's texture has no width setter, so the setter resizes; as with Resize, the
        // pixels are discarded.
        set { texture2D.Resize(value, texture2D.height); }
    }

    /// <summary>
    /// \brief Texture coordinate wrapping mode.
    /// </summary>
    public TextureWrapMode wrapMode {
        get { return texture2D.wrapMode; }
        set { texture2D.wrapMode = value; }
    }
}
