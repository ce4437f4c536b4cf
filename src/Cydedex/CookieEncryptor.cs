using System;
using System.Text;
using System.Web.Security;

namespace Cydedex
{
    /// <summary>
    /// Encrypts text with the machine key, written as Base64. Null passes through.
    /// </summary>
    public static class CookieEncryptor
    {
        public static string Encrypt(string text)
        {
            if (text == null) return null;
            return Convert.ToBase64String(MachineKey.Protect(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// A value that was not encrypted with this machine key throws when throwOnError is set,
        /// else gives null.
        /// </summary>
        public static string Decrypt(string text, bool throwOnError)
        {
            if (text == null) return null;
            try
            {
                return Encoding.UTF8.GetString(MachineKey.Unprotect(Convert.FromBase64String(text)));
            }
            catch (Exception)
            {
                if (throwOnError) throw;
                return null;
            }
        }
    }
}
