using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Utils;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test runs in a fresh AppDomain (fresh statics of the engine stand-in and the program) in its own copy of
/// player/, with HOME there (the licence file lives in the user's documents folder).
/// </summary>
public static class Harness
{
	public static readonly string Repo = FindRepo();
	static string FindRepo()
	{
		string d = AppDomain.CurrentDomain.BaseDirectory;
		while (!File.Exists(Path.Combine(d, "Presenter.sln"))) d = Path.GetDirectoryName(d.TrimEnd('/'));
		return d;
	}

	public static void Run(CrossAppDomainDelegate body)
	{
		string dir = Path.Combine(Path.GetTempPath(), "pres-" + Guid.NewGuid().ToString("N"));
		Copy(Path.Combine(Repo, "player"), dir);
		Environment.SetEnvironmentVariable("HOME", dir);
		AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
		setup.ShadowCopyFiles = "false"; // the IP helper stand-in (libiphlpapi.so) is found beside Assembly-CSharp.dll only
		AppDomain d = AppDomain.CreateDomain(dir, null, setup);
		d.SetData("dir", dir);
		d.SetData("body", body);
		try { d.DoCallBack(RunBody); }
		finally { AppDomain.Unload(d); Directory.SetCurrentDirectory(Repo); Directory.Delete(dir, true); }
	}
	// xunit's exceptions do not cross AppDomains: the failure comes back as its text
	static void RunBody()
	{
		try { ((CrossAppDomainDelegate)AppDomain.CurrentDomain.GetData("body"))(); }
		catch (Exception e) { throw new Exception(e.ToString()); }
	}
	static void Copy(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
		foreach (string s in Directory.GetDirectories(from)) Copy(s, Path.Combine(to, Path.GetFileName(s)));
	}

	/// <summary>The test's working folder (the copy of player/).</summary>
	public static string Dir { get { return (string)AppDomain.CurrentDomain.GetData("dir"); } }

	/// <summary>Starts the program as the host does and runs through the splash into level 1.</summary>
	public static void StartPlayer()
	{
		Host.Start(Dir);
		Host.Frames(150);
	}

	/// <summary>
	/// Behind the licence check: the scene as the host brings it up, then what ValroNo.Start does after a check
	/// that ended in EDITOR.
	/// </summary>
	public static ValroNo StartEditor()
	{
		StartPlayer();
		ValroNo v = ValroNo.getInstance();
		ValroNo.registerType = Ba_Register.RegisterResult.EDITOR;
		ApplicationStatus.registerType = Ba_Register.RegisterResult.EDITOR;
		UnityEngine.Object.DestroyImmediate(v.GetComponent<PlayerMenue>());
		v.menueBehaviour = v.gameObject.AddComponent<EditorMenue>();
		v.menueBehaviour.MenueSelectionEvt += (EventHandler<MsgArgs1>)Delegate.CreateDelegate(typeof(EventHandler<MsgArgs1>), v, "HandleMenueBehaviourOK");
		v.playerLibBehaviour = v.gameObject.AddComponent<PlayerLib>();
		MenueWindow_abstract.MouseOverMenue += v.HandleMouseOverMenue;
		PresEditmode.DragActive += v.HandleEditActive;
		PRES_Material.MouseValuesActive += v.HandleEditActive;
		v.menueBehaviour.setSkin(v.skin);
		Host.Frames(5);
		return v;
	}

	/// <summary>Host commands, one a line; returns what they printed.</summary>
	public static string Do(params string[] commands)
	{
		StringWriter w = new StringWriter();
		foreach (string c in commands) Host.Execute(c, w);
		return w.ToString();
	}

	public static string Log { get { return File.ReadAllText(Path.Combine(Dir, "Presenter_Data/output_log.txt")); } }
}
