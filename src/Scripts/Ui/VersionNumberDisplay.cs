/*
 * Reads the app and store versions once from text assets in Resources, splits them on dots into
 * integer fields, and rebuilds a dotted string from the four main parts. Init guards parsing with
 * a flag, so repeated calls return the same instance unchanged. Until Init runs, every numeric
 * field is zero and StoreVersionString is null.
 */
using System;
using System.IO;
using UnityEngine;

public class VersionNumberDisplay
{
    private const char m_separator = '.';

    public int MajorVersion;
    public int MinorVersion;
    public int Revision;
    public int BuildNumber;
    public int ThirdVersion;
    private bool isInitialized = false;

    public string FullVersionString { get { return MajorVersion.ToString() + m_separator + MinorVersion + m_separator + Revision + m_separator + BuildNumber; } }

    public string StoreVersionString { get; private set; }

    public VersionNumberDisplay Init()
    {
        if (isInitialized)
            return this;
        ParseVersionNumber();
        isInitialized = true;
        return this;
    }
    
    /// <summary>
    /// Reads out the version.txt and the store_version.txt to get the current app version.
    /// If a file could not be loaded, a default version is used.
    /// </summary>
    /// <returns>false if the version does not consist of four parts</returns>
    private bool ParseVersionNumber()
    {
        string version = GetVersionNumberFromFile("0.0.0.0", "version");
        StoreVersionString = GetVersionNumberFromFile("0.0.1", "store_version");

        // Only a store version with exactly three parts sets ThirdVersion: "1.4.2" gives 2, while
        // "1.4" leaves it at zero.
        string[] twoDigits = StoreVersionString.Split(m_separator);
        if (twoDigits.Length == 3)
        {
            if (!Int32.TryParse(twoDigits[2], out ThirdVersion))
            {
                Debug.LogError("reading third version number error!");
            }
        }

        string[] fourDigits = version.Split(m_separator);
        // Returning here skips all four parses, so the major, minor, revision and build fields
        // keep their zero defaults.
        if (fourDigits.Length != 4)
        {
            return false;
        }

        // A failed parse stores zero in the field and is only logged, so the remaining parts are
        // still read.
        if (!Int32.TryParse(fourDigits[0], out MajorVersion))
        {
            Debug.LogError("reading major version number error!");
        }

        if (!Int32.TryParse(fourDigits[1], out MinorVersion))
        {
            Debug.LogError("reading minor version number error!");
        }

        if (!Int32.TryParse(fourDigits[2], out Revision))
        {
            Debug.LogError("reading revision number error!");
        }

        if (!Int32.TryParse(fourDigits[3], out BuildNumber))
        {
            Debug.LogError("reading build number error!");
        }

        return true;
    }

    /// <summary>
    /// Writes a version number based on the current date and time
    /// to the version.txt, only inside the editor
    /// </summary>
    private bool WriteUnityVersionNumberToFile()
    {
        if (!Application.isEditor)
            return false;
        DateTime t = DateTime.Now;
        int buildnumber;

        string year = t.Year.ToString("0000");
        string month = t.Month.ToString("00");
        string day = t.Day.ToString("00");

        Int32.TryParse(year + month + day, out buildnumber);

        try
        {
            // The false argument overwrites the file instead of appending; an IO failure is logged
            // and the method returns false.
            using (StreamWriter writer = new StreamWriter(Application.dataPath + "/Resources/version.txt", false))
            {
                // The written line holds the year, month, day, the hour and minute run together,
                // and a fixed 1, all joined by dots.
                writer.WriteLine(t.Year.ToString("0000") + '.' +
                                 t.Month.ToString("00") + '.' +
                                 t.Day.ToString("00") + '.' + 
                                 t.Hour.ToString("00") +
                                 t.Minute.ToString("00") + '.' +
                                 "1");
            }
            return true;
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }

        return false;
    }
    private string GetVersionNumberFromFile(string standardVersion, string resourceFilename)
    {
        string version = standardVersion;
        // The as cast yields null when the asset is missing or is not a text asset, which keeps
        // the default string.
        TextAsset resourceVersion = Resources.Load(resourceFilename, typeof(TextAsset)) as TextAsset;
        if (resourceVersion != null)
        {
            version = resourceVersion.text;
        }
        return version;
    }
}
