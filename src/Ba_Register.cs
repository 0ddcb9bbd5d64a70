/*
 * Decides at startup which licence state the app runs in and keeps it in the static `ok`, which
 * getResult returns and which stays PIRATED until a check sets it. checkLizense reads
 * presenter.license from the working directory. An "evaluation" file with a hashed expiry date
 * gives DEMO. Otherwise a 10-byte state file in MyDocuments, stamped with its own access time,
 * picks the path: EDITOR, registration, or re-registration over each network adapter. Connect is
 * the only coroutine that talks to the server: it sends the key, an adapter address and the
 * machine name, then leaves the reply in msgstring for register, clearLicense and checkMessages.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Utils;
using Debug = Utils.Ba_Debug;

/// <summary>
/// Depends on Awake having filled macAdresses and the full URLs before any coroutine runs.
/// </summary>
public class Ba_Register : MonoBehaviour
{
    private int securityLevel = 0;
	private string msgstring = "";
	private string registerstring = "";
	
	private const string presenterIdentification = "PRES_";
	private string[] macAdresses;

	private string machine;
	
	private string VERSION = "3.0";
	
	private string key;
	private string secretKey = "SECRET_KEY_PLACEHOLDER";

	private string baseURL = "http://www.licensing.example/secure/";
	
	private string licenseURL = "PresenterLicense_v1_debug_1.php?";
	private string freelicenseURL = "FreePresenterLicense_v1_debug_1.php?";
	private string messageURL = "PresenterMessage_v1_debug_1.php?";
	
	private string lastError = "OK";
	
	private int netIdCounter = 0;
	
	/// <summary>
	/// Static, so every instance shares one result.
	/// </summary>
	private static RegisterResult ok = RegisterResult.PIRATED;
	private static FileInfo licFileInfo = new FileInfo(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\presenter.dat");
	

	[DllImport("Iphlpapi.dll", EntryPoint = "GetAdaptersAddresses")]
	public static extern uint GetAdaptersAddresses(uint Family, uint flags, IntPtr Reserved,IntPtr PAdaptersAddresses,ref uint pOutBufLen);

	/// <summary>
	/// A class rather than a struct, so PtrToStructure can fill the same instance on each pass;
	/// field order mirrors the native adapter record up to FirstPrefix.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public class  IP_Adapter_Addresses
	{
		public uint Length;
		public uint IfIndex;
		public IntPtr Next;
		public IntPtr AdapterName;
		public IntPtr FirstUnicastAddress;
		public IntPtr FirstAnycastAddress;
		public IntPtr FirstMulticastAddress;
		public IntPtr FirstDnsServerAddress;
		public IntPtr DnsSuffix;
		public IntPtr Description;
		public IntPtr FriendlyName;
		[MarshalAs(UnmanagedType.ByValArray,SizeConst = 8)]
		public byte[] PhysicalAddress;
		public uint PhysicalAddressLength;
		public uint flags;
		public uint Mtu;
		public uint IfType;
		public uint OperStatus;
		public uint Ipv6IfIndex;
		public uint ZoneIndices;
		public IntPtr FirstPrefix;
	};

	/// <summary>
	/// The URL fields are relative until this runs.
	/// </summary>
	private void Awake()
	{
		macAdresses = getMacadresses();
		machine = Environment.MachineName;
		licenseURL=baseURL+licenseURL;
		freelicenseURL=baseURL+freelicenseURL;
		messageURL=baseURL+messageURL;
	}
	new public enum RegisterResult
	{
		PIRATED,
		PLAYER,
		WEB,
		DEMO,
		EDITOR		
	};
	/// <summary>
	/// Always returns three slots, and slots without an adapter stay null. Each address is the
	/// first six bytes written as decimal numbers with no separators. For example, bytes
	/// 0,12,41,... give "01241...", and an all-zero address gives "000000". The second call, made
	/// when the first reports error 111, reallocates with the size written back into memlen.
	/// </summary>
	string[] getMacadresses ()
	{
		string[] ret = new string[3];
		
		IntPtr mem= new IntPtr();
		var memlen =(uint)100;
		mem = Marshal.AllocHGlobal(100);
		var err= GetAdaptersAddresses(0, 0, new IntPtr(), mem, ref memlen);
		if (err == 111)
		{
			Marshal.FreeHGlobal(mem);
			mem = Marshal.AllocHGlobal((int)memlen);
			err= GetAdaptersAddresses(0, 0, new IntPtr(), mem, ref memlen);
		}
		var ipadap =new IP_Adapter_Addresses();
		var tmp =mem; 
		var name=string.Empty;
		int i2=0;
		
		while (tmp != IntPtr.Zero &&i2 < ret.Length)
		{
			Marshal.PtrToStructure(tmp,ipadap);

			var adpname = Marshal.PtrToStringAnsi(ipadap.AdapterName);
			name = "";

			for (int i = 0; i < 6; i++)
				name += ipadap.PhysicalAddress[i].ToString();	 

			ret[i2]=name;		
			i2++;
			tmp = ipadap.Next;
		}

		return ret;
	}
	
	public IEnumerator checkLizense()
	{
		Debug.Log(0, "begin LicenseCheck", this);
		
		msgstring = "";
		registerstring = "";
	   	
		// If no licence file exists, the result is PLAYER and nothing else is checked.
		if (!File.Exists(Directory.GetCurrentDirectory()+"/presenter.license")) 
		{
			ok = RegisterResult.PLAYER;
			yield break;
		}
			
		var licenseLines=File.ReadAllLines("presenter.license");
		key = licenseLines[0].Trim();
			
		if (key == "evaluation" && licenseLines.Length>2)
		{
			if (getMd5Hash(secretKey+licenseLines[1].Trim())!=licenseLines[2].Trim()) new Ba_Message("wrong_Licenskey");
			else
			{
				string[] dateTokens = licenseLines[1].Split('-');
	 
				int yearVal=0,monthVal=0,dayVal=0;
				if (int.TryParse(dateTokens[0],out yearVal) && int.TryParse(dateTokens[1],out monthVal) && int.TryParse(dateTokens[2],out dayVal))
				{
					var dateObj = new DateTime(yearVal,monthVal,dayVal);
					if (DateTime.Now<dateObj)
					{
						ok = RegisterResult.DEMO;
						// Days is truncated, so 1.9 days left shows as 1.
						Ba_Message.show_OK("Testzeitraum noch\n"+(dateObj-DateTime.Now).Days+" Tage");
					}
					else
					{
						Ba_Message.show_OK("Testzeitraum_abgelaufen");
					}
				}
				else
				{
					Ba_Message.show_OK("wrong_Date");
				}
			}
			
			yield break;
		}
	   		
	    int ret=0;
	    
		
		// On first run the state file is created with status 0, so ret stays 0 and registration
		// runs with adapter 0.
		if (!licFileInfo.Exists)
		{
			setLicFile(licFileInfo,0);
		}
		else
		{
			licFileInfo.Refresh();
			ret=checkLicFile(licFileInfo);
		}
		 
			
		Debug.Log("licFileCheck: "+ret);

		// Any other stored status leaves `ok` unchanged.
		if (ret==1)
		{
			ok = RegisterResult.EDITOR;
			yield return StartCoroutine(checkMessages());
		}
		else if (ret==20) //------- wrong licfile
		{
			
			Ba_Message.show_OK("wrong_licenseFile");
			yield return StartCoroutine(reregister());
		}
		else if (ret==0)
		{
			yield return StartCoroutine(register(0));
		}
	}
	
	private IEnumerator checkMessages()
	{
		yield return StartCoroutine(Connect(messageURL,0));
		msgstring="";
	}

	
	/// <summary>
	/// Appends every address followed by "_", with null slots adding nothing. For example,
	/// "licenseFile_corrupt" with addresses a, b and an empty slot becomes
	/// "licenseFile_corrupt_a_b__". Connect then sends it as the error parameter.
	/// </summary>
	void SetErrorMessage(string s)
	{
		string addr="";
		for(int i=0;i<macAdresses.Length;i++) addr+=macAdresses[i]+"_";
		var errorCode=s+"_"+addr;
		
		lastError=errorCode;
		Debug.Log(errorCode);
	}


	/// <summary>
	/// Tries adapter 0, 1, 2 in turn and stops at the first successful registration. netIdCounter
	/// is shared with Connect, which shows "No_Networkadapter" only while it is 0.
	/// </summary>
	private IEnumerator reregister()
	{
		Debug.Log("REREGISTER");
		macAdresses=getMacadresses();
		netIdCounter=0;
		while (ok!=RegisterResult.EDITOR && netIdCounter<macAdresses.Length)
		{

			UnityEngine.Debug.Log("REREGISTER "+netIdCounter);
			yield return StartCoroutine(register(netIdCounter));
			netIdCounter++;
		}
	}

	private IEnumerator register(int nwCardID)
	{
		yield return StartCoroutine(Connect(licenseURL,nwCardID));
		if (msgstring.Contains("_OK_"))
		{
			ok = RegisterResult.EDITOR;
			// Writing status 1 lets later starts take the EDITOR path with only a message check.
			setLicFile(licFileInfo,1);
			registerstring = msgstring;
			msgstring = "";

			Debug.Log("REGISTER ID "+macAdresses[nwCardID]);
			Ba_Message.show_OK("Registration_OK");
		}
		else
		{
			Ba_Message.show_OK("Registration_FAILED\n\n"+msgstring);
		}
	}

	public IEnumerator clearLicense()
	{
		netIdCounter=0;
		// Tries the release request once per adapter until a reply contains "_OK_". The app then
		// resets the state file to status 0 and quits.
		while (!msgstring.Contains("_OK_") && netIdCounter<macAdresses.Length)
		{
			yield return StartCoroutine(Connect(freelicenseURL,netIdCounter));
			Debug.Log("free "+netIdCounter);
			netIdCounter++;
			if (msgstring.Contains("_OK_")) 
			{
				setLicFile(licFileInfo,0);
				Application.Quit();
			}
		}
		if (!msgstring.Contains("_OK_")) Ba_Message.show_OK("clearLicense failed\n\n"+msgstring);
	}
	
	IEnumerator Connect(string url, int cardID)
	{
		// In the editor no request is sent, and the "_OK_" reply makes any registration succeed.
		if (Application.isEditor) 
		{
			msgstring="_OK_";
		}
		else
		{
			if (cardID>=macAdresses.Length) cardID=0;
			// When no request is made, msgstring keeps its earlier value.
			if ( macAdresses.Length==0 || ((securityLevel>0 && macAdresses[cardID]=="000000")))
			{
				if (netIdCounter==0) Ba_Message.show_OK("No_Networkadapter");
			}
			else
			{

				string netadress=macAdresses[cardID];
				Debug.Log("CONNECT "+netadress);
				
				WWW www=null;
				// Values are appended unescaped to a URL that ends in "?".
				string requestCommand="key="+key
					+"&netadress="+netadress
					+"&machine="+machine
					+"&version="+VERSION
					+"&securityLevel="+securityLevel
					+"&error="+lastError;

				www=new WWW(url+requestCommand);


				yield return www;
	
				// A reply counts only if it starts with "PRES_"; otherwise msgstring gets error
				// text without "_OK_", so callers treat it as failure.
				if (www.error!=null || !www.text.StartsWith(presenterIdentification))
				{
					Debug.Log(2, "regwww.error: "+www.error+"  "+url+"  "+www.text, this);
					if (www.error==null && !www.text.StartsWith(presenterIdentification))
						msgstring="no connection to Licenseserver\n try it later";
					else
						msgstring = "Internetconnection failure\n try it later";
				}
				else
				{
					msgstring=WWW.UnEscapeURL(www.text).Substring(presenterIdentification.Length);
					Debug.Log("wwwReturn "+msgstring);
				}
			}
		}
	}
	
	
	
	/// <summary>
	/// Returns 32 lowercase hex digits. The caller compares them case-sensitively, so an uppercase
	/// digest fails.
	/// </summary>
	private static string getMd5Hash(string input)
	{
		MD5 md5Hash = MD5.Create();
		byte[] data = md5Hash.ComputeHash(Encoding.Default.GetBytes(input));
		
	   // Create a new Stringbuilder to collect the bytes
	   // and create a string.
	   StringBuilder sBuilder = new StringBuilder();

	   // Loop through each byte of the hashed data 
	   // and format each one as a hexadecimal string.
	   for (int i = 0; i < data.Length; i++)
	   {
			sBuilder.Append(data[i].ToString("x2"));
	   }
	   return sBuilder.ToString();
	}
	
	/// <summary>
	/// Reads the layout setLicFile writes: a version byte (ignored), the write time in ticks, and a
	/// status byte. A file access time different from the stored time means the file was touched
	/// after it was written. Reading may itself move the access time, so on a match it is reset to
	/// the stored value to keep the next check matching.
	/// </summary>
	private int checkLicFile (FileInfo licFileInfo)
	{
		licFileInfo.Refresh();

		var now = licFileInfo.LastAccessTime;
		BinaryReader br = new BinaryReader(licFileInfo.OpenRead());

	   	var aByte = br.ReadByte();

		DateTime lastTime = DateTime.FromBinary(br.ReadInt64());
		byte wasOk=br.ReadByte();
		br.Close();

		if (!now.Equals(lastTime))
		{
			if (securityLevel>0) 
			{
				setLicFile (licFileInfo,20);
				return 20;
			}
			else
			{
				SetErrorMessage("licenseFile_corrupt");
			}
		}
		else licFileInfo.LastAccessTime = lastTime;
	   	
	   	return wasOk;
	}
   	
	/// <summary>
	/// The record is always 10 bytes, so OpenWrite without truncation fully replaces the earlier
	/// record.
	/// </summary>
	private void setLicFile(FileInfo licFileInfo, byte b)
	{
		DateTime now = DateTime.Now;
			   
		byte aByte = 2;
		BinaryWriter bw;
		// Create the file, or overwrite if the file exists.
		if (licFileInfo.Exists) {
			bw = new BinaryWriter(licFileInfo.OpenWrite());
		} else {
			bw = new BinaryWriter(licFileInfo.Create());
		}
		
		// Write data to the file.
		bw.Write(aByte); //single byte
		bw.Write(now.Ticks);
		bw.Write(b); // ok or not okay
		bw.Close();            
		licFileInfo.Refresh(); // Mono's FileInfo keeps the state it read before Create
		
		// Replaces all existing attributes.
		licFileInfo.Attributes=FileAttributes.NotContentIndexed;
		// Must be the same `now` as the stored ticks, or checkLicFile sees a mismatch.
		licFileInfo.LastAccessTime = now;
	}
	
	public RegisterResult getResult()
	{
		return ok;
	}
}
