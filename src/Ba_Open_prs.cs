/*
 * Reads a semicolon-separated placement file, groups its rows by name and id into float arrays,
 * and turns each group into a presenter object built from an asset bundle chosen by the group's
 * name. The public openFile clears the previous load's objects, bundles, materials and textures,
 * the private openFile parses rows into the static sorted groups, and the loadSymbols coroutine
 * instantiates objects and, when a companion ".bin" file applies, replays its settings, textures
 * and materials. loadERROR counts down from 4 to 0 as these stages finish. A polling coroutine
 * watches the loaded file's write time and re-parses it on change, updating existing objects
 * instead of rebuilding them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Utils;

public class Ba_Open_prs : MonoBehaviour, IOpenFile
{
    /// <summary>
    /// Textures whose lowercased name starts with this prefix survive the cleanup in openFile; the
    /// prefix has no letters, so lowercasing does not affect the match.
    /// </summary>
    public const string doNotDeletePrefix = "$$_";

    /// <summary>
    /// Keyed by group key ("name&amp;id&amp;"); Start creates this list and the bundle cache, so it
    /// must run before any open call.
    /// </summary>
    private static SortedList<string, APresenterSymbolObject> presenterObjectList;
    /// <summary>
    /// Groups from the latest text-file parse, ordered by PO_compare1; openBin builds its own
    /// dictionary and does not replace this one.
    /// </summary>
    private static SortedDictionary<string, float[][]> sdic;
    /// <summary>
    /// Cached by symbol path, so keys sharing a symbol file download it once.
    /// </summary>
    public static SortedDictionary<string, AssetBundle> assetBundles;

    public static SortedDictionary<string, float[][]> getObjectsList()
    {
        return sdic;
    }

    void Start()
    {
        presenterObjectList = new SortedList<string, APresenterSymbolObject>();
        assetBundles = new SortedDictionary<string, AssetBundle>();
    }

    private int loadERROR = 0;
    /// <summary>
    /// Invariant culture keeps "1.5" parsing as one and a half whatever the system locale.
    /// </summary>
    public IFormatProvider nfi = CultureInfo.InvariantCulture;
    public string currentOpenFilename = "";
    /// <summary>
    /// Filled by setBinStream and closed and cleared by updateSymboleProps; a non-null value lets
    /// updateSymboleProps skip a second download.
    /// </summary>
    private MemoryStream binStream = null;

    /// <summary>
    /// Puts a digit in front of known prefixes (SC 0, Z_ 1, ME 2, G_ 3, M_ 4, SO containing TZFL 5)
    /// and then compares case-insensitively, so "SC_A" compares as "0SC_A" and lands before "Z_B"
    /// as "1Z_B"; reverse swaps the operands.
    /// </summary>
    public class PO_compare1 : IComparer<string>
    {
        private bool reverse = false;

        public PO_compare1() { }
        public PO_compare1(bool reverse)
        {
            this.reverse = reverse;
        }
        
        int IComparer<string>.Compare(string a, string b)
        {
            // Only the local copies change; the keys stored in the dictionary stay as they are.
            prepareStr(ref a);
            prepareStr(ref b);

            if (!reverse)
                return ((new CaseInsensitiveComparer()).Compare(a, b));
            else
                return ((new CaseInsensitiveComparer()).Compare(b, a));
        }

        private void prepareStr(ref string s)
        {
            // Strings of two characters or fewer are only logged and left unprefixed; "SO" strings
            // without TZFL also stay unprefixed.
            if (s.Length > 2)
                switch (s.Substring(0, 2))
                {
                    case "SC": s = "0" + s; break;
                    case "Z_": s = "1" + s; break;
                    case "ME": s = "2" + s; break;
                    case "G_": s = "3" + s; break;
                    case "M_": s = "4" + s; break;
                    case "SO":
                        if (s.Contains("TZFL"))
                            s = "5" + s;
                        break;
                }
            else
                UnityEngine.Debug.Log("string in PO_compare <2 " + s);
        }
    }

    /// <summary>
    /// Limits BinaryFormatter to string, string[] and float arrays up to three dimensions, the
    /// types openBin reads; any other type name in the stream throws SerializationException and
    /// stops the read.
    /// </summary>
    private sealed class BinArrayBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(string).FullName || typeName == typeof(string[]).FullName
                || typeName == typeof(float[]).FullName || typeName == typeof(float[][]).FullName
                || typeName == typeof(float[][][]).FullName)
                return Type.GetType(typeName);
            throw new SerializationException("unexpected type in bin file: " + typeName);
        }
    }

    /// <summary>
    /// After half a second, if parsing has finished (error code 1 or 0), it reopens the file every
    /// 1.1 seconds until its last write time differs; otherwise it waits two seconds. Either way it
    /// starts a fresh copy of itself and reloads through updateFile.
    /// </summary>
    private IEnumerator checkUpdate()
    {
        yield return new WaitForSeconds(0.5f);
        if (getErrorCode() <= 1)
        {
            FileInfo file = new FileInfo(currentOpenFilename);
            DateTime lastWrite = file.LastWriteTime;
            do
            {
                try
                {
                    // A fresh FileInfo is taken only when the file opens; if opening throws, the
                    // exception is swallowed and the old timestamp keeps the loop going.
                    File.OpenRead(currentOpenFilename).Close();
                    file = new FileInfo(currentOpenFilename);
                }
                catch (Exception) { }
                yield return new WaitForSeconds(1.1f);
            }
            while (lastWrite == file.LastWriteTime);
        }
        else
            yield return new WaitForSeconds(2f);

        // Started by name so StopCoroutine("checkUpdate") can end it; restarting before updateFile
        // keeps the watch alive even if the reload throws.
        StartCoroutine("checkUpdate");
        updateFile();
    }

    /// <summary>
    /// On the text-file path 4 means the file was missing, 3 unreadable, 2 stopped while parsing, 1
    /// parsed with symbols still loading, 0 fully loaded.
    /// </summary>
    public int getErrorCode() { return loadERROR; }

    /// <summary>
    /// Everything from the previous load is cleared first because the private openFile only builds
    /// objects for keys missing from presenterObjectList.
    /// </summary>
    public void openFile(string filename)
    {
        // Destroy all presenter objects
        foreach (APresenterSymbolObject pso in presenterObjectList.Values) pso.destroyPO();
        presenterObjectList.Clear();
        
        //destroy bundles
        foreach (AssetBundle b in assetBundles.Values)
            b.Unload(true);
        // Unload(true) above also destroys objects loaded from each bundle, and the empty cache
        // forces fresh downloads.
        assetBundles.Clear();

        //delete presenter Materials
        UnityEngine.Object[] mq = UnityEngine.Object.FindSceneObjectsOfType(typeof(Material));
        Debug.Log("-----Material-------------------- " +mq.Length);
        for (int i = 0; i < mq.Length; i++)
        {
            Material m = (Material)mq[i];
            // Only materials whose shader name contains "presenter" in any case are destroyed.
            if (m.shader.name.ToLower().Contains("presenter"))
                Destroy(m, 0);
        }

        // Destroy Textures
        mq = UnityEngine.Object.FindSceneObjectsOfType(typeof(Texture2D));
        Debug.Log("-----Texture2D-------------------- " + mq.Length);
        for (int i = 0; i < mq.Length; i++)
        {
            Texture2D m = (Texture2D)mq[i];
            // Every other Texture2D in the scene is destroyed.
            if (!m.name.ToLower().StartsWith(doNotDeletePrefix))
                Destroy(m, 0);
        }
        // Destroy RenderTextures
        mq = UnityEngine.Object.FindSceneObjectsOfType(typeof(RenderTexture));
        Debug.Log("-----RenderTexture-------------------- " + mq.Length);
        for (int i = 0; i < mq.Length; i++)
        {
            RenderTexture m = (RenderTexture)mq[i];
            // Render textures are all destroyed, with no exception by name.
            Destroy(m, 0);
        }

        
        ValroNo.reset();
        GC.Collect();
        ApplicationStatus.LoadedFilename = filename;
        // isUpdate false: every parsed key is new, so each object is built from scratch.
        openFile(filename, false);

        startCheckUpdate(filename);
    }

    public void startCheckUpdate(string filename)
    {
        currentOpenFilename = filename; // not lowercased: Mono finds files by their exact name
        // Stopping first keeps at most one watcher running, since both calls name the same
        // coroutine.
        StopCoroutine("checkUpdate");
        StartCoroutine("checkUpdate");
    }

    public void updateFile()
    {
        // isUpdate true makes keys that already exist receive their new rows through updateMeshes.
        openFile(currentOpenFilename, true);
    }

    /// <summary>
    /// Each usable row has at least 18 semicolon fields: field 0 is the name, fields 1 to 17 are
    /// numbers with a point as decimal separator.
    /// </summary>
    private void openFile(string filename, bool isUpdate)
    {
        // Keeps the load coroutines running without window focus; loadSymbols switches this off
        // when it ends.
        Application.runInBackground = true;
        loadERROR = 4;
        if (!File.Exists(filename))
            return;
        loadERROR--;

        UnityEngine.Debug.Log("openFile " + Time.timeSinceLevelLoad);

        Textout.setMode(Textout.Modes.TEXTONLY);
        Textout.setText("\nimport " + filename + "...\n");

        string[] lines = new string[0];
        try
        {
            lines = File.ReadAllLines(filename);
        }
        catch
        {
            return;
        }
        loadERROR--;

        Dictionary<string, ArrayList> list = new Dictionary<string, ArrayList>();

        sdic = new SortedDictionary<string, float[][]>(new PO_compare1());
        bool ts = false;
        int indie_id = 0;
        foreach (string line in lines)
        {
            // A doubled minus is reduced to one, so "--2.5" parses as -2.5.
            string[] l = line.Replace("--", "-").Split(';');
            // Blank lines and rows with fewer than 18 fields are skipped.
            if (l.Length < 18) continue;
            // Short rows get null slots at 18 and 19 and longer rows are cut to 20; only indexes 0
            // to 17 are read later.
            Array.Resize(ref l, 20);

            if (l[0].StartsWith("SP_SIL") || l[0].StartsWith("SP_BB"))
            {
                l[16] = "0.00";
            }
            else if (l[0].EndsWith("_INDIE"))
            {
                // Each _INDIE row gets the running counter as id, so every such row forms its own
                // group; the third one read gets key "name&2&".
                l[17] = indie_id.ToString();
                indie_id++;
            }
            else
                if (l[0].StartsWith("Z_"))
                {
                    // For Z_ rows other than Z_MT, ids 7, 41 and any negative id fold into 248, so
                    // "Z_X" rows with ids 41 and 7 share key "Z_X&248&".
                    if ((l[17] == "7" || l[17] == "41" || l[17].StartsWith("-")) && !l[0].StartsWith("Z_MT"))
                        l[17] = "248";
                }
            // "G_Tree" with id 12 becomes "G_Tree&12&"; getSymbolPath later uses the part before
            // the first '&'.
            string name = l[0] + "&" + l[17] + "&";

            // A single TER_ key is enough to hide the Ground renderer.
            if (name.StartsWith("TER_")) ts = true;

            // Rows with the same key keep their file order within the group.
            if (!list.ContainsKey(name))
            {
                ArrayList arrl = new ArrayList();
                arrl.Add(l);
                list.Add(name, arrl);
            }
            else
            {
                list[name].Add(l);
            }
        }

        GameObject.Find("Ground").renderer.enabled = !ts;

        foreach (KeyValuePair<string, ArrayList> lItem in list)
        {
            ArrayList l = lItem.Value;
            l.TrimToSize();
            // Fields 10 to 17 go to indexes 0 to 7 and fields 1 to 9 to indexes 9 to 17; index 8
            // stays 0.
            float[][] values = new float[l.Count][];
            int i = 0;
            foreach (string[] a in l)
            {
                values[i] = new float[18];
                // float.Parse throws on an empty or non-numeric field, ending the parse with the
                // error code left at 2.
                values[i][9] = float.Parse(a[1], nfi);
                values[i][10] = float.Parse(a[2], nfi);
                values[i][11] = float.Parse(a[3], nfi);

                values[i][12] = float.Parse(a[4], nfi);
                values[i][13] = float.Parse(a[5], nfi);
                values[i][14] = float.Parse(a[6], nfi);

                values[i][15] = float.Parse(a[7], nfi);
                values[i][16] = float.Parse(a[8], nfi);
                values[i][17] = float.Parse(a[9], nfi);

                values[i][0] = float.Parse(a[10], nfi);
                values[i][1] = float.Parse(a[11], nfi);
                values[i][2] = float.Parse(a[12], nfi);

                values[i][3] = float.Parse(a[13], nfi); //yaw
                values[i][4] = float.Parse(a[14], nfi); //pitch
                values[i][5] = float.Parse(a[15], nfi); //roll

                values[i][6] = float.Parse(a[16], nfi);
                // This is the id used in the key, after the SP, _INDIE and Z_ rewrites above.
                values[i][7] = float.Parse(a[17], nfi);
                i++;
            }

            sdic.Add(lItem.Key, values);
        }
        list.Clear();
        loadERROR--;

        // Runs over several frames; openFile returns before any object exists.
        StartCoroutine(loadSymbols(sdic, filename, isUpdate));
    }

    private void openOldBin(string name)
    {
        GameObject h = new GameObject();
        h.AddComponent<LoadPrsBin_old>().openBin(name);
    }

    /// <summary>
    /// True when s lacks "Z_", one word character and "D_GS" in a row: "Z_AD_GS" gives false,
    /// "Z_AB_GS" gives true.
    /// </summary>
    private static bool isZeltboden(string s)
    {
        Regex rx = new Regex(@"Z_(\wD_GS)");
        return (!rx.IsMatch(s));
    }

    private IEnumerator loadSymbols(SortedDictionary<string, float[][]> sdic, string filename, bool isUpdate)
    {
        #region wake Up
        UnityEngine.Debug.Log("loadSymbols " + isUpdate + "  " + Time.timeSinceLevelLoad);
        Textout.addText("\nload symbols and textures...\n");
        if (isUpdate)
        {
            // On an update every existing object first gets updateMeshes(null); keys still in the
            // file then receive their rows below, so objects for vanished keys stay registered
            // with the null call as their last update.
            foreach (APresenterSymbolObject j in presenterObjectList.Values)
            {
                j.updateMeshes(null);
            }
        }

        #endregion
        //Pfade vorbereiten
        int counterObjects = 0, counterVertices = 0;
        string _symbPath = "";
        foreach (var v in sdic)
        {
            float[][] attributelist = v.Value;
            // An object that already exists is never rebuilt here, whatever its rows.
            if (!presenterObjectList.ContainsKey(v.Key))
            {
                getSymbolPath(v.Key, out _symbPath);
                APresenterSymbolObject pso = null;
                GameObject go;
                
                // A symbol file named "viewpoint" needs no bundle; its object is built from the
                // rows alone and is not counted in counterObjects.
                if (Utils.WebIO.Path.GetFileNameWithoutExtension(_symbPath).ToLower() == "viewpoint")
                {
                    pso = (new GameObject()).AddComponent<PresenterVPObject>().Init(null, attributelist);
                    presenterObjectList.Add(v.Key, pso);
                    continue;
                }

                if (!assetBundles.ContainsKey(_symbPath))
                {
                    WWW www = new WWW(ApplicationStatus.getURL(_symbPath));
                    yield return www;
                    // On a download error or a null bundle the key gets no entry, so the next
                    // update tries it again.
                    if (www.error != null) { www.Dispose(); continue; }
                    AssetBundle bundle = www.assetBundle;
                    if (bundle != null)
                    {
                        assetBundles.Add(_symbPath, bundle);
                    }
                    else
                    {
                        UnityEngine.Debug.Log("assetBundle is null: " + _symbPath);
                        www.Dispose();
                        continue;
                    }
                    go = (GameObject)GameObject.Instantiate(bundle.mainAsset as GameObject);
                    www.Dispose();
                }
                else
                {
                    go = (GameObject)GameObject.Instantiate(assetBundles[_symbPath].mainAsset as GameObject);
                }

                go.name = v.Key;

                // SC_ and TER_ keys become scene objects, SP_ keys a scene object when the model
                // contains Water and a special object otherwise, and all other keys symbol
                // objects.
                if (v.Key.StartsWith("SC_"))
                {
                    pso = new GameObject(go.name).AddComponent<PresenterSceneObject>().Init(go, attributelist);
                }
                else if (v.Key.StartsWith("TER_"))
                {
                    /// laden wie Scene Files
                    pso = new GameObject(go.name).AddComponent<PresenterSceneObject>().Init(go, attributelist);
                }
                else if (v.Key.StartsWith("SP_"))
                {
                    if (go.GetComponentInChildren<Water>() != null)
                    {
                        /// Extra-Behandlung nur für Wasser notwendig
                        pso = new GameObject(go.name).AddComponent<PresenterSceneObject>().Init(go, attributelist);
                    }
                    else
                    {
                        pso = new GameObject(go.name).AddComponent<PresenterSpecialObject>();
                        // The loop waits for each coroutine Init before registering the object.
                        yield return StartCoroutine(((PresenterSpecialObject)pso).Init(go, attributelist));
                    }
                }
                else
                {
                    pso = new GameObject(go.name).AddComponent<PresenterSymbolObject>();
                    yield return StartCoroutine(((PresenterSymbolObject)pso).Init(go, attributelist));
                }

                presenterObjectList.Add(v.Key, pso);

                counterObjects++;
            }
            else if (isUpdate)
                presenterObjectList[v.Key].updateMeshes(attributelist);

            //Debug
            counterVertices += attributelist.Length;
            // The number added and shown is the count of rows in the group.
            Textout.addText(v.Key + ": " + attributelist.Length + " objects\n");
        }

        presenterObjectList.TrimExcess();

        if (Application.isWebPlayer || (!isUpdate && File.Exists(filename + ".bin")))
            yield return StartCoroutine(updateSymboleProps(filename + ".bin"));

        // Moves the error code from 1 to 0 on the text-file path.
        loadERROR--;
        UnityEngine.Debug.Log("end load symbols");
        ValroNo.getNavBeh().setData(new object[] { "firstViewpoint" });

        Textout.setMode(Textout.Modes.ALLCAMS);
        yield return 0;
        // Undoes the setting made in openFile now that loading has finished.
        Application.runInBackground = false;
    }

    public void openBin(string filename)
    {
        StartCoroutine(openBin(filename, false));
    }

    /// <summary>
    /// A missing marker gives -1 with no offsets, while version text that fails to parse gives 0,
    /// since TryParse overwrites the -1.
    /// </summary>
    public static float readHeader(BinaryReader binR, out long[] sectionOffsets)
    {
        binR.BaseStream.Seek(0, 0);
        sectionOffsets = new long[0];
        if (!binR.ReadString().Contains("pepPRESENTER binFile")) return -1;

        // Takes the text after the first colon, so "app:3.2" gives "3.2"; a string with no colon
        // throws IndexOutOfRangeException.
        string app_vers_id = binR.ReadString().Split(':')[1];
        string header_vers_id = binR.ReadString();
        int length = binR.ReadInt32();
        sectionOffsets = new long[length];
        // Slot 0 holds names and rows, 1 materials, 2 textures and 3 settings, as openBin and
        // updateSymboleProps read them.
        for (int i = 0; i < length; i++)
            sectionOffsets[i] = binR.ReadInt64();

        float dateiVersion = -1f;
        float.TryParse(app_vers_id, out dateiVersion);
        return dateiVersion;
    }

    /// <summary>
    /// Clears nothing first, so keys already present are neither rebuilt nor updated.
    /// </summary>
    public IEnumerator openBin(string filename, bool web)
    {
        Textout.setMode(Textout.Modes.TEXTONLY);
        Textout.addText("open: " + filename + "\n");

        if (!Utils.WebIO.File.Exists(filename))
            yield break;

        yield return StartCoroutine(setBinStream(filename));

        yield return 0;

        using (BinaryReader binR = new BinaryReader(binStream))
        {
            long[] offset; float dateiversion = readHeader(binR, out offset);
            if (dateiversion < 3.1f)
            {
                binStream = null;
                yield break;
            }

            binR.BaseStream.Seek(offset[0], 0);
            // Each section starts with a label string that is read and discarded.
            binR.ReadString();
            IFormatter formatter = new BinaryFormatter();
            formatter.Binder = new BinArrayBinder();

            string[] names = (string[])formatter.Deserialize(binR.BaseStream);

            float[][][] attribut = (float[][][])formatter.Deserialize(binR.BaseStream);

            var list = new SortedDictionary<string, float[][]>(new PO_compare1());

            // A repeated name, or two differing only in case, makes Add throw, as does having more
            // names than row arrays.
            for (int i = 0; i < names.Length; i++)
                list.Add(names[i], attribut[i]);

            // Every ".bin" is removed from the path so loadSymbols can add it back; the stream
            // stays open inside this using block while loadSymbols runs.
            yield return StartCoroutine(loadSymbols(list, filename.Replace(".bin", ""), false));
        }
    }

    /// <summary>
    /// Progress of the download is shown through Textout before the bytes are wrapped for
    /// readHeader.
    /// </summary>
    private IEnumerator setBinStream(string filename)
    {
        Debug.Log(filename);
        string url = ApplicationStatus.getURL(filename);
        Debug.Log(url);
        WWW www = new WWW(url);
        yield return StartCoroutine(Textout.downloadState(www));
        binStream = new MemoryStream(www.bytes);
        www.Dispose();
    }

    /// <summary>
    /// Sections are read in the order settings, textures, materials, then every symbol refreshes
    /// its render textures and the project is marked saved.
    /// </summary>
    public IEnumerator updateSymboleProps(string filename)
    {
        UnityEngine.Debug.Log("updateSymbols " + Time.timeSinceLevelLoad + " " + filename);
        yield return 0;

        if (binStream == null)
        {
            yield return StartCoroutine(setBinStream(filename));
        }
        yield return 0;

        long[] offset;
        // Disposing binR at the end of this block also closes binStream.
        using (BinaryReader binR = new BinaryReader(binStream))
        {
            float dateiversion = readHeader(binR, out offset);
            if (dateiversion < 3.1f)
            {
                // A file with version 3 is renamed "<name>.bin_vers_3", so later loads no longer
                // find it.
                File.Move(filename, filename + "_vers_" + dateiversion);
                Debug.Log("oldVersion " + dateiversion + " renamed");
                binStream.Close();
                binStream = null;
                yield break;
            }

            binR.BaseStream.Seek(offset[3], 0);
            binR.ReadString();
            ValroNo.setSettings(binR);

            binR.BaseStream.Seek(offset[2], 0);
            binR.ReadString();
            int countTextures = binR.ReadInt32();
            for (int i = 0; i < countTextures; i++)
            {
                string filenameTex = binR.ReadString();

                PRES_Texture2D pt = new PRES_Texture2D();
                pt.setSettings(binR);
                ValroNo.getInstance().editBehaviour.addTextureFromBin(pt);
            }

            binR.BaseStream.Seek(offset[1], 0);
            binR.ReadString();
            int countMat = binR.ReadInt32();
            for (int i = 0; i < countMat; i++)
            {
                string mat_name = binR.ReadString();
                // "not_changed" entries carry no settings, so the next name follows directly; a
                // known name overwrites its material and an unknown one is added.
                if (mat_name != "not_changed")
                {
                    if (ColorTable.materials.ContainsKey(mat_name))
                        ColorTable.materials[mat_name].setSettings(binR);
                    else
                    {
                        PRES_Material mat = new PRES_Material();
                        mat.setSettings(binR);
                        ColorTable.materials.Add(mat_name, mat);
                    }
                }
            }

            binStream.Close();
            // Clearing the field makes the next call download again.
            binStream = null;
        }

        //update Textures in SOs
        foreach (APresenterSymbolObject sPO in presenterObjectList.Values)
        {
            // Objects without a symbol are skipped.
            if (sPO.getSymbol() != null)
            {
                sPO.getSymbol().updRenderTex();
            }
        }
        
        //update UI
        ApplicationStatus.isSaved = true;
        // The image row is refreshed one frame later.
        yield return 0;

        ValroNo.getInstance().editBehaviour.updateCurrImageRow();
    }

    /// <summary>
    /// "G_Tree&amp;12&amp;" gives DataPath\symbole\G\G_Tree.unity3d; with no '_' or one at the
    /// start, the folder is the first character of the name.
    /// </summary>
    public static void getSymbolPath(string key, out string _symbPath)
    {
        string _symb = key.Split('&')[0] + ".unity3d";
        
        _symbPath = ApplicationStatus.DataPath + @"\symbole\"+_symb.Substring(0, Math.Max(_symb.IndexOf("_"), 1)) + "\\";
        _symbPath += _symb;
    }
}
