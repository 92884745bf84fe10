/*
 * Holds one session's random 16-character password and salt, and derives 16-byte IVs from the salt
 * by repeating a linear congruential step. It also loads a PEM public key into an RSA encryptor.
 * The constructor calls GenerateNewValues, so a new instance already has values. Calling
 * GenerateNewValues again changes the password, the salt and every IV derived afterwards.
 */
using System;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using TabCommon.Helper;

namespace TabCommon.API
{
    public class SecurityProvider : ISecurityProvider
    {
        private SecureString m_pass;
        private int m_salt;
        private RSACryptoServiceProvider m_publickeyencryptor;
        private const int M = 0x7FFFFFFF;
        private const int B = 0x7F;
        private const int N = 0x17ACDA7E;

        public SecurityProvider()
        {
            GenerateNewValues();
        }

        public void GenerateNewValues()
        {
            m_pass = new SecureString();
            var pass = Password.Generate(16, 0);
            foreach (var item in pass)
                m_pass.AppendChar(item);

            // The salt lies in 0..64999.
            m_salt = RandomNumberGenerator.GetInt32(0x00, 65000);
        }

        public string GetPassword()
        {
            return new NetworkCredential(string.Empty, m_pass).Password;
        }

        public int GetSalt()
        {
            return m_salt;
        }

        public byte[] GetIV(int _itterator)
        {
            // Steps the salt _itterator - 1 times, then writes its decimal digits from the left
            // over sixteen ASCII '0' bytes. Example: salt 5 with iterator 1 skips the loop and
            // gives '5' followed by fifteen '0'. Values stay non-negative and below M, so at most
            // ten digits are written.
            long returnValue = m_salt;

            for (var i = 0; i < _itterator - 1; i++)
                returnValue = SRND(returnValue);

            var bytestring = returnValue.ToString();

            var iv = Encoding.ASCII.GetBytes(new string('0', 16));
            for (var i = 0; i < bytestring.Length && i < iv.Length; i++)
                iv[i] = (byte)bytestring[i];

            return iv;
        }


        private long SRND(long _x0)
        {
            return (_x0 * N + B) % M;
        }

        public int GetNewIterator()
        {
            return RandomNumberGenerator.GetInt32(1, 10000);
        }

        public void CreatePublicKeyEncryptor(string _keyfilecontent)
        {
            // Cleared first, so a null or unparsable key leaves GetPublicEncryptor returning null;
            // parse errors are logged, not thrown.
            m_publickeyencryptor = null;

            if (_keyfilecontent != null)
            {
                try
                {
                    var publickey = _keyfilecontent.Replace("-----BEGIN PUBLIC KEY-----\n", "")
                        .Replace("-----END PUBLIC KEY-----", "").Replace("\n", "");
                    var data = Convert.FromBase64String(publickey);
                    m_publickeyencryptor = Helper.RSA.GetCryptoServiceProviderFromPemBytes(data);
                }
                catch (Exception ex)
                {
                    Log.Exception(ex.ToString());
                }
            }

            return;
        }

        public RSACryptoServiceProvider GetPublicEncryptor()
        {
            return m_publickeyencryptor;
        }
    }
}
