/*
 * Application-wide static state: GUI skin, version numbers, registration type, save flag, loaded
 * file, navigation, user folder names and data paths.
 */
using UnityEngine;
using Utils.WebIO;

namespace Utils {
public static class ApplicationStatus {
	
	public static GUISkin skin;
	
	public static int appVersion=3;
	
	public static int symbolVersion=1;
	
	public static Ba_Register.RegisterResult registerType=Ba_Register.RegisterResult.PLAYER;

	public static bool isSaved=true;

	public static string LoadedFilename {
		get {return loadedFilename;}
		set {
			// The file name, without folder or extension, is also stored as the "_loadedFile"
			// message text.
			Ba_TextFromCSV.setMsgText("_loadedFile",Path.GetFileNameWithoutExtension(value));
			loadedFilename=value;
			}
		}
	private static string loadedFilename="";
	
	public static INavigation currNav;
	
	public static string[] userPaths= new string[]{"TEXTURES","SPECIALS","SPECIALS\\SKYBOXES","SPECIALS\\PANOS","SYMBOLS"};

	/// <summary>
	/// Computed once when the class initializes, from the DataPath valid at that moment.
	/// </summary>
	public static string lastP3matPath=DataPath+"/p3mat";

	public static string DataPath {
		get {
			if(!Application.isEditor) return "Data/Symbole_3";
			else return "published/Data/Symbole_3";
			}
		}
		
	public static KeyCode altNaviKC=KeyCode.Space;
	
	public static string getURL(string s) {
		
		if(Application.isWebPlayer)
		return Application.dataPath+"/"+s;
		else return "file://"+s.Trim().Replace("/","\\");
		
		}
//-------------------------------------------End ApplicationStatus-----------------------------------------------		
	}
}
