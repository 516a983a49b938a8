/*
 * Tracks named logging scopes in one static list shared by all instances: creating a scope appends
 * its name and disposing it removes the name again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Snitch.Core.Logging.FileProvider
{
    internal class FileScope : IDisposable
    {
        private static readonly List<string> _scopes = new List<string>();
        private string _localScope;

        public FileScope(string scope)
        {
            _localScope = scope;
            _scopes.Add(_localScope);
        }

        public static List<string> Scopes => _scopes.ToList();

        public void Dispose()
        {
            // Removes the first matching name, so two open scopes with the same name each remove
            // one entry.
            _scopes.Remove(_localScope);
        }

        private static string GetScope()
        {
            if (_scopes.Count == 0)
                return "";
            var result = "";
            foreach (var item in _scopes)
            {
                result += $"[{item}]";
            }
            return result[1..^1];
        }
    }
}
