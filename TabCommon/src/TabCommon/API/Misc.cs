/*
 * Declares the contract for per-session secret values and the public-key encryptor, the numeric
 * response codes, and a random password generator. Password.Generate draws one byte per character
 * from the system cryptographic generator and maps each byte onto a digit, a letter or a
 * punctuation mark. If too few punctuation marks appear, it then replaces some letters or digits
 * with punctuation.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using System.Text;

namespace TabCommon.API
{
    /// <summary>
    /// GenerateNewValues replaces the values that GetPassword, GetSalt and GetIV return afterwards.
    /// </summary>
    public interface ISecurityProvider
    {
        void GenerateNewValues();
        string GetPassword(); //return the encrypted password
        int GetSalt();
        byte[] GetIV(int _itterator);
        int GetNewIterator();
        void CreatePublicKeyEncryptor(string _keyfilecontent);
        RSACryptoServiceProvider GetPublicEncryptor();
    }

    /// <summary>
    /// Values are written in hex: 200, 511 and 429 in decimal.
    /// </summary>
    public enum ResponseStatusCodes_e
    {
        OK = 0x0C8,
        DeviceIsMissing = 0x1FF,
        ToManyDevices = 0x1AD
    }

    /// <summary>
    /// Generate a Password with Random Seed
    /// </summary>
    public static class Password
    {
        private static readonly char[] Punctuations = @"!@#$%^&*()_-+=[{]};:>|./?".ToCharArray();

        public static string Generate(int length, int numberOfNonAlphanumericCharacters)
        {
            if (length < 1 || length > 128) throw new ArgumentException(nameof(length));
            if (numberOfNonAlphanumericCharacters > length || numberOfNonAlphanumericCharacters < 0)
                throw new ArgumentException(nameof(numberOfNonAlphanumericCharacters));

            using (var rng = RandomNumberGenerator.Create())
            {
                var byteBuffer = new byte[length];

                rng.GetBytes(byteBuffer);

                var count = 0;
                var characterBuffer = new char[length];

                for (var iter = 0; iter < length; iter++)
                {
                    // Maps each byte to 0..86: 0-9 give digits, 10-35 give 'A'-'Z', 36-61 give
                    // 'a'-'z', and 62-86 give one of the 25 punctuation marks. Example: byte 200
                    // gives 26, so 'Q'; byte 70 gives 70, so Punctuations[8], which is '('.
                    var i = byteBuffer[iter] % 87;

                    if (i < 10)
                        characterBuffer[iter] = (char)('0' + i);
                    else if (i < 36)
                        characterBuffer[iter] = (char)('A' + i - 10);
                    else if (i < 62)
                        characterBuffer[iter] = (char)('a' + i - 36);
                    else
                    {
                        characterBuffer[iter] = Punctuations[i - 62];
                        count++;
                    }
                }

                if (count >= numberOfNonAlphanumericCharacters)
                    return new string(characterBuffer);

                int j;

                // Replaces randomly chosen letters or digits with random punctuation until the
                // minimum is reached. Enough letters or digits always remain, because the minimum
                // never exceeds length.
                for (j = 0; j < numberOfNonAlphanumericCharacters - count; j++)
                {
                    int k;

                    do
                    {
                        k = RandomNumberGenerator.GetInt32(0, length);
                    } while (!char.IsLetterOrDigit(characterBuffer[k]));

                    characterBuffer[k] = Punctuations[RandomNumberGenerator.GetInt32(0, Punctuations.Length)];
                }

                return new string(characterBuffer);
            }
        }
    }
}
