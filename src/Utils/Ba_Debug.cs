/*
 * Wraps Unity logging by level: 0 logs prefixed by a running call count, 1 warns, 2 errors; other
 * levels only raise the count.
 */
using UnityEngine;

namespace Utils {
public static class Ba_Debug {

	private static int count=0;
	public static void Log(object o) {
	Log(0,o,null);	
	}
	
	public static void Log(int i,object descr, Object o) {
		count++;

		if(i==0)
			Debug.Log(count.ToString()+"   "+descr, o);
		else if (i==1)
			Debug.LogWarning(descr, o);
		else if (i==2)
			Debug.LogError(descr, o);
		}

	
	}
}
