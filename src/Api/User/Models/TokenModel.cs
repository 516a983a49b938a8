/*
 * File-backed holder of the current token. Unlike the other file models here, its FileName lacks
 * JsonIgnore, so it is written into the JSON too.
 */
using System.Text.Json.Serialization;
using Snitch.Core.Abstractions.Interface;

namespace Snitch.Api.User.Models
{
    public class TokenModel : ISaveToFileAble, IReadFromFileAble
    {
        [JsonIgnore] public const string FileNameToSave = @"\token.json";

        public string CurrentToken { get; set; }

        public string FileName { get; set; }

        public TokenModel()
        {
            FileName = FileNameToSave;
        }
    }
}
