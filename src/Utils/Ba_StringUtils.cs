using UnityEngine;

namespace Utils {
public static class Ba_StringUtils {
	
	//isolate the relative-Path from the whole Path
	public static string getRelativePath(string p, string o) {
		
		// Keeps the text from the last match of o; throws when o is not found.
		return p.Substring(p.LastIndexOf(o));
		
		}
	
	//changes some known mistakes
	public static string clearString(string p) {
		// Replaces umlauts, sharp s and spaces so names stay plain ASCII text.
		return p.Replace("ß","sz").Replace("ü","ue").Replace("ö","oe").Replace("ä","ae").Replace(" ","_");	
		}
	
	}
		
}
