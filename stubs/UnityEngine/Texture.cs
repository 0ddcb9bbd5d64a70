// Stand-in of Unity's engine (not Unity's code): Texture, Texture2D, RenderTexture and their enums.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum TextureFormat { RGB24, ARGB32 }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum AnisotropicFiltering { Disable, Enable, ForceEnable }
	public enum RenderTextureFormat { ARGB32 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public int anisoLevel { get; set; } = 1;
		public TextureWrapMode wrapMode { get; set; }
		public float mipMapBias { get; set; }
		public Vector2 texelSize { get { return new Vector2(1f / width, 1f / height); } }
		public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
		public static int masterTextureLimit { get; set; }
	}

	/// <summary>Pixels are kept as Colors, rows from the bottom; ARGB32/RGB24 values are stored as bytes would hold them.
	/// Mip levels: level 0 is `pixels`; the others are made from it by Apply(true) (or when first read).</summary>
	public class Texture2D : Texture
	{
		int w, h;
		bool mipmap;
		internal Color[] pixels;
		Color[][] mips;
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { Resize(width, height, format, mipmap); }

		public override int width { get { return w; } set { Resize(value, h); } }
		public override int height { get { return h; } set { Resize(w, value); } }
		public int mipmapCount { get { int n = 1; if (mipmap) for (int s = Math.Max(w, h); s > 1; s >>= 1) n++; return n; } }

		public bool Resize(int width, int height) { return Resize(width, height, format, mipmap); }
		/// <summary>New size and format; the pixels become clear.</summary>
		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
		{
			w = Math.Max(1, width); h = Math.Max(1, height); this.format = format; mipmap = hasMipMap;
			pixels = new Color[w * h];
			if (format == TextureFormat.RGB24) for (int i = 0; i < pixels.Length; i++) pixels[i].a = 1;
			mips = new Color[mipmapCount][];
			return true;
		}
		public void Apply() { Apply(true); }
		public void Apply(bool updateMipmaps) { if (updateMipmaps) mips = new Color[mipmapCount][]; }
		/// <summary>
		/// Does nothing here, so format and pixels stay as they are, unlike Unity, which turns the
		/// texture into a compressed DXT format.
		/// </summary>
		public void Compress(bool highQuality) { }

		static float Q(float v) { return (float)Math.Round(Mathf.Clamp01(v) * 255f) / 255f; }
		Color Store(Color c) { return new Color(Q(c.r), Q(c.g), Q(c.b), format == TextureFormat.RGB24 ? 1f : Q(c.a)); }
		int MipW(int m) { return Math.Max(1, w >> m); }
		int MipH(int m) { return Math.Max(1, h >> m); }
		Color[] Level(int m)
		{
			if (m == 0) return pixels;
			if (mips[m] == null)
			{
				// Each level is the 2x2 average of the one above.
				Color[] up = Level(m - 1), d = new Color[MipW(m) * MipH(m)];
				int uw = MipW(m - 1), uh = MipH(m - 1);
				for (int y = 0; y < MipH(m); y++)
					for (int x = 0; x < MipW(m); x++)
					{
						int x0 = Math.Min(2 * x, uw - 1), x1 = Math.Min(2 * x + 1, uw - 1), y0 = Math.Min(2 * y, uh - 1), y1 = Math.Min(2 * y + 1, uh - 1);
						d[y * MipW(m) + x] = Store((up[y0 * uw + x0] + up[y0 * uw + x1] + up[y1 * uw + x0] + up[y1 * uw + x1]) * 0.25f);
					}
				mips[m] = d;
			}
			return mips[m];
		}
		int Wrap(int i, int n) { return wrapMode == TextureWrapMode.Clamp ? Math.Min(Math.Max(i, 0), n - 1) : ((i % n) + n) % n; }

		public Color GetPixel(int x, int y) { return pixels[Wrap(y, h) * w + Wrap(x, w)]; }
		public void SetPixel(int x, int y, Color c) { pixels[Wrap(y, h) * w + Wrap(x, w)] = Store(c); }
		/// <summary>Bilinear between the four nearest pixel centres; u, v in 0..1 across the texture.</summary>
		public Color GetPixelBilinear(float u, float v)
		{
			float fx = u * w - 0.5f, fy = v * h - 0.5f;
			int x = (int)Math.Floor(fx), y = (int)Math.Floor(fy);
			float tx = fx - x, ty = fy - y;
			return Color.Lerp(Color.Lerp(GetPixel(x, y), GetPixel(x + 1, y), tx), Color.Lerp(GetPixel(x, y + 1), GetPixel(x + 1, y + 1), tx), ty);
		}
		public Color[] GetPixels() { return GetPixels(0); }
		public Color[] GetPixels(int miplevel) { return (Color[])Level(miplevel).Clone(); }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) { return GetPixels(x, y, blockWidth, blockHeight, 0); }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel)
		{
			Color[] src = Level(miplevel), r = new Color[blockWidth * blockHeight];
			int mw = MipW(miplevel), mh = MipH(miplevel);
			if (x < 0 || y < 0 || x + blockWidth > mw || y + blockHeight > mh) throw new ArgumentException("Texture rectangle is out of bounds");
			for (int j = 0; j < blockHeight; j++) Array.Copy(src, (y + j) * mw + x, r, j * blockWidth, blockWidth);
			return r;
		}
		public void SetPixels(Color[] colors) { SetPixels(colors, 0); }
		public void SetPixels(Color[] colors, int miplevel) { SetPixels(0, 0, MipW(miplevel), MipH(miplevel), colors, miplevel); }
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) { SetPixels(x, y, blockWidth, blockHeight, colors, 0); }
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel)
		{
			Color[] dst = Level(miplevel);
			int mw = MipW(miplevel), mh = MipH(miplevel);
			if (x < 0 || y < 0 || x + blockWidth > mw || y + blockHeight > mh || colors.Length < blockWidth * blockHeight)
				throw new ArgumentException("Texture rectangle or colour array does not fit");
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++) dst[(y + j) * mw + x + i] = Store(colors[j * blockWidth + i]);
		}

		/// <summary>Copies from RenderTexture.active, or else the screen (Screen.pixels), into the texture at destX, destY.
		/// The source rect is in pixels from the bottom left; parts outside source or texture are left out.</summary>
		public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
		/// <summary>
		/// recalculateMipMaps is not used here: mip levels built before the read stay as they were
		/// until Apply(true), while Unity rebuilds them after the read when it is true.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			RenderTexture rt = RenderTexture.active;
			Color[] src = rt != null ? rt.pixels : Screen.pixels;
			int sw = rt != null ? rt.width : Screen.width, sh = rt != null ? rt.height : Screen.height;
			int sx = (int)source.x, sy = (int)source.y;
			for (int j = 0; j < (int)source.height; j++)
				for (int i = 0; i < (int)source.width; i++)
				{
					int x = sx + i, y = sy + j, dx = destX + i, dy = destY + j;
					if (x >= 0 && y >= 0 && x < sw && y < sh && dx >= 0 && dy >= 0 && dx < w && dy < h) pixels[dy * w + dx] = Store(src[y * sw + x]);
				}
		}

		/// <summary>PNG or JPG: the texture takes the image's size; PNG gives ARGB32, JPG RGB24.</summary>
		public bool LoadImage(byte[] data)
		{
			StbImageSharp.ImageResult img;
			try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			if (img == null || img.Data == null) return false;
			bool png = data.Length > 3 && data[0] == 0x89 && data[1] == (byte)'P';
			Resize(img.Width, img.Height, png ? TextureFormat.ARGB32 : TextureFormat.RGB24, mipmap);
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					int k = ((h - 1 - y) * w + x) * 4;
					pixels[y * w + x] = new Color(img.Data[k] / 255f, img.Data[k + 1] / 255f, img.Data[k + 2] / 255f, png ? img.Data[k + 3] / 255f : 1f);
				}
			return true;
		}
		public byte[] EncodeToPNG()
		{
			int n = format == TextureFormat.RGB24 ? 3 : 4;
			byte[] d = new byte[w * h * n];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					Color c = pixels[y * w + x];
					int k = ((h - 1 - y) * w + x) * n;
					for (int i = 0; i < n; i++) d[k + i] = (byte)Math.Round(Mathf.Clamp01(c[i]) * 255f);
				}
			using (var ms = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(d, w, h, n == 3 ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
				return ms.ToArray();
			}
		}

		public Rect[] PackTextures(Texture2D[] textures, int padding) { return PackTextures(textures, padding, 2048); }
		/// <summary>Shelf packing, rows left to right; the atlas grows by powers of two up to the maximum,
		/// then textures that do not fit are scaled into what is left of their row (GetPixelBilinear).</summary>
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize)
		{
			int size = 1;
			long area = 0;
			foreach (Texture2D t in textures) area += (long)(t.w + padding) * (t.h + padding);
			while ((long)size * size < area && size < maximumAtlasSize) size <<= 1;
			int[] px = new int[textures.Length], py = new int[textures.Length];
			int cx = 0, cy = 0, rowH = 0, usedW = 1, usedH = 1;
			for (int i = 0; i < textures.Length; i++)
			{
				if (cx + textures[i].w > size && cx > 0) { cx = 0; cy += rowH + padding; rowH = 0; }
				px[i] = cx; py[i] = cy;
				cx += textures[i].w + padding; rowH = Math.Max(rowH, textures[i].h);
				usedW = Math.Max(usedW, cx - padding); usedH = Math.Max(usedH, cy + rowH);
			}
			int aw = 1, ah = 1;
			while (aw < usedW && aw < maximumAtlasSize) aw <<= 1;
			while (ah < usedH && ah < maximumAtlasSize) ah <<= 1;
			Resize(aw, ah, TextureFormat.ARGB32, mipmap);
			Rect[] r = new Rect[textures.Length];
			for (int i = 0; i < textures.Length; i++)
			{
				Texture2D t = textures[i];
				int tw = Math.Min(t.w, aw - px[i]), th = Math.Min(t.h, ah - py[i]);
				for (int y = 0; y < th; y++)
					for (int x = 0; x < tw; x++)
						pixels[(py[i] + y) * aw + px[i] + x] = tw == t.w && th == t.h ? t.pixels[y * t.w + x] : t.GetPixelBilinear((x + 0.5f) / tw, (y + 0.5f) / th);
				r[i] = new Rect((float)px[i] / aw, (float)py[i] / ah, (float)Math.Max(tw, 0) / aw, (float)Math.Max(th, 0) / ah);
			}
			return r;
		}

		internal override Object CloneForInstantiate()
		{
			Texture2D t = (Texture2D)base.CloneForInstantiate();
			t.pixels = (Color[])pixels.Clone();
			t.mips = new Color[mips.Length][];
			return t;
		}

		/// <summary>A texture read from an image file, named after the file (without extension); null when it is missing or unreadable.</summary>
		internal static Texture2D FromFile(string path)
		{
			if (!File.Exists(path)) return null;
			Texture2D t = new Texture2D(2, 2);
			if (!t.LoadImage(File.ReadAllBytes(path))) { DestroyImmediate(t); return null; }
			t.name = Path.GetFileNameWithoutExtension(path);
			return t;
		}
	}

	/// <summary>Holds pixels (`pixels`, rows from the bottom) that Camera.Render clears and ReadPixels reads.</summary>
	public class RenderTexture : Texture
	{
		static readonly List<RenderTexture> free = new List<RenderTexture>();
		Color[] buffer;
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public bool useMipMap { get; set; }
		public bool isPowerOfTwo { get; set; }
		public bool isCubemap { get; set; }
		public static RenderTexture active { get; set; }
		internal Color[] pixels
		{
			get
			{
				int n = Math.Max(0, width) * Math.Max(0, height);
				if (buffer == null || buffer.Length != n) buffer = new Color[n];
				return buffer;
			}
		}
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			RenderTexture t = free.Find(f => f && f.width == width && f.height == height && f.depth == depthBuffer && f.format == format);
			if (t == null) return new RenderTexture(width, height, depthBuffer) { format = format };
			free.Remove(t);
			return t;
		}
		public static void ReleaseTemporary(RenderTexture t) { if (t && !free.Contains(t)) free.Add(t); }
	}
}
