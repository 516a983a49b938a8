/*
 * Result flag with accompanying messages from a person check; SyncResponse embeds it.
 */
using System;
using System.Collections.Generic;
namespace Snitch.Api.User.Models;

[Serializable]
public class CheckPersonModelStatus
{
    public bool Ok { get; set; }
    public List<string> Message { get; set; }
}
