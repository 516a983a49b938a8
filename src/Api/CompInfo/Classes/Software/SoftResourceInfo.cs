/*
 * Describes one software resource by name, path and version. DataContractSerializer writes only
 * the three DataMember properties.
 */
using System.Runtime.Serialization;


namespace Snitch.Api.CompInfo.Classes.Software;
[DataContract]
public class SoftResourceInfo
{
    public SoftResourceInfo(string name, string path, string version)
    {
        Name = name;
        Path = path;
        Version = version;
    }
    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public string Path { get; set; }

    [DataMember]
    public string Version { get; set; }

    /// <summary>
    /// True only when all three strings match exactly and case-sensitively; a must not be null.
    /// </summary>
    public bool Compare(SoftResourceInfo a)
    {
        if (Name == a.Name && Path == a.Path && Version == a.Version)
            return true;
        else
            return false;
    }
}
