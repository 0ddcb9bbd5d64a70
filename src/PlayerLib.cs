/*
 * Builds a standalone player executable for the loaded presentation. init fixes every path, saves
 * the scene binary and kills a running copy. The chain then runs in this order: createDataFile,
 * addSymbols2List (one frame later), createZip and p_Exited. addSymbols2List writes a list of
 * asset, material and player files. createZip runs 7z.exe on them and waits, and p_Exited joins
 * the self-extractor stub, a config block and the archive into <name>.exe beside the chosen file.
 * exit empties the temp folder afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using UnityEngine;
using Utils;
using Debug = UnityEngine.Debug;

public class PlayerLib : MonoBehaviour
{
    private bool toggle = false;

    private string filenameWithoutExt;

    private Process p;

    private string t7zArg;
    private string tzipArgs;
    private string exefile;
    private string zip7file;
    private string zipfile;
    private string binfile;
    private string listfile;
    private string datafile;
    private string splashfile;
    private string settings;
    private string prsFile;
    private string logfile;
    private string zipSrcDir;
    private string tempdir;
    private string destDir;

    private List<string> symbList = new List<string>();

    private string dataDir = ApplicationStatus.DataPath;
    private string utDataDir = Application.dataPath;

    public void init(string _filename, bool _toggle)
    {
        zipSrcDir = utDataDir + @"\zipsource\";
        // The temp folder sits inside zipsource, and exit deletes its files.
        tempdir = utDataDir + @"\zipsource\temp\";

        splashfile = utDataDir + "\\" + "playerSplash.jpg";

        settings = utDataDir + "\\" + "playerSettings.dat";


        if (!Directory.Exists(tempdir)) Directory.CreateDirectory(tempdir);
        File.Copy(utDataDir + "\\output_log.txt", tempdir + "\\output_log.txt", true);
        logfile = tempdir + "\\output_log.txt";

        prsFile = ApplicationStatus.LoadedFilename;
        toggle = _toggle;
        // This cleaned name is also the text killRunningPlayer looks for in process names.
        filenameWithoutExt = Path.GetFileNameWithoutExtension(Ba_StringUtils.clearString(_filename));


        destDir = new FileInfo(_filename).DirectoryName + "/";
		
		datafile = zipSrcDir + "data.7z";
		exefile = destDir + filenameWithoutExt + ".exe";
		zip7file = tempdir + "data.7z";
		zipfile = destDir + filenameWithoutExt + ".zip";
		listfile = tempdir + "list.txt";
		
		binfile = Ba_Save_scene.writeBin(tempdir + "presenterplayer");
		
		string options;
		options = (toggle) ? " -seml " : " ";
		
		// The "@" form makes 7-Zip read the files to add from listfile.
		t7zArg = "a -t7z \"" + Path.GetFullPath(zip7file)+ "\" @\"" + Path.GetFullPath(listfile) + "\"";
		tzipArgs = "a -tzip \"" + zipfile + "\"" + options + " -mx0 \"" + exefile + "\"";
		
		killRunningPlayer();
		
		createDataFile();
	}
 
	void createDataFile()
	{
		symbList.Clear();
	
		// -mx0 stores files without compression.
		t7zArg += " -mx0";
		
		Textout.setText("\nerstelle... " + filenameWithoutExt);
		
		// Starting from a fresh copy of the base archive keeps files from earlier builds out.
		File.Copy(datafile, zip7file,true);
		
        StartCoroutine(addSymbols2List());
		}

    public IEnumerator addSymbols2List()
    {
        // If the binary is missing, the chain stops here and no exe is built.
        if (!File.Exists(binfile))
        {
            Textout.setText("\nERROR: file not exist");
        }
        else
        {
            ValroNo.getopenFileBeh();


            foreach (string sName in Ba_Open_prs.assetBundles.Keys)
            {
                if (!symbList.Contains(name)) symbList.Add(sName);
            }

            // add all used Materials
            foreach (string matName in ColorTable.matAssets.Keys)
            {
                if (!symbList.Contains(matName))
                    symbList.Add(ApplicationStatus.DataPath + "\\Materials\\" + matName + ".unity3d");
            }
            // ------------------ for player
            symbList.Add(new FileInfo(binfile).FullName);
            symbList.Add(splashfile);
            symbList.Add(settings);
            symbList.Add(logfile);
            symbList.Add(prsFile);


            string s = "";
            foreach (string sName in symbList)
            {
                // One path per line, CRLF-separated, as the 7-Zip list file expects.
                s = s + sName + "\r\n";
            }
            File.WriteAllText(listfile, s);

            yield return 0;
            createZip();
        }
    }

	/// <summary>
	/// WaitForExit blocks the main thread until 7-Zip finishes. p_Exited is then called directly,
	/// because no handler is attached to Exited.
	/// </summary>
	void createZip()
	{
		string filename="\""+zip7file+"\"";
		
		p = new Process();
		 
		 p.EnableRaisingEvents = true;
		
		 p.StartInfo.Arguments = t7zArg;
		 
		 p.StartInfo.WorkingDirectory = Path.GetDirectoryName(Application.dataPath);
		 
		 p.StartInfo.FileName = zipSrcDir + @"7z.exe";
		 
		 try
		 {
		 p.StartInfo.CreateNoWindow = true;
		 p.StartInfo.WindowStyle=ProcessWindowStyle.Hidden;
		 p.StartInfo.UseShellExecute = false;
		 p.StartInfo.ErrorDialog = true;
		 
		 p.Start();
		 p.WaitForExit();
		 }
		 catch (Exception e)
		 {
			// On failure the temp files are removed and no exe is written.
			UnityEngine.Debug.Log("ERROR on Zip: "+e.Message);
			exit();
			return;
		 }
		 p_Exited(null,new EventArgs());
		 
	}

	void p_Exited(object sender, EventArgs e)
	{
		var tempExe = File.ReadAllBytes(zipSrcDir + "\\" +"7zS.sfx");
		
		// The self-extractor stub reads this block, unpacks the archive and runs
		// presenterplayer.exe with <name>.bin as its argument.
		string config = ";!@Install@!UTF-8!\n";
		config+="ExecuteFile=\""+"presenterplayer.exe" + "\"\n";
		config+="ExecuteParameters=\""+filenameWithoutExt+".bin"+"\"\n";
		config+=";!@InstallEnd@!";
		
		// ASCII encoding turns any non-ASCII character in the name into '?'.
		byte[] bconfig = PlayerLib.StrToByteArray(config);
		byte[] data7z = File.ReadAllBytes(zip7file);
		
		
		// The stub, config and archive must be written in this order.
		FileStream fs = File.Open(exefile, FileMode.Create); 
		                                    			
        // write everything to output .exe
        fs.Write(tempExe, 0, tempExe.Length);
        fs.Write(bconfig, 0, bconfig.Length);
        fs.Write(data7z, 0, data7z.Length);
        fs.Flush(); 
        fs.Close();
        
		if (toggle)
		{
			Console.Error.WriteLine("args: "+tzipArgs);
			// Reuses the same Process to zip the finished exe, stored uncompressed; this run is
			// not awaited.
			p.StartInfo.Arguments = tzipArgs;
			p.Start();
		}
        
		Ba_Message.show_YES_NO(Ba_TextFromCSV.getMsgText("startPlayer")).MessageReturn+=checkPlayerEXE;
	}
	
	/// <summary>
	/// Kills the first process whose name contains the presentation name, then the first
	/// "presenterplayer" process. ProcessName can throw for exited processes, hence the inner
	/// catches. If no player process is found, Kill on null throws and the outer catch logs it.
	/// </summary>
	void killRunningPlayer()
	{
		Process [] processes;
		processes = Process.GetProcesses();
		
		try
		{
			Process p = Array.Find(processes,item => {try {return  item.ProcessName.Contains( filenameWithoutExt);} catch (Exception e){return false;}});
			if (p!=null)
			{
				p.Kill();
				Array.Find(processes,item => {try {return  item.ProcessName.ToLower().Contains("presenterplayer");} catch (Exception e){Debug.Log("kill error1 "+e.Message);return false;}}).Kill();
			}
		}	
		catch (Exception e)
		{
			Debug.Log("kill error2 "+e.Message);
		}
	}
	
	/// <summary>
	/// Launches the exe only on YES and only if it exists; temp cleanup runs either way.
	/// </summary>
	void checkPlayerEXE(object sender, MsgArgs ret)
	{
		if (File.Exists(exefile) && ret.ret==MsgReturns.YES)
		{
			Process process = new Process();
			process.EnableRaisingEvents = true;
			process.StartInfo.FileName = exefile; // Absolute path to your Command Line App
			process.Start();
		}
		
		exit();
	}
	
	void startPlayer_Exited(object sender, EventArgs e)
	{
		exit();
	}
	

	
	public void exit()
	{
		Textout.clearText();
		
		if (tempdir!=null)
			foreach (string s in Directory.GetFiles(tempdir))	{try {File.Delete(s);}catch{}}
		
	}
	
	
	public static byte[] StrToByteArray(string str)
	{
		System.Text.ASCIIEncoding encoding=new System.Text.ASCIIEncoding();
		return encoding.GetBytes(str);
	}
}
