/*
 * Linear undo history held in a list with a current index. Setting UndoObject drops the entries
 * after the index and appends; the getters step the index, clamped. With [A,B,C] at 2, undo
 * returns B; setting D then gives [A,B,D].
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace Utils {
public class UndoHandler<T> {
	
	public static int gesamtInd=0;
	
	
	private Stack<T> undoStack=new Stack<T>();
	private Stack<T> redoStack=new Stack<T>();
	
	private List<T> stack=new List<T>();
	private int undoind=0;
	
	public int getcurrLevel() {
		
		return this.undoind;	
		}
	
	public T UndoObject {

		get {
			this.undoind=Mathf.Max(0,--undoind);
			return stack[this.undoind];
		}
		set {
			if(this.undoind<stack.Count-1) stack.RemoveRange(this.undoind+1,stack.Count-this.undoind-1);
			this.undoind=stack.Count;
			stack.Add(value);
		}
	}
	
	public T RedoObject {
		get {
			this.undoind=Mathf.Min(++undoind,stack.Count-1);
			return stack[undoind];
			}

	}
	
	public T ResetObject {
		get {
			this.undoind=0;
			return stack[undoind];
			}
		}
	
	public T getLevel(int level) {
		if(level>(stack.Count-1)||level<0)  return default(T);
		return stack[level];	
	}

}
}
