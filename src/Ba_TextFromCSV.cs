/*
 * Loads a semicolon-separated text table once at startup and serves strings from it by key for the
 * selected language. Start downloads the file, splits it into lines and then calls setLanguage,
 * which rebuilds a static map from the column-1 keys to the column 2+lang values. Until that map
 * exists, getMsgText returns the key itself.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Utils;
public class Ba_TextFromCSV : MonoBehaviour
{
    private static SortedList<string, string> loc_Texte = null;  // parsed from menu text CSV
    private static string[] menueTextArray;  // all menu lines

    public static int currentLanguage = 0;

    public string[] sources; // text sources set in the editor

    public static string getMsgText(string s)
    {
        if (loc_Texte != null && loc_Texte.ContainsKey(s.Trim())) return loc_Texte[s.Trim()].Replace("<br>", "\n");
        else return s;
    }
    public static void setMsgText(string msg, string text)
    {
        if (loc_Texte != null && loc_Texte.ContainsKey(msg.Trim())) loc_Texte[msg.Trim()] = text;
    }
    // Use this for initialization
    IEnumerator Start()
    {
        WWW www = new WWW(ApplicationStatus.getURL(Application.dataPath + "/menuetexte.csv"));
        yield return www;
        menueTextArray = www.text.Split('\n');

        setLanguage(currentLanguage);
    }
    public static void setLanguage(int lang)
    {
        currentLanguage = lang;
        loc_Texte = new SortedList<string, string>();
        if (menueTextArray != null)
        {
            foreach (string line in menueTextArray)
            {
                string[] vals = line.Split(';');
                // Lines whose field count differs from the first line's are skipped, so column
                // 2+lang must exist in that first line.
                if (vals.Length != menueTextArray[0].Split(';').Length) continue;
                string key = vals[1].Trim();
                // For a duplicate key the first value is kept and later ones are only logged.
                if (!loc_Texte.ContainsKey(key)) loc_Texte.Add(key, vals[2 + lang].Trim());
                else Ba_Debug.Log(1, "doppelter loc Key " + key, null);
            }
        }
    }
}
