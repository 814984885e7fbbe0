/// <summary>
/// Holds one mapping record with an identifier, GUID, path and numeric enum id, all set by the
/// constructor; GetPath reads only Path.
/// </summary>
public class FileMapperEntry
{
    public string Ident;
    public string Guid;
    public string Path;
    public int EnumID;

    public FileMapperEntry(string ident, string path, int enumID, string guid)
    {
        this.Ident = ident;
        this.Guid = guid;
        this.Path = path;
        this.EnumID = enumID;
    }
}
