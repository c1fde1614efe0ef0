using System;
using System.Security.Cryptography;
using System.Text;

namespace DataEncryption
{
    /// <summary>
    /// Reversible encryption of short texts such as stored passwords: AES with a key and IV
    /// derived in code from the application's fixed secret, the cipher text written as upper-case
    /// hexadecimal (so it never holds a comma or any other separator).
    /// </summary>
    public class cDataEncryption
    {
        #region Private fields
        private const string SECRET = "SafeGuard.VideoClip.DataEncryption";
        private static readonly byte[] _salt = Encoding.ASCII.GetBytes("SafeGuardSalt");
        #endregion

        #region Public methods
        /// <summary>
        /// Encrypts the text (null counts as empty). Returns the hexadecimal string when as_text is
        /// true, else the cipher bytes (byte[]).
        /// </summary>
        public object Encrypt(string text, bool as_text)
        {
            byte[] plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
            byte[] cipher;
            using (Aes aes = _CreateAes())
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
            }
            if (!as_text)
                return cipher;
            return BitConverter.ToString(cipher).Replace("-", string.Empty);
        }

        /// <summary>
        /// Decrypts hexadecimal text made by Encrypt and returns the plain string; an empty string
        /// when the text is not such cipher text.
        /// </summary>
        public object Decrypt(string text)
        {
            try
            {
                byte[] cipher = new byte[text.Length / 2];
                for (int i = 0; i < cipher.Length; i++)
                {
                    cipher[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
                }
                using (Aes aes = _CreateAes())
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        #endregion

        #region Private methods
        private static Aes _CreateAes()
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(SECRET, _salt, 1000))
            {
                aes.Key = derive.GetBytes(32);
                aes.IV = derive.GetBytes(16);
            }
            return aes;
        }
        #endregion
    }
}
