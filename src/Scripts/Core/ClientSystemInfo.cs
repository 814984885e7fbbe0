using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public class ClientSystemInfo
{
	private const string VendorIdentifierKey = "VendorIdentifier";

	public long GetFreeStorageExternal()
	{
		string storagePath = Path.GetFullPath(Application.persistentDataPath);
		DriveInfo drive = new DriveInfo(Path.GetPathRoot(storagePath));
		return drive.IsReady ? drive.AvailableFreeSpace / 1024L / 1024L : 0L;
	}

	public string GetLocalCountryCode()
	{
		try
		{
			return RegionInfo.CurrentRegion.TwoLetterISORegionName;
		}
		catch (ArgumentException)
		{
			return string.Empty;
		}
	}

	public string GetAdvertisingIdentifier()
	{
		return string.Empty;
	}

	public string GetVendorIdentifier()
	{
		if (!PlayerPrefs.HasKey(VendorIdentifierKey))
		{
			PlayerPrefs.SetString(VendorIdentifierKey, Guid.NewGuid().ToString());
			PlayerPrefs.Save();
		}
		return PlayerPrefs.GetString(VendorIdentifierKey);
	}

	public bool CanOpenUrl(string url)
	{
		Uri uri;
		return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto);
	}
}
