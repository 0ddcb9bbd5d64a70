/*
 * Implements one file dialog window that serves several purposes, such as opening, saving,
 * exporting and picking texture folders, each set by one row of a persisted settings table. run
 * loads that row's folder, name and extension, points the embedded FileSystemBrowser at them and
 * subscribes to its selections. OpenFileWindow then draws the recent files, the browser, a name
 * field and buttons on every GUI pass. setOK validates the choice, possibly through a message box
 * that calls back into it, writes the choice into the table, saves the settings, raises OK and
 * closes. While a question is open, isBlocked stops further confirms.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;
using System.Linq.Expressions;
using System.Collections;
using UnityEngine;

using Utils;

public class FilesMenue : MenueWindow_abstract
{
  public GUIStyle fileStyle = new GUIStyle();
  public GUIStyle dirStyle = new GUIStyle();
  public Texture2D fileTexture;
  public Texture2D dirTexture;
  public Texture2D dirTexture_special;
  internal string path;
  internal string fullpath;
  internal string ext;
  internal FileSystemBrowser filebrowser;
  /// <summary>
  /// Holds the same array as settings.settingsTable, so writes through it are what getSettings
  /// hands back when the settings are saved.
  /// </summary>
  internal object[][] modesTable;
  public FileMenueSettings settings;

  /// <summary>
  /// Raised with MsgArgs1(mode, folder, name plus extension, toggle) on a confirm, and again with
  /// null arguments from close.
  /// </summary>
  public event EventHandler<MsgArgs1> OK;

  internal void Start()
  {
    base.Start();
    winID = 2;

    if (fileTexture == null)
      fileTexture = new Texture2D(4, 4);
    if (dirTexture == null)
      dirTexture = Resources.Load("Icons/folder") as Texture2D;
    if (dirTexture_special == null)
      dirTexture_special = Resources.Load("Icons/folder_special") as Texture2D;
    filebrowser = new FileSystemBrowser();
    // Loads the saved dialog state from menueSettings.dat in the application data folder.
    settings = new FileMenueSettings(Application.dataPath + "/menueSettings.dat");
    modesTable = settings.settingsTable;
  }

  /// <summary>
  /// Handles a path from the browser or from the recent list. ext changes only when the path has an
  /// extension, so picking a folder keeps the previous extension. Example: "C:\s\a.prs" gives path
  /// "C:\s", name "a" and ext ".prs", while a folder "C:\s\tex" gives path "C:\s\tex" and name
  /// "tex". A double click confirms at once.
  /// </summary>
  internal void HandleFilebrowserSelectionChanged(object sender, MsgArgs1 e)
  {
    fullpath = (string)e.ret[0];
    if (Path.HasExtension(fullpath))
    {
      stringToEdit = Path.GetFileNameWithoutExtension(fullpath);
      ext = Path.GetExtension(fullpath);
    }
    else
      stringToEdit = Path.GetFileNameWithoutExtension(fullpath);
    path = Path.HasExtension(fullpath) ? Path.GetDirectoryName(fullpath) : Path.GetFullPath(fullpath);

    if (InputHelper.isDblClick())
      setOK();
  }

  internal override void close()
  {
    // setFileBrowser keeps a single subscription, which this removes.
    filebrowser.SelectionChanged -= HandleFilebrowserSelectionChanged;
    if (OK != null)
      OK(this, null);
    base.close();
  }

  /// <summary>
  /// Holds the mode the browser was last set up for. The initial -1 matches no mode, so the first
  /// draw always sets up the browser.
  /// </summary>
  internal int lastMode = -1;
  internal bool isBlocked = false;
  internal string stringToEdit = "";
  /// <summary>
  /// With the title "_silentMode_", it confirms the stored choice and toggle for the mode without
  /// showing the window. Otherwise it opens the window, and the base title is replaced by the
  /// localized "_loadedFile" text.
  /// </summary>
  internal void run(bool show, int mode, string _titel)
  {
    path = modesTable[mode][(int)FileMenueSettings.feature.path] as string;
    stringToEdit = Path.GetFileNameWithoutExtension(modesTable[mode][(int)FileMenueSettings.feature.filename] as string);
    ext = modesTable[mode][(int)FileMenueSettings.feature.extension] as string;
    this.mode = mode;
    if (_titel == "_silentMode_")
    {
      if (modesTable[mode][(int)FileMenueSettings.feature.toggle] != null)
        toggle = (bool)modesTable[mode][(int)FileMenueSettings.feature.toggle];
      lastMode = mode;
      setOK();
      return;
    }
    run(show, _titel);
    setMenuetitle(Ba_TextFromCSV.getMsgText("_loadedFile"));
    setFileBrowser();
  }

  internal override void OpenFileWindow()
  {
    // The browser is not reset while a confirmation message is pending.
    if (!isBlocked && mode != lastMode)
    {
      setFileBrowser();
      lastMode = mode;
    }

    // Modes from textures onward pick folders, so file names are dimmed to 0.4 alpha and the
    // browser is drawn shorter (200 instead of 260).
    if (mode >= (int)FileMenueSettings.setting.textures)
      skin.customStyles[1].normal.textColor = new Color(1.0f, 1.0f, 1.0f, 0.4f);
    else
      skin.customStyles[1].normal.textColor = new Color(1.0f, 1.0f, 1.0f, 0.8f);

    GUIContent label = new GUIContent(dirTexture_special);
    // Recent files appear only in the open mode (index 0).
    if (mode == 0)
    {
      showRecOF = GUILayout.Toggle(showRecOF, Ba_TextFromCSV.getMsgText("recentlyFiles"), skin.box, GUILayout.Width(207));
      if (showRecOF)
      {
        ArrayList recFiles = settings.getRecentlyOpenFiles();
        foreach (string s in recFiles)
          if (GUILayout.Button(Path.GetFileNameWithoutExtension(s), skin.customStyles[0]))
          {
            HandleFilebrowserSelectionChanged(null, new MsgArgs1(s));
            // A double click here can reach setOK, which reorders the recent list, so the loop
            // stops rather than keep enumerating a changed list.
            break;
          }

        GUILayout.Space(5);
        GUILayout.Box("", GUILayout.Width(207), GUILayout.Height(1.5f));
      }
      GUILayout.Space(5);
    }

    if (fullpath != "")
    {
      if (mode >= (int)FileMenueSettings.setting.textures)
        filebrowser.run(skin, 200, 240);
      else
        filebrowser.run(skin, 260, 240);
      GUILayout.BeginVertical();
      stringToEdit = GUILayout.TextField(stringToEdit);
      GUILayout.BeginHorizontal();
      if (GUILayout.Button(Ba_TextFromCSV.getMsgText((string)modesTable[mode][(int)FileMenueSettings.feature.buttonText])))
        setOK();
      if (GUILayout.Button(Ba_TextFromCSV.getMsgText("cancel")))
        close();
      GUILayout.EndHorizontal();

      // A row with a null toggle gets no checkbox. Otherwise the localized toggleText labels it.
      string s1 = modesTable[mode][(int)FileMenueSettings.feature.toggle] != null ? Ba_TextFromCSV.getMsgText((string)modesTable[mode][(int)FileMenueSettings.feature.toggleText]) : "";
      if (s1.Length > 0)
        toggle = GUILayout.Toggle(toggle, s1);
    }
    GUILayout.EndVertical();
  }

  private void setFileBrowser()
  {
    filebrowser.setCurrentDirectory(modesTable[mode][(int)FileMenueSettings.feature.path] as string);
    filebrowser.filePattern = modesTable[mode][(int)FileMenueSettings.feature.extension] as string;
    filebrowser.mode = mode >= (int)FileMenueSettings.setting.textures ? FileSystemBrowser.modes.DIRECTORIES_ONLY : FileSystemBrowser.modes.FILES_AND_DIRECTORIES;
    // Removing the handler before adding it keeps exactly one subscription, however often this
    // runs.
    filebrowser.SelectionChanged -= HandleFilebrowserSelectionChanged;
    filebrowser.SelectionChanged += new EventHandler<MsgArgs1>(HandleFilebrowserSelectionChanged);
  }

  /// <summary>
  /// The expanded state of the recent files list is static, so every instance shares it.
  /// </summary>
  internal static bool showRecOF = false;
  internal bool toggle;
  internal int mode;
  /// <summary>
  /// Set after a positive answer, so the repeated setOK skips the check once and clears the flag.
  /// </summary>
  private bool ignoreCheckFile = false;

  /// <summary>
  /// Returns early while a question is pending, or when checkFile has just opened one. The message
  /// handler calls back here after a positive answer.
  /// </summary>
  private void setOK()
  {
    if (isBlocked)
      return;
    switch (mode)
    {
      case (int)FileMenueSettings.setting.save:
        if (!checkFile("saveAs"))
          return;
        // setRecentlyOpenFile ignores paths that do not exist yet, so a first save under a new
        // name is not listed. The saved name also becomes the default name in the open, player,
        // screenshot, pano and exportStyle rows.
        settings.setRecentlyOpenFile(Path.GetFullPath(path + "/" + stringToEdit + ext));
        modesTable[(int)FileMenueSettings.setting.open][(int)FileMenueSettings.feature.filename] = stringToEdit;
        modesTable[(int)FileMenueSettings.setting.player][(int)FileMenueSettings.feature.filename] = stringToEdit;
        modesTable[(int)FileMenueSettings.setting.screenshot][(int)FileMenueSettings.feature.filename] = stringToEdit;
        modesTable[(int)FileMenueSettings.setting.pano][(int)FileMenueSettings.feature.filename] = stringToEdit;
        modesTable[(int)FileMenueSettings.setting.exportStyle][(int)FileMenueSettings.feature.filename] = stringToEdit;
        break;
      case (int)FileMenueSettings.setting.open:
        if (!checkFile("open"))
          return;
        settings.setRecentlyOpenFile(Path.GetFullPath(path + "/" + stringToEdit + ext));
        // After an open, the save row also takes the opened file's folder, so the next save goes
        // to the same folder.
        modesTable[(int)FileMenueSettings.setting.save][(int)FileMenueSettings.feature.filename] = stringToEdit;
        modesTable[(int)FileMenueSettings.setting.save][(int)FileMenueSettings.feature.path] = path;
        modesTable[(int)FileMenueSettings.setting.player][(int)FileMenueSettings.feature.filename] = stringToEdit;
        modesTable[(int)FileMenueSettings.setting.screenshot][(int)FileMenueSettings.feature.filename] = stringToEdit;
        modesTable[(int)FileMenueSettings.setting.exportStyle][(int)FileMenueSettings.feature.filename] = stringToEdit;
        modesTable[(int)FileMenueSettings.setting.pano][(int)FileMenueSettings.feature.filename] = stringToEdit;
        break;
    }
    // The current row always stores the final name, folder and toggle before saving.
    modesTable[mode][(int)FileMenueSettings.feature.filename] = stringToEdit;
    modesTable[mode][(int)FileMenueSettings.feature.path] = path;
    modesTable[mode][(int)FileMenueSettings.feature.toggle] = toggle;
    settings.Save();

    if (OK != null)
      OK(this, new MsgArgs1(mode, path, stringToEdit + ext, toggle));
    close();
  }

  /// <summary>
  /// Sets isBlocked, then clears it when no question is needed. A return of true means go on now.
  /// When a message box opens, isBlocked stays set until its handler answers.
  /// </summary>
  private bool checkFile(string s)
  {
    if (ignoreCheckFile)
    {
      ignoreCheckFile = false;
      return true;
    }
    string msg = "";
    isBlocked = true;
    switch (s)
    {
      case "open":
        if (!File.Exists(path + "/" + stringToEdit + ext))
        {
          msg = Ba_TextFromCSV.getMsgText("msg_fileNotExist") + " " + stringToEdit + ext;
          Ba_Message.show_OK(msg).MessageReturn += HandleMessageReturn;
        }
        else
        {
          if (!ApplicationStatus.isSaved)
          {
            msg = Ba_TextFromCSV.getMsgText("msg_saveChanged");
            Ba_Message.show_YES_NO(msg).MessageReturn += HandleMessageReturn_save;
          }
          else
            isBlocked = false;
        }
        break;
      case "saveAs":
        if (File.Exists(path + "/" + stringToEdit + ext))
        {
          msg = Ba_TextFromCSV.getMsgText("msg_fileOverride") + " " + stringToEdit + ext;
          Ba_Message.show_YES_NO(msg).MessageReturn += HandleMessageReturn;
        }
        else
          isBlocked = false;
        break;
      default:
        break;
    }
    return !isBlocked;
  }

  /// <summary>
  /// CANCEL unblocks and closes, NO and OK only unblock, and YES, such as allowing an overwrite,
  /// runs setOK again past the check.
  /// </summary>
  internal void HandleMessageReturn(object sender, MsgArgs e)
  {
    if (e.ret == MsgReturns.CANCEL)
    {
      isBlocked = false;
      close();
    }
    else if (e.ret == MsgReturns.NO || e.ret == MsgReturns.OK)
      isBlocked = false;
    else if (e.ret == MsgReturns.YES)
    {
      isBlocked = false;
      ignoreCheckFile = true;
      setOK();
    }
  }

  /// <summary>
  /// YES saves the current scene before continuing the open, and NO continues without saving. Both
  /// repeat setOK past the check.
  /// </summary>
  internal void HandleMessageReturn_save(object sender, MsgArgs e)
  {
    if (e.ret == MsgReturns.CANCEL)
    {
      isBlocked = false;
      close();
    }
    else if (e.ret == MsgReturns.YES)
    {
      Ba_Save_scene.save();
      isBlocked = false;
      ignoreCheckFile = true;
      setOK();
    }
    else if (e.ret == MsgReturns.NO)
    {
      isBlocked = false;
      ignoreCheckFile = true;
      setOK();
    }
  }

  /// <summary>
  /// Example: path "scenes" and name "a" give "scenes\a.prs".
  /// </summary>
  internal string getLastOpen()
  {
    return (string)modesTable[(int)FileMenueSettings.setting.open][(int)FileMenueSettings.feature.path] + "\\" + (string)modesTable[(int)FileMenueSettings.setting.open][(int)FileMenueSettings.feature.filename] + ".prs";
  }

  /// <summary>
  /// Rows are indexed by setting and columns by feature. The last row keeps the recent files list
  /// in column 1, the feature.toggle index.
  /// </summary>
  public class FileMenueSettings : Ba_Settings
  {
    internal enum setting { open, save, player, screenshot, importStyle, exportStyle, pano, textures, images, geometrie, recentlyOpenFiles };
    internal enum feature { buttonText, toggle, toggleText, extension, path, filename };

    /// <summary>
    /// A row's columns follow feature: button text key, toggle value (null means no checkbox),
    /// toggle text key, extension list, folder and default name.
    /// </summary>
    public object[][] settingsTable = new object[][]
      {
        new object[]{"open", null, "", ".prs", "scenes", ""},                                                   //open
        new object[]{"save", null, "", ".prs", "scenes", "newProject"},                                         //save
        new object[]{"player", false, "email", ".exe", "OUTPUT/player", "newPlayer"},                          //player
        new object[]{"screenshot", true, "open", ".png", "OUTPUT/screenshots", "image"},                        //screenshot
        new object[]{"importStyle", null, "", ".bin", "OUTPUT/styles", ""},                                     //import Style
        new object[]{"exportStyle", null, "", ".bin", "OUTPUT/styles", "newStyle"},                             //export Style
        new object[]{"pano", true, "open", ".png", "OUTPUT/panos", "newPano"},                                 //pano
        new object[]{"show", false, "subDir", ".png,.jpg", ApplicationStatus.userPaths[0], "textures"},        //textures
        new object[]{"show", false, "subDir", ".png,.jpg", ApplicationStatus.userPaths[1], "images"},           //images
        new object[]{"show", null, "", ".unity3d", ApplicationStatus.userPaths[4], "geometrie"},                // geometrie
        new object[]{"recentlyOpenFiles", recentlyOpenFiles},                                                   //recentlyOpenFiles
      };

    public FileMenueSettings()
    {
    }

    public FileMenueSettings(string _filename)
      : base(_filename, VERSION)
    {
    }

    protected static int VERSION = 31;
    /// <summary>
    /// Holds up to five entries, despite the initial capacity of 4.
    /// </summary>
    private static ArrayList recentlyOpenFiles = new ArrayList(4);

    /// <summary>
    /// Moves or inserts the path to the front. Example: [a, b] with b added becomes [b, a]; a sixth
    /// distinct path drops the oldest.
    /// </summary>
    public void setRecentlyOpenFile(string s)
    {
      if (s == null || s.Trim() == "" || !File.Exists(s))
        return;
      if (recentlyOpenFiles.Contains(s))
        recentlyOpenFiles.RemoveAt(recentlyOpenFiles.LastIndexOf(s));
      recentlyOpenFiles.Insert(0, s);
      if (recentlyOpenFiles.Count > 5)
        recentlyOpenFiles.RemoveAt(recentlyOpenFiles.Count - 1);
    }

    public ArrayList getRecentlyOpenFiles()
    {
      return recentlyOpenFiles;
    }

    protected override System.Object getSettings()
    {
      return settingsTable;
    }

    protected override void setSettings(object o)
    {
      settingsTable = (object[][])o;
      // After loading, the static recent list is replaced by the one read from the last row, so
      // later edits go to the loaded list.
      recentlyOpenFiles = (ArrayList)settingsTable[settingsTable.Length - 1][(int)feature.toggle];
    }
  }
}
