/*
 * Saves and loads the keyed save data to Steam Remote Storage, on top of the disk file handled by
 * SaveStrategyFile. Save writes the disk copy first and uploads only when that succeeded. Load
 * reads the cloud file and falls back to the disk load when any step fails. The cloud blob is a
 * plain BinaryFormatter version int followed by a DES-encrypted key list and value list, and Save
 * and Load must keep that order in step.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.IO;
using System;
using Steamworks;

/// <summary>
/// Handles saving and loading of data as a seperate file on disk
/// </summary>
public class SaveStrategySteam : SaveStrategyFile
{
	public SaveStrategySteam ()
	{
	}

	public override void Save()
	{
		m_complete = false;

		MemoryStream memoryStream = null;
		Stream stream = null;

		//Save file on disk first, as a backup
		base.Save ();

        // m_success here reflects the disk save; the flags are then reset so they describe the
        // cloud write alone.
        if (m_success)
        {
            m_complete = false;
            m_success = false;

            try
            {
                memoryStream = new MemoryStream();

                DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider();
                cryptic.Key = SaveInfo.NOTHING_TO_SEE_HERE;
                cryptic.IV = SaveInfo.JUST_A_REGULAR_VARIABLE;

                stream = new CryptoStream(memoryStream, cryptic.CreateEncryptor(), CryptoStreamMode.Write);

                BinaryFormatter formatter = new BinaryFormatter();
				formatter.Binder = new VersionDeserializationBinder();
                // The version goes straight into memoryStream, ahead of the encrypted section, so
                // Load can read it from the raw bytes before decrypting the rest.
                formatter.Serialize(memoryStream, VERSION_CURRENT);

				// The dictionary is stored as two parallel lists, where index i of keys pairs with
				// index i of objects; Load rebuilds the entries from that pairing.
				List<string> keys = new List<string>(m_data.Count);
				List<object> objects = new List<object>(m_data.Count);
				foreach(KeyValuePair<string,object> pair in m_data)
				{
					keys.Add(pair.Key);
					objects.Add(pair.Value);
				}

                formatter.Serialize(stream, keys);
                formatter.Serialize(stream, objects);

                // Closing the CryptoStream flushes the final padded block into memoryStream;
                // MemoryStream.ToArray still works after the stream is closed.
                stream.Close();
                memoryStream.Close();

                byte[] data = memoryStream.ToArray();
                m_success = SteamRemoteStorage.FileWrite(FILENAME_PRIMARY, data, data.Length);

                if (!m_success)
                {
                    m_log = "Failed to save game: Failed to write to steam cloud file";
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());

                m_log = "Failed to save game to cloud.";
                m_success = false;
            }
            finally
            {
                // Make sure data is properly cleaned up
                if (stream != null)
                {
                    // Repeated here for the exception path; closing an already closed stream has
                    // no further effect.
                    stream.Close();
                }
                if (memoryStream != null)
                {
                    memoryStream.Close();
                }

                m_complete = true;
            }
        }
		else
		{
			Debug.LogError("Failed to save to file, aborting save to steamcloud");
		}

		m_complete = true;
	}

	public override void Load()
	{
		m_complete = false;
		m_success = false;

        // Returns before any Steam call and before the disk fallback, leaving m_complete false.
        if (String.IsNullOrEmpty(FILENAME_PRIMARY))
        {
            return;
        }

		MemoryStream memoryStream = null;
		Stream stream = null;

		try 
		{
		    // A size of zero or less counts as failure and leads to the disk fallback below.
		    int size = SteamRemoteStorage.GetFileSize(FILENAME_PRIMARY);
            m_success = size > 0;

            byte[] data = null;
            if (m_success)
                {
                data = new byte[size];
                int readSize = SteamRemoteStorage.FileRead(FILENAME_PRIMARY, data, size);
                m_success = readSize > 0;

                if (!m_success)
                {
                    m_log = "Failed to load cloud save: Couldn't read file";
                }
            }
            if (m_success)
            {
				m_success = false;

                memoryStream = new MemoryStream(data);
				DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider();
				cryptic.Key = SaveInfo.NOTHING_TO_SEE_HERE;
				cryptic.IV = SaveInfo.JUST_A_REGULAR_VARIABLE;
				stream = new CryptoStream(memoryStream, cryptic.CreateDecryptor(), CryptoStreamMode.Read);
                
				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Binder = new VersionDeserializationBinder();
				// Reads the plain version int first, then the rest through the decryptor, matching
				// the order Save wrote them.
				int fileVersion = (int)formatter.Deserialize(memoryStream);

				if(fileVersion >= VERSION_REQUIRED)
				{
					// Version 0 files hold the whole dictionary as one object; later versions use
					// the key and value lists.
					if(fileVersion == 0)
					{
						m_data = formatter.Deserialize(stream) as Dictionary<string,object>;
					}
					else
					{
						List<string> keys = formatter.Deserialize(stream) as List<string>;
						List<object> objects = formatter.Deserialize(stream) as List<object>;
						for(int i=0; i<keys.Count; ++i)
						{
							// Entries are written into the existing m_data by key, so loaded
							// values overwrite matching keys and keys absent from the file stay as
							// they were.
							m_data[keys[i]] = objects[i];
						}
					}
                	m_success = true;
				}
				else
				{
					m_success = false;
					m_log = "Failed to load cloud save: Incompatible save version. Required: " + VERSION_REQUIRED + ", Found: " + fileVersion;
				}
            }
		}
		catch (Exception ex) 
		{
			Debug.LogWarning(ex.ToString());

			m_log = "Failed to load cloud save";
			m_success = false;
		}
		finally 
		{
			// Make sure data is properly cleaned up
			if (stream != null)
			{
				stream.Close();
			}
			if (memoryStream != null)
			{
				memoryStream.Close();
			}
		}

		// Any failure above, including an exception or a too-old version, falls through to the
		// disk load.
		if (!m_success)
		{
            Debug.LogError("Failed to Load Savegame from Steam Remote Storage: " + m_log + "\n Attempting basic standard file load instead.");
            base.Load();
        }

        m_complete = true;
    }

	public override void DeleteAll()
	{
		//Delete backup first
		base.DeleteAll ();

		try
		{
			// The local file is already removed at this point; a failure here only records the
			// exception text in m_log.
			SteamRemoteStorage.FileDelete(FILENAME_PRIMARY);
		}
		catch(Exception ex)
		{
			m_log = "Delete failed: " + ex.ToString();
		}
	}
}
