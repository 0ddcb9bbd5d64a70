/*
 * Forwards to System.IO.Path, so "dir/file.png" gives "file".
 */
using UnityEngine;
using System.IO;

namespace Utils.WebIO {
	public static class Path {
		public static string GetFileNameWithoutExtension(string path) {
			return System.IO.Path.GetFileNameWithoutExtension(path);
		}
					
	}
}
