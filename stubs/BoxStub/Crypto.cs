// Stand-in for the box (a device gateway to a fire alarm panel): the ciphers its API uses, as
// TabCommon's ApiCalls, SecurityProvider and LoginStateMachine expect them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BoxStub
{
    internal static class Crypto
    {
        /// <summary>
        /// AES-CBC key: the first 16 characters of the password as bytes, zero padded.
        /// </summary>
        public static byte[] Key(string _password)
        {
            var key = new byte[16];
            for (int i = 0; i < _password.Length && i < 16; i++)
                key[i] = (byte)_password[i];
            return key;
        }

        /// <summary>
        /// IV for iteration IT: the salt advanced IT-1 times by x = (x * 0x17ACDA7E + 0x7F) mod
        /// 0x7FFFFFFF, its decimal digits over sixteen '0'.
        /// </summary>
        public static byte[] IV(int _salt, int _iteration)
        {
            long value = _salt;
            for (int i = 0; i < _iteration - 1; i++)
                value = (value * 0x17ACDA7E + 0x7F) % 0x7FFFFFFF;
            byte[] iv = Encoding.ASCII.GetBytes(new string('0', 16));
            string digits = value.ToString();
            for (int i = 0; i < digits.Length && i < 16; i++)
                iv[i] = (byte)digits[i];
            return iv;
        }

        public static string Encrypt(string _plain, byte[] _key, byte[] _iv)
        {
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(_key, _iv))
            {
                byte[] data = Encoding.UTF8.GetBytes(_plain);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string Decrypt(string _base64, byte[] _key, byte[] _iv)
        {
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(_key, _iv))
            {
                byte[] data = Convert.FromBase64String(_base64);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// The RSA public key as PEM (SubjectPublicKeyInfo, DER in Base64).
        /// </summary>
        public static string PublicKeyPem(RSAParameters _key)
        {
            byte[] rsaKey = Der(0x30, Der(0x02, Unsigned(_key.Modulus)), Der(0x02, Unsigned(_key.Exponent)));
            byte[] algorithm = Der(0x30, Der(0x06, new byte[] { 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 0x01, 0x01, 0x01 }), Der(0x05));
            byte[] bitString = new byte[rsaKey.Length + 1];
            Array.Copy(rsaKey, 0, bitString, 1, rsaKey.Length);
            string base64 = Convert.ToBase64String(Der(0x30, algorithm, Der(0x03, bitString)));
            var pem = new StringBuilder("-----BEGIN PUBLIC KEY-----\n");
            for (int i = 0; i < base64.Length; i += 64)
                pem.Append(base64.Substring(i, Math.Min(64, base64.Length - i))).Append('\n');
            return pem.Append("-----END PUBLIC KEY-----").ToString();
        }

        private static byte[] Unsigned(byte[] _value)
        {
            if (_value[0] < 0x80)
                return _value;
            var padded = new byte[_value.Length + 1];
            Array.Copy(_value, 0, padded, 1, _value.Length);
            return padded;
        }

        private static byte[] Der(byte _tag, params byte[][] _parts)
        {
            var content = new MemoryStream();
            foreach (byte[] part in _parts)
                content.Write(part, 0, part.Length);
            int length = (int)content.Length;
            var result = new List<byte> { _tag };
            if (length < 0x80)
                result.Add((byte)length);
            else if (length < 0x100)
                result.AddRange(new byte[] { 0x81, (byte)length });
            else
                result.AddRange(new byte[] { 0x82, (byte)(length >> 8), (byte)length });
            result.AddRange(content.ToArray());
            return result.ToArray();
        }

        public static string Sha256(byte[] _data) => Hex(SHA256.Create().ComputeHash(_data));

        public static string Sha1(byte[] _data) => Hex(SHA1.Create().ComputeHash(_data));

        private static string Hex(byte[] _hash) => BitConverter.ToString(_hash).Replace("-", "").ToLowerInvariant();

        public static string RandomText(int _length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var bytes = new byte[_length];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            var text = new StringBuilder();
            foreach (byte b in bytes)
                text.Append(chars[b % chars.Length]);
            return text.ToString();
        }
    }
}
