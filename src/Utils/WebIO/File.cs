using UnityEngine;
using System.IO;

namespace Utils.WebIO {
	/// <summary>
	/// Wrapper so file checks go through one place.
	/// </summary>
	public static class File {
		
		public static bool Exists(string filename) {
			return System.IO.File.Exists(System.IO.Path.GetFullPath(filename)); // full path: Mono maps backslashes of relative paths only when opening
		}
	}
}
