/*
 * Wraps AES in CBC mode for strings. Encryption writes the text through a CryptoStream into memory
 * and returns bytes or Base64, and decryption reads it back the same way. DecryptFromBase64String
 * is the lenient entry point: it turns a text key into 16 bytes with StringTo16Bytes. On any
 * failure it logs and returns null instead of throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace TabCommon.Helper
{
    public static class AES
    {
        public static string EncryptStringToBase64_Aes(this string plainText, byte[] Key,
            byte[] IV)
        {
            return Convert.ToBase64String(EncryptStringToBytes_Aes(plainText, Key, IV));
        }

        public static byte[] EncryptStringToBytes_Aes(string plainText, byte[] Key,
            byte[] IV)
        {
            byte[] encrypted = null;

            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                // The key must be 16, 24 or 32 bytes and the IV 16 bytes, or CreateEncryptor
                // throws.
                var encryptor = aes.CreateEncryptor(Key, IV);
                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    using (var swEncrypt = new StreamWriter(csEncrypt))
                    {
                        //Write all data to the stream.
                        swEncrypt.Write(plainText);
                    }

                    // Read only after the writer and CryptoStream are disposed, because disposing
                    // them flushes the final padded block; reading inside the using would miss it.
                    encrypted = msEncrypt.ToArray();
                }
            }

            //Return the encrypted bytes from the memory stream.
            return encrypted;
        }

        public static string DecryptFromBase64String(this string _b64data, string _key, byte[] _iv)
        {
            string returnValue = null;
            try
            {
                returnValue =
                    DecryptStringFromBytes_Aes(Convert.FromBase64String(_b64data), StringTo16Bytes(_key), _iv);
            }
            catch (Exception ex)
            {
                Log.Encryption(ex.ToString());
            }

            return returnValue;
        }


        public static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] Key,
            byte[] IV, bool _withpadding = false)
        {
            string plaintext = null;

            // Create an Aes object
            // with the specified key and IV.
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                var encryptor = aes.CreateDecryptor(Key, IV);
                using (var msEncrypt = new MemoryStream(cipherText))
                {
                    // A wrong key, a wrong IV or damaged data usually fails here with a
                    // CryptographicException during padding removal.
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Read))
                    using (var srEncrypt = new StreamReader(csEncrypt))
                    {
                        plaintext = srEncrypt.ReadToEnd();
                        //Read all data from the stream.
                    }
                }
            }

            return plaintext;
        }

        public static byte[] StringTo16Bytes(this string _str)
        {
            var bytearr = new byte[16];

            // Takes the low byte of each character, ignores characters after the sixteenth and
            // leaves zero bytes after a shorter string. Example: "abc" gives 61 62 63 followed by
            // thirteen zero bytes.
            for (var i = 0; i < _str.Length && i < bytearr.Length; i++) bytearr[i] = (byte)_str[i];

            return bytearr;
        }
    }
}
