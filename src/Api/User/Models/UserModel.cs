/*
 * File-backed account record saved as User.json, holding the login name and password with the
 * organization, person, computer, role and client ids. FileName is excluded from JSON and set by
 * the constructor.
 */
using System.Text.Json.Serialization;
using Snitch.Core.Abstractions.Interface;

namespace Snitch.Api.User.Models;

public class UserModel : ISaveToFileAble, IReadFromFileAble
{
    [JsonIgnore] public const string FileNameToSave = @"\User.json";

    public long Id { get; set; }

    public int OrgId { get; set; }

    public int PersonId { get; set; }

    public string Username { get; set; }

    public string Password { get; set; }

    public int CompId { get; set; }

    public int RoleId { get; set; }

    public int ClientId { get; set; }

    [JsonIgnore] public string FileName { get; set; }

    public UserModel()
    {
        FileName = FileNameToSave;
    }
}
