/*
 * Dialog answers where CANCEL is zero, the enum's default value.
 */
namespace Utils
{
	public enum MsgReturns {CANCEL=0, OK=1,YES=2,NO=3};
}
