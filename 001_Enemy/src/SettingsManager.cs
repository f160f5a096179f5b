/*
 * Saves and loads a Settings component as XML at a fixed file name inside Application.dataPath.
 * StoreSettings opens the file for writing and passes the stream to Settings.Serialise.
 * LoadSettings opens the file only if it exists and passes it to Settings.Deserialise, which
 * overwrites the live values. Both log the path first and close the stream after the call.
 */
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public class SettingsManager : MonoBehaviour 
{
    public bool shouldAutoLoad = false;

    // hard coded, no user selection of file for saving
    const string globalSettings = "globalSettings.xml";

    public void StoreSettings(Settings settings)
    {
        string fileName = System.IO.Path.Combine(Application.dataPath, globalSettings);
        Debug.Log("Storing settings to: " + fileName);

        // FileMode.Create empties an existing file first, so each save replaces the previous
        // contents.
        FileStream stream = System.IO.File.Open(fileName, System.IO.FileMode.Create, FileAccess.Write, FileShare.Write);

        if (stream != null)
        {
            settings.Serialise(stream);
            stream.Close();
        }
        else
        {
            Debug.LogError("Failed to open "+fileName+" for writing of settings");
        }
    }


    public void LoadSettings(Settings settings)
    {
        string fileName = System.IO.Path.Combine(Application.dataPath, globalSettings);
        Debug.Log("Retrieving settings from: " + fileName);

        // A missing file leaves stream null, so the error log below is reached.
        FileStream stream = System.IO.File.Exists(fileName) ? System.IO.File.Open(fileName, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read) : null;

        if (stream != null)
        {
            settings.Deserialise(stream);
            stream.Close();
        }
        else
        {
            Debug.LogError("Failed to open "+fileName+" for reading of settings");
        }
    }
}
