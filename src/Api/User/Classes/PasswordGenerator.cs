/*
 * Makes random credentials from RandomNumberGenerator.GetInt32. GetUserName gives "user" followed
 * by ten digits. GetPassword gives ten characters drawn from letters of both cases, symbols and
 * digits.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Snitch.Api.User.Classes
{
    public class PasswordGenerator
    {
        private const string Digits = "0123456789";
        private const string Alphabet = "abcdefghijklmnopqrstuvwxyz";
        private const string Symbols = " ~`@#$%^&*()_+-=[]{};'\\:\"|,./<>?";

        /// <summary>
        /// Each of the length positions is picked uniformly from the pool. The pool is 10 digits
        /// alone, or 26+26+32+10 = 94 characters when digitsonly is false. A length of 0 returns an
        /// empty string.
        /// </summary>
        private static string GeneratePassword(int length, bool digitsonly)
        {
            var result = new StringBuilder(length);
            var chars = String.Empty;
            if (!digitsonly)
            {
                chars += Alphabet + Alphabet.ToUpper();
                chars += Symbols;
            }
            chars += Digits;

            for (var idx = 0; idx < length; idx++)
                result.Append(chars[RandomNumberGenerator.GetInt32(0, chars.Length)]);

            return result.ToString();
        }

        public static string GetUserName()
        {
            return "user" + GeneratePassword(10, true);
        }

        public static string GetPassword()
        {
            return GeneratePassword(10, false);
        }
    }
}
