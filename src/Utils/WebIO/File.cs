using UnityEngine;
using System.IO;

namespace Utils.WebIO {
	/// <summary>
	/// Wrapper so file checks go through one place.
	/// </summary>
	public static class File {
		
		public static bool Exists(string filename) {
			return System.IO.File.Exists(filename);
		}
	}
}
