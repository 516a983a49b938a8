using Newtonsoft.Json;
using System.Text;

namespace Snitch.Core.Utilities
{
    /// <summary>
    /// Заворачивает объект в строку и обратно: JSON, затем Base64.
    /// </summary>
    public static class Dilettante
    {
        public static string Shifrovka<T>(T Object)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Object)));
        }

        /// <summary>
        /// Пустой или null текст даёт default: адреса (например, Teredo) могут отсутствовать.
        /// </summary>
        public static T DeShifrovka<T>(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return default;
            }

            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
        }
    }
}
