/*
 * Two file-backed person records with the same name and contact fields: Person adds a Guid1C key,
 * and PersonModel adds numeric person and client ids. Both constructors set FileName to the same
 * person.json constant.
 */
using System;
using Snitch.Core.Abstractions.Interface;
using System.Text.Json.Serialization;
using Snitch.Api.User.Models;

namespace Snitch.Api.Request.Classes
{
    public class Person : ISaveToFileAble, IReadFromFileAble
    {
        [JsonIgnore] public const string FileNameToSave = @"\person.json";

        public string Name { get; set; }

        public string Surename { get; set; }

        public string Patronymic { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }

        public string Company { get; set; }
        
        public string Guid1C { get; set; }

        [JsonIgnore] public string FileName { get; set; }

        /// <summary>
        /// FileName is never read from JSON, so setting it here gives every instance a FileName,
        /// including one that a JSON reader creates through this constructor.
        /// </summary>
        public Person()
        {
            FileName = FileNameToSave;
        }
    }

    /// <summary>
    /// System.Text.Json ignores [Serializable]; the attribute matters only to serializers that
    /// honour it.
    /// </summary>
    [Serializable]
    public class PersonModel : ISaveToFileAble, IReadFromFileAble
    {
        [JsonIgnore] public const string FileNameToSave = @"\person.json";

        public string Name { get; set; }

        public string Surename { get; set; }

        public string Patronymic { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }

        public string Company { get; set; }

        public int PersonId { get; set; }

        public int ClientId { get; set; }

        [JsonIgnore] public string FileName { get; set; }

        public PersonModel()
        {
            FileName = FileNameToSave;
        }
    }
}
