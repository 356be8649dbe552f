/*
 * Keeps save data in memory as a dictionary of int, float and string values and moves it to and
 * from one file. The work is synchronous, so GetComplete is already true when Save or Load
 * returns. The file holds a plainly serialized version number, followed by a list of keys and a
 * parallel list of values, both under DES encryption. The binder limits which types can be read
 * back. Load also accepts version 0 files, which held the dictionary itself, and it treats a
 * missing or empty file as a successful load with no data.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using UnityEngine;

public class SaveStrategyFile : ISaveStrategy
{
    /// <summary>
    /// Every save is stamped with this version; VERSION_REQUIRED of 0 lets Load accept any
    /// non-negative version.
    /// </summary>
    public static readonly int VERSION_CURRENT = 1;
    public static readonly int VERSION_REQUIRED = 0;

    public static readonly string FILENAME_PRIMARY = "Save.sav";

    protected bool m_complete = false;
    protected bool m_success = false;
    protected Dictionary<string, object> m_data = new Dictionary<string, object>();
    protected string m_log = string.Empty;

    #region PUBLIC

    public virtual void RegisterCallbacks() { }
    public virtual void DeregisterCallbacks() { }

    public virtual void Save()
    {
        m_complete = false;
        Stream writeStream = null;
        Stream cryptoStream = null;
        try
        {
            // FileMode.Create replaces any existing save file.
            writeStream = File.Open( GetSavePath() + FILENAME_PRIMARY, FileMode.Create );

            DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider();
            cryptic.Key = SaveInfo.NOTHING_TO_SEE_HERE;
            cryptic.IV = SaveInfo.JUST_A_REGULAR_VARIABLE;
            cryptoStream = new CryptoStream( writeStream, cryptic.CreateEncryptor(), CryptoStreamMode.Write );

            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new VersionDeserializationBinder();

            // Write version
            bf.Serialize( writeStream, VERSION_CURRENT );

            // Write data
            List<string> keys = new List<string>( m_data.Count );
            // Keys and values go out as two lists of equal length, where index i pairs a key with
            // its value. The version was written straight to the file stream, ahead of any
            // encrypted bytes, and Load reads them in that same order.
            List<object> values = new List<object>( m_data.Count );
            foreach(KeyValuePair<string, object> entry in m_data)
            {
                keys.Add( entry.Key );
                values.Add( entry.Value );
            }
            bf.Serialize( cryptoStream, keys );
            bf.Serialize( cryptoStream, values );

            m_success = true;
        }
        catch(System.Exception e)
        {
            Debug.LogWarning( e.ToString() );
            m_log = "Failed to save game.";
            m_success = false;
        }
        finally
        {
            // The crypto stream is closed first so that it flushes its final padded block into the
            // file stream before that stream closes.
            if(cryptoStream != null) { cryptoStream.Close(); }
            if(writeStream != null) { writeStream.Close(); }
        }

        m_complete = true;
    }

    public virtual void Load()
    {
        // A missing file is not an error: the load succeeds with whatever m_data already holds.
        string path = (GetSavePath() + FILENAME_PRIMARY);
        if(!File.Exists( path ))
        {
            m_success = true;
            m_complete = true;
            return;
        }

        m_complete = false;
        Stream readStream = null;
        Stream cryptoStream = null;
        try
        {
            readStream = File.Open( GetSavePath() + FILENAME_PRIMARY, FileMode.Open );

            if(readStream.Length > 0)
            {
                DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider();
                cryptic.Key = SaveInfo.NOTHING_TO_SEE_HERE;
                cryptic.IV = SaveInfo.JUST_A_REGULAR_VARIABLE;
                cryptoStream = new CryptoStream( readStream, cryptic.CreateDecryptor(), CryptoStreamMode.Read );

                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new VersionDeserializationBinder();

                // Load version
                int version = (int)bf.Deserialize( readStream );
                // A version 0 file held the dictionary as one object, which replaces m_data. Later
                // versions pair keys[i] with values[i] and merge them into m_data, overwriting
                // keys already present.
                if(version >= VERSION_REQUIRED)
                {
                    if(version == 0)
                    {
                        m_data = bf.Deserialize( cryptoStream ) as Dictionary<string, object>;
                    }
                    else
                    {
                        List<string> keys = bf.Deserialize( cryptoStream ) as List<string>;
                        List<object> values = bf.Deserialize( cryptoStream ) as List<object>;
                        for(int i = 0; i < keys.Count; ++i)
                        {
                            m_data[keys[i]] = values[i];
                        }
                    }

                    m_success = true;
                }
                else
                {
                    m_log = "Failed to load save file: Incompatible save version. Required: " + VERSION_REQUIRED + ", Found: " + version;
                }
            }
            else
            {
                m_success = true;
            }
        }
        catch(System.Exception e)
        {
            // Any exception ends the load as a failure, such as corrupt or wrongly encrypted data
            // or a type the binder refuses. The finally block still marks the load complete.
            Debug.LogWarning( "Failed to load save file: " + e.ToString() );
            m_log = "Failed to load save file.";
            m_success = false;
        }
        finally
        {
            if(cryptoStream != null) { cryptoStream.Close(); }
            if(readStream != null) { readStream.Close(); }

            m_complete = true;
        }
    }

    public bool GetComplete() { return m_complete; }
    public bool GetSuccess() { return m_success; }
    public string GetLog()	{ return m_log; }

    public bool HasKey(string key) { return m_data.ContainsKey( key ); }
    /// <summary>
    /// Memory is cleared first, so the data is gone even if deleting the file fails; the error text
    /// goes into m_log.
    /// </summary>
    public virtual void DeleteAll() { m_data.Clear(); try { File.Delete( GetSavePath() + FILENAME_PRIMARY ); } catch(System.Exception e) { m_log = "Delete failed: " + e.ToString(); } }
    public void DeleteKey(string key) { m_data.Remove( key ); }
    /// <summary>
    /// Each getter returns 0 or an empty string when the key is missing or holds another type. For
    /// example, a key stored with SetFloat reads as 0 through GetInt.
    /// </summary>
    public int   GetInt(string key)     { int outVal = 0; object val; if(m_data.TryGetValue( key, out val ) && val is int) { outVal = (int)val; } return outVal; }
    public float GetFloat(string key)   { float outVal = 0; object val; if(m_data.TryGetValue( key, out val ) && val is float) { outVal = (float)val; } return outVal; }
    public string GetString(string key) { string outVal = string.Empty; object val; if(m_data.TryGetValue( key, out val ) && val is string) { outVal = (string)val; } return outVal; }
    public void SetFloat(string key, float value)   { m_data[key] = value; }
    public void SetInt(string key, int value)       { m_data[key] = value; }
    public void SetString(string key, string value) { m_data[key] = value; }

    /// <summary>
    /// On macOS players the file goes to the persistent data folder. Everywhere else the empty
    /// prefix makes the path relative to the process's working directory.
    /// </summary>
    public static string GetSavePath()
    {
        if(Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXDashboardPlayer)
        {
            return Application.persistentDataPath + "/";
        }
        return string.Empty;
    }

    #endregion PUBLIC
    #region PRIVATE

    #endregion PRIVATE
}
