/*
 * Groups the client, service and updater versions so that two snapshots can be compared.
 */
using System;

namespace Snitch.Api.CompInfo.Classes.Software;
public class SoftVersions
{
    public Version ClientVersion { get; set; }
    public Version ServiceVersion { get; set; }
    public Version UpdaterVersion { get; set; }

    /// <summary>
    /// System.Version's == compares by value and treats two nulls as equal; a itself must not be
    /// null.
    /// </summary>
    public bool Compare(SoftVersions a)
    {
        if (ClientVersion == a.ClientVersion && ServiceVersion == a.ServiceVersion && UpdaterVersion == a.UpdaterVersion)
            return true;
        else
            return false;
    }
}
