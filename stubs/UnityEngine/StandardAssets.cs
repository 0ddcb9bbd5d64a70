// Stand-in of Unity's standard-asset scripts (not Unity's code): Water and MirrorReflection, which draw nothing here.
using UnityEngine;

public class Water : MonoBehaviour { }
public class MirrorReflection : MonoBehaviour
{
	public int m_ReflectLayers = -1;
}
