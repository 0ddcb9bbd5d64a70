// Stand-in of Unity's engine (not Unity's code): Light and its enums (settings only; nothing is lit).
namespace UnityEngine
{
	public enum LightType { Point, Directional }
	public enum LightShadows { None, Soft }
	public enum LightRenderMode { Auto, ForcePixel }

	public sealed class Light : Behaviour
	{
		public LightType type { get; set; }
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public LightShadows shadows { get; set; }
		public LightRenderMode renderMode { get; set; }
		public int cullingMask { get; set; } = -1;
	}
}
