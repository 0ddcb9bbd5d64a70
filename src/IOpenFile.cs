/**
* IOpenFile Interface.
*/
public interface IOpenFile
{
	/// <summary>
	/// Takes a file name; the interface defines no success result beyond getErrorCode.
	/// </summary>
	void openFile(string filename);
	int getErrorCode();
}
