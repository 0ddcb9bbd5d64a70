/*
 * Persists a settings table with BinaryFormatter, either to a .dat file or as a length-prefixed
 * block inside another binary stream. Each writer serializes the version int followed by the
 * object from getSettings. Each reader deserializes that same number of objects and passes them to
 * setObjects, which ignores them when the stored version differs from the current one. Subclasses
 * can override getSettings and setSettings to store other data. Errors are logged and not
 * rethrown. Static helpers pack a Color into an int and convert a Vector4 to and from a float
 * array.
 */
using UnityEngine;
using System;


[System.Serializable]
public class Ba_Settings
{
	public object[][] settingsTable;


	string filename;
	protected int version = 0;//that's how we version
	public Ba_Settings(){
		
	}
	/// <summary>
	/// Loads at once using filename exactly as given; no dataPath or extension is added, unlike
	/// saveAs. A missing file is only logged.
	/// </summary>
	public Ba_Settings(string filename,int Version) {
		this.filename = filename;
		version = Version;
        Load();
	}

	void setFilename(string filename) {
		// For example, "prefs" becomes dataPath/prefs.dat; later Save and reload calls also use
		// this path.
		this.filename = Application.dataPath+"/"+filename+".dat";
	}

	protected virtual object getSettings(){
		return settingsTable;
	}


	protected virtual void setSettings(object o){
		settingsTable = (object[][]) o;
	}

	protected object[] getObjectsToSerialize() {
	    // Readers use this array's length as the count of objects to deserialize and rely on
	    // version coming first.
	    object[] obs = new object[] { version, getSettings() };
		return obs;
	}


	protected void setObjects(object[] o) {
		// If the first object is not a boxed int, the cast throws inside the callers' try and is
		// logged.
		int vers = (int)o[0];
		if (vers != version) {
		    return;
		}
        setSettings(o[1]);
	}

    public void saveAs(string filename) {
        setFilename(filename);
        Save();
    }

	public void Save() {
		System.IO.Stream Stream = null;
		try {
			System.Runtime.Serialization.IFormatter BinaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            Stream = new System.IO.FileStream(filename,
                                   System.IO.FileMode.Create,
                                   System.IO.FileAccess.Write, System.IO.FileShare.None);
            object[] serializeObjects = getObjectsToSerialize();

            foreach (var obj in serializeObjects)
            {
			    BinaryFormatter.Serialize(Stream, obj);
            }
		}
		catch (System.Exception e) {
			Debug.Log ("settingsSaveERROR: "+e.Message);
		}
		finally {
			if (null != Stream)
				Stream.Close();
		}
	}

    public void writeInStream(System.IO.BinaryWriter bw)
    {
        System.IO.MemoryStream Stream = new System.IO.MemoryStream();
        try
        {
            System.Runtime.Serialization.IFormatter BinaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            object[] serializeObjects = getObjectsToSerialize();
            foreach (var obj in serializeObjects)
            {
                BinaryFormatter.Serialize(Stream, obj);
            }
            // An int byte count precedes the block, so readFromStream can consume exactly this
            // entry and leave the outer stream after it.
            bw.Write((int)Stream.Length);            
            Stream.WriteTo(bw.BaseStream);
        }
        catch (System.Exception e)
        {
            Debug.Log("settingsSaveERROR: " + e.Message);
        }
        finally
        {
            if (null != Stream)
                Stream.Close();
        }
    }

    public void readFromStream(System.IO.BinaryReader br) { 
        int length = br.ReadInt32();
        // Reading the block into its own MemoryStream keeps deserialization from running past this
        // entry in br.
        System.IO.MemoryStream Stream = new System.IO.MemoryStream(br.ReadBytes(length));
        try
        {
            System.Runtime.Serialization.IFormatter BinaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

            // This call only sizes the array; every slot is overwritten by the deserialized
            // objects.
            object[] objs = getObjectsToSerialize();
            for (int i = 0; i < objs.Length; i++)
                objs[i] = BinaryFormatter.Deserialize(Stream);

            setObjects(objs);
        }
        catch (System.Exception e)
        {
            Debug.Log("settingsOpenERROR: " + e.Message);
        }
        finally
        {
            if (null != Stream)
                Stream.Close();
        }
    }

    public void reload() {
        Load();
    }

	void Load() {
		System.IO.Stream Stream = null;	
		try {
			System.Runtime.Serialization.IFormatter BinaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            Stream = new System.IO.FileStream(filename,
                                      System.IO.FileMode.Open,
                                       System.IO.FileAccess.Read, System.IO.FileShare.None);

            object[] objs = getObjectsToSerialize();
            for (int i = 0; i < objs.Length; i++)
                objs[i] = BinaryFormatter.Deserialize(Stream);
            
            setObjects(objs);
		}
		catch (System.Exception e) {
			Debug.Log ("settingsLoadERROR: "+e.Message);
		}
		finally {
			if (null != Stream)
				Stream.Close();
		}
	}


	public static int Color2Int(Color c) {
		byte r = (byte)(255*c.r);
		byte g = (byte)(255*c.g);
		byte b = (byte)(255*c.b);
		byte a = (byte)(255*c.a);
		// For example, opaque red gives 0xFF0000FF. That is a negative int because r takes the
		// sign bit, which is why Int2Color masks each byte with 0xFF after shifting.
		return (r << 24) + (g << 16) + (b << 8) + a;
	}

	public static Color Int2Color(int v) {
		float r = ((v >> 24) & 0xFF) / 255f;
		float g = ((v >> 16) & 0xFF) / 255f;
		float b = ((v >> 8) & 0xFF) / 255f;
		float a = ((v >> 0) & 0xFF) / 255f;
		return new Color(r,g,b,a);
	}

    public static float[] Vector2Float(Vector4 vec) {
        return new float[] { vec.x, vec.y, vec.z, vec.w };
    }

    public static Vector4 Float2Vector(float[] f) {
        // f needs at least four entries.
        return new Vector4(f[0], f[1], f[2], f[3]);
    }

    
}
