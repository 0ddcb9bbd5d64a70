/*
 * Draws a browsable list of drives, folders and files inside a scroll view, and reports each
 * chosen path through the SelectionChanged event. run must be called on every GUI pass. Depending
 * on mode, it lists only the files of currentDir, or the folders and then the files of currentDir,
 * and it falls back to the drive list when currentDir is empty or unreadable. Moving between
 * drives and folders changes currentDir only on a double click, so the next GUI pass draws the new
 * folder. Files pass the filter when filePattern contains their extension.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using Utils;

public class FileSystemBrowser
{
  /// <summary>
  /// FILES_ONLY draws the file list alone, and the other two values also draw folders.
  /// DIRECTORIES_ONLY also stops file clicks from raising events and makes setCurrentDirectory
  /// announce existing folders.
  /// </summary>
  public enum modes { FILES_AND_DIRECTORIES = 0, FILES_ONLY, DIRECTORIES_ONLY };

  public Texture2D fileTexture;
  private Texture2D dirTexture;
  private Texture2D dirUpTexture;
  private Texture2D driveTexture;
  private Texture2D dirTexture_special;
  public GUIStyle fileStyle = new GUIStyle();
  public GUIStyle dirStyle = new GUIStyle();

  public GUISkin skin;
  /// <summary>
  /// An empty string makes run show the drive list instead of a folder.
  /// </summary>
  public string currentDir = Application.dataPath;
  public string filePattern = "*.*";
  /// <summary>
  /// When set, the up button cuts the last backslash segment off currentDir instead of moving to
  /// the parent folder's full path.
  /// </summary>
  public bool relativePathsOnly = false;

  private string currdrive = "";
  private Vector2 scrollPosition = Vector2.zero;
  public string okButtonText = "OK";
  public modes mode = modes.FILES_AND_DIRECTORIES;

  public FileSystemBrowser()
  {
    fileTexture = new Texture2D(4, 4);
    dirTexture = Resources.Load("Icons/folder") as Texture2D;
    dirTexture_special = Resources.Load("Icons/folder_special") as Texture2D;
    dirUpTexture = Resources.Load("Icons/folder_up") as Texture2D;
    driveTexture = Resources.Load("Icons/drive") as Texture2D;
  }

  /// <summary>
  /// Opens and closes its own vertical group and scroll view, so the GUILayout begin/end calls stay
  /// balanced for the caller. customStyles[0] of the skin styles folder and drive buttons, and
  /// customStyles[1] styles file buttons.
  /// </summary>
  public void run(GUISkin _skin, float height, float width)
  {
    skin = _skin;
    GUILayout.BeginVertical();
    scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUILayout.Width(width), GUILayout.Height(height));

    switch (mode)
    {
      case modes.FILES_ONLY:
        FileBrowser(currentDir);
        break;

      default:
        // Reached by both FILES_AND_DIRECTORIES and DIRECTORIES_ONLY.
        if (currentDir != "")
          DirectoryBrowser();
        else
          DriveBrowser();
        break;
    }
    GUILayout.EndScrollView();
    GUILayout.EndVertical();
  }

  /// <summary>
  /// A double click on a drive sets currentDir to that drive's root, and the next pass browses it.
  /// </summary>
  private void DriveBrowser()
  {
    string[] drives = Directory.GetLogicalDrives();

    for (int i = 0; i < drives.Length; i++)
    {
      string drive = drives[i];
      GUIContent label = new GUIContent("Drive " + drive, driveTexture);
      if (GUILayout.Button(label, skin.customStyles[0]))
      {
        if (InputHelper.isDblClick())
        {
          currentDir = drive;
        }
      }
    }
  }

  /// <summary>
  /// Returns false when it drew the drive list instead of the folder or moved up past a root, and
  /// true when the folder's contents were drawn.
  /// </summary>
  private bool DirectoryBrowser()
  {
    // emergency exit
    try
    {
      // Walks up one backslash-separated level at a time until an existing folder is found, e.g.
      // "C:\a\b\gone" becomes "C:\a\b". It stops before the first backslash and at a drive root,
      // which keeps its backslash ("C:\gone" becomes "C:\", not the drive's current folder "C:").
      while (!Directory.Exists(Path.GetFullPath(currentDir)) && currentDir.LastIndexOf("\\") > 0 && !currentDir.EndsWith(":\\")) // full path: Mono maps backslashes of relative paths only when opening
      {
        currentDir = currentDir.Remove(currentDir.LastIndexOf("\\"));
        if (currentDir.EndsWith(":"))
          currentDir += "\\";
        setCurrentDirectory(currentDir);
      }
      // Create a DirectoryInfo of the directory name specified
      DirectoryInfo dir = new DirectoryInfo(currentDir);

      // Listing a missing or unreadable folder throws here, which lands in the catch below and
      // shows the drive list with a notice.
      System.IO.DirectoryInfo[] dirs = dir.GetDirectories();

      if (!Directory.Exists(Path.GetFullPath(currentDir)) || currentDir == "" || currentDir == null)
      {
        DriveBrowser();
        return false;
      }
    }
    catch (Exception)
    {
      GUILayout.Label(currentDir + " not accessible", skin.customStyles[0]);
      GUILayout.Space(5);
      DriveBrowser();
      return false;
    }

    // Create a DirectoryInfo of the directory name specified
    DirectoryInfo dirInfo = new DirectoryInfo(currentDir);

    GUILayout.BeginVertical();
    string dirName = currentDir;
    int m = currentDir.LastIndexOf("\\");
    GUIContent upDir = new GUIContent(dirName);
    // The header keeps the last segment with its leading backslash, e.g. "C:\a\b" shows "\b". A
    // path with no backslash, or one only at index 0, is shown whole.
    if (m > 0)
      dirName = dirName.Remove(0, m);
    upDir = new GUIContent(dirName, dirUpTexture);
    if (GUILayout.Button(upDir, skin.customStyles[0]))
    {
      if (InputHelper.isDblClick())
      {
        if (relativePathsOnly)
        {
          // Example: "scenes\sub" becomes "scenes", while "scenes" stays unchanged.
          if (currentDir.Contains("\\"))
            currentDir = currentDir.Remove(currentDir.LastIndexOf("\\"));
        }
        else if (dirInfo.Parent != null)
          currentDir = dirInfo.Parent.FullName;
        else
        {
          // At a root, Parent is null: clearing currentDir brings up the drive list on the next
          // pass. The vertical group is closed before returning so the layout stays balanced.
          currentDir = "";
          GUILayout.EndVertical();
          return false;
        }
        _invoke(currentDir);
      }
    }
    GUILayout.Space(5);

    // loop thru all directories and add buttons
    foreach (DirectoryInfo dir in dirInfo.GetDirectories())
    {
      if (!Directory.Exists(dir.FullName))
        continue;

      string dirName_ = dir.Name;
      if (GUILayout.Button(new GUIContent(dirName_, dirTexture), skin.customStyles[0]))
      {
        if (InputHelper.isDblClick())
        {
          // currentDir grows by appending the name, so a relative path stays relative, while the
          // event receives the full path.
          currentDir = currentDir + "\\" + dirName_;
          _invoke(dir.FullName);
        }
      }
    }
    GUILayout.Space(5);
    GUILayout.EndVertical();


    // draw files
    if (currentDir != null)
      FileBrowser(currentDir);
    return true;
  }

  /// <summary>
  /// A single click on a file raises SelectionChanged with its full path, unless mode is
  /// DIRECTORIES_ONLY.
  /// </summary>
  private void FileBrowser(String location)
  {
    // Create a DirectoryInfo of the directory name specified
    DirectoryInfo dirInfo = new DirectoryInfo(location);

    GUILayout.BeginVertical();
    string dirName = currentDir;

    // loop thru all files and add buttons
    foreach (FileInfo file in dirInfo.GetFiles("*.*"))
    {
      // This is a substring test on lowercase text, e.g. with ".png,.jpg" the file "a.PNG" passes
      // and "a.bmp" does not. A file without an extension has an empty Extension, which every
      // pattern contains.
      if (!filePattern.ToLower().Contains(file.Extension.ToLower()))
        continue;

      string filename = Path.GetFileNameWithoutExtension(file.Name);
      if (GUILayout.Button(filename, skin.customStyles[1]))
      {
        if (!mode.Equals(modes.DIRECTORIES_ONLY))
        {
          _invoke(file.FullName);
        }
      }
    }
    GUILayout.EndVertical();
  }

  public event EventHandler<MsgArgs1> SelectionChanged;

  private void _invoke(string _path)
  {
    if (SelectionChanged != null)
      SelectionChanged(this, new MsgArgs1(_path));
  }

  /// <summary>
  /// In DIRECTORIES_ONLY mode, jumping to an existing folder also raises SelectionChanged, so the
  /// selection follows navigation.
  /// </summary>
  internal void setCurrentDirectory(string p)
  {
    currentDir = p;
    if (mode.Equals(modes.DIRECTORIES_ONLY) && Directory.Exists(p))
      _invoke(p);
  }
}
