/*
 * Event arguments: MsgArgs carries one MsgReturns that defaults to CANCEL; MsgArgs1 carries any
 * number of values through params.
 */
using UnityEngine;
using Utils;

namespace Utils {
	public class MsgArgs : System.EventArgs {
		
		public MsgReturns ret=MsgReturns.CANCEL;

		public MsgArgs () {}
		
		public MsgArgs (MsgReturns _ret)  {
			ret=_ret;
			}
		
		}
	
	public class MsgArgs1 : System.EventArgs {
		
		public object[] ret=null;

		public MsgArgs1 () {}
		
		public MsgArgs1 (params object[] _ret)  {
			ret=_ret;
			}
		
		}
	
//--------------------------------------- end EventTypes -------------------------------------------
	}
