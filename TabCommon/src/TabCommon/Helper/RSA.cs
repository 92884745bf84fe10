/*
 * Parses the Base64-decoded body of a PEM public key by hand with a BinaryReader, and returns an
 * RSACryptoServiceProvider holding its modulus and exponent. A failed structural check returns
 * null. A read past the end throws and is also caught and turned into null, so callers need only a
 * null check.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace TabCommon.Helper
{
    internal class RSA
    {
        public static RSACryptoServiceProvider GetCryptoServiceProviderFromPemBytes(byte[] _pem)
        {
            byte[] modulus = null;
            byte[] exponent = null;

            var rsaOID = new byte[]
                { 0x30, 0xd, 0x6, 0x9, 0x2a, 0x86, 0x48, 0x86, 0xf7, 0xd, 0x1, 0x1, 0x1, 0x5, 0x0 };

            using (var ms = new MemoryStream(_pem))

            using (var reader = new BinaryReader(ms))
            {
                try
                {
                    // ReadUInt16 is little-endian, so 0x8130 matches the bytes 30 81 and 0x8230
                    // matches 30 82. The one or two length bytes that follow are skipped, not
                    // checked.
                    var twoBytes = reader.ReadUInt16();

                    switch (twoBytes)
                    {
                        case 0x8130:
                            reader.ReadByte();
                            break;
                        case 0x8230:
                            reader.ReadInt16();
                            break;
                        default:
                            return null;
                    }

                    var seq = reader.ReadBytes(15);
                    if (!CompareBytearrays(seq, rsaOID)) return null;

                    // The same pattern repeats: the two tag bytes pick whether one or two length
                    // bytes are skipped, and any other pair returns null.
                    twoBytes = reader.ReadUInt16();
                    if (twoBytes == 0x8103)
                        reader.ReadByte();
                    else if (twoBytes == 0x8203)
                        reader.ReadInt16();
                    else
                        return null;

                    var bt = reader.ReadByte();
                    if (bt != 0x00)
                        return null;


                    twoBytes = reader.ReadUInt16();
                    if (twoBytes == 0x8130)
                        reader.ReadByte();
                    else if (twoBytes == 0x8230)
                        reader.ReadInt16();
                    else
                        return null;


                    twoBytes = reader.ReadUInt16();
                    byte lowbyte = 0x00;
                    byte highbyte = 0x00;

                    // The modulus length follows as one byte (02 81) or as two big-endian bytes
                    // (02 82); any other length form returns null. Example: 02 82 01 01 gives
                    // highbyte 1 and lowbyte 1, so modint is 257.
                    if (twoBytes == 0x8102)
                        lowbyte = reader.ReadByte();
                    else if (twoBytes == 0x8202)
                    {
                        highbyte = reader.ReadByte();
                        lowbyte = reader.ReadByte();
                    }
                    else
                        return null;

                    var modint = BitConverter.ToInt32(new[] { lowbyte, highbyte, (byte)0x00, (byte)0x00 }, 0);
                    var firstbyte = reader.ReadByte();
                    // Peeks at the first modulus byte and steps back. A leading 00 is consumed and
                    // dropped from the count, so a length of 257 yields a 256-byte modulus.
                    reader.BaseStream.Seek(-1, SeekOrigin.Current);

                    if (firstbyte == 0x00)
                    {
                        reader.ReadByte();
                        modint -= 1;
                    }

                    modulus = reader.ReadBytes(modint);

                    if (reader.ReadByte() != 0x02)
                        return null;

                    // The exponent length is a single byte after the 02 tag.
                    var expbytes = (int)reader.ReadByte();
                    exponent = reader.ReadBytes(expbytes);

                    var rsa = new RSACryptoServiceProvider();
                    var rsaKeyInfo = new RSAParameters
                    {
                        Modulus = modulus,
                        Exponent = exponent
                    };

                    rsa.ImportParameters(rsaKeyInfo);

                    return rsa;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }


        /// <summary>
        /// Compares byte by byte; arrays of different length are unequal.
        /// </summary>
        private static bool CompareBytearrays(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
                return false;
            var i = 0;
            foreach (var c in a)
            {
                if (c != b[i])
                    return false;
                i++;
            }

            return true;
        }
    }
}
