using System.Security.Cryptography;
using System.Text;

namespace Snitch.Core.Utilities
{
    /// <summary>
    /// Шифрует строку паролем и обратно: ключ выводится из пароля и соли (PBKDF2 с заданным хешем и
    /// числом итераций), затем AES в режиме CBC с заданным вектором, результат в Base64.
    /// Формат собственных файлов программы (FileSaver пишет, FileReader читает).
    /// </summary>
    public static class Encryptor
    {
        public static string Shifrovka(string text, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            using var aes = CreateAes(passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV));
        }

        public static string DeShifrovka(string text, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            using var aes = CreateAes(passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text), aes.IV));
        }

        private static Aes CreateAes(string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            var aes = Aes.Create();
            aes.Key = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(passPhrase), Encoding.ASCII.GetBytes(saltValue),
                passwordIterations, new HashAlgorithmName(hashAlgorithm), keySize / 8);
            aes.IV = Encoding.ASCII.GetBytes(initVector);
            return aes;
        }
    }
}
