/*
 * Protobuf-serialisable description of externally downloaded assets: a string-keyed dictionary of
 * setups, each with a reference id, download path, version number, bundle flag and loading stage.
 * A setup can also turn its path into a file URL and check whether the file exists.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.IO;
using Chimera.AssetManagement;

[ProtoContract]
public class ExternalAssetManagement
{
    public ExternalAssetManagement()
    {
    }

    /// <summary>
    /// ProtoMember numbers set the wire tags, so changing them stops previously serialised data
    /// from reading back into the same properties.
    /// </summary>
    [ProtoMember(1)]
    public Dictionary<string, ExternalAssetSetup> ExternalAssetSetups { get; set; }
}

[ProtoContract]
public class ExternalAssetSetup
{
    public ExternalAssetSetup()
    {
    }

    [ProtoMember(1)]
    public string AssetExternalReferenceId { get; set; }

    [ProtoMember(2)]
    public string AssetDownloadPath { get; set; }

    [ProtoMember(3)]
    public int IncrementalVersionNumber { get; set; }

    [ProtoMember(4)]
    public bool IsBundle { get; set; }

    [ProtoMember(5)]
    public AssetLoadingStage AssetLoadingStage { get; set; }

    public override string ToString()
    {
        var result = "External Asset Setup: " + this.AssetExternalReferenceId + " Path: " + this.AssetDownloadPath + " Version: " + this.IncrementalVersionNumber;
        return result;
    }

    public string GetFilePathWithPixedFileTripleSlashes()
    {
        if (AssetDownloadPath.StartsWith("file:///"))
        {
            return AssetDownloadPath;
        }
        else
        {
            return (AssetDownloadPath.StartsWith("/") ? "file://" : "file:///") + AssetDownloadPath;
        }
    }

    public bool FileExistsCheck()
    {
        return File.Exists(this.AssetDownloadPath.StartsWith("/") ? this.AssetDownloadPath : this.GetFilePathWithPixedFileTripleSlashes().Replace("file:///", string.Empty));
    }
}
