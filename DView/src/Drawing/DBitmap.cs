/*
 * Keeps its own copy of a byte buffer and compares bitmaps by content. GetHashCode computes a hash
 * once and caches it, and Equals uses that hash to reject a mismatch before comparing byte by
 * byte.
 */
namespace DView.Drawing;

public class DBitmap
{
    /// <summary>
    /// Set on the first GetHashCode call and never recomputed, so it matches the bytes only while
    /// the contents of Bytes stay unchanged.
    /// </summary>
    private int _hashCode;

    private bool _hasHashCode;

    public bool UseCache { get; }

    public byte[] Bytes { get; }

    public DBitmap(byte[] bytes,bool _useCache = true)
    {
        UseCache = _useCache;
        // A null buffer becomes empty. The copy below means later changes to the caller's array do
        // not reach this bitmap.
        byte[] bytes2 = bytes ?? new byte[0];
        if (bytes2.Length == 0)
        {
            Console.WriteLine("");
        }

        Bytes = new byte[bytes2.Length];
        Array.Copy(bytes2, Bytes, bytes2.Length);
    }

    public override bool Equals(object? obj)
    {
        
        if (obj is not DBitmap other)
        {
            return false;
        }
        if (Bytes.Length != other.Bytes.Length)
        {
            return false;
        }
        // Cheap reject before the full loop: different contents usually hash differently, and each
        // side computes its hash only once.
        if (other.GetHashCode() != GetHashCode())
        {
            return false;
        }
        for (int i = 0; i < Bytes.Length; i++)
        {
            if (Bytes[i] != other.Bytes[i])
            {
                return false;
            }
        }
        return true;
    }

    public override int GetHashCode()
    {
        if (!_hasHashCode)
        {
            // Example: bytes {1, 2} give 17*23+1 = 392, then 392*23+2 = 9018. An empty buffer
            // hashes to 17.
            int hash = 17;
            for (int i = 0; i < Bytes.Length; i++)
            {
                hash = hash * 23 + Bytes[i];
            }
            _hasHashCode = true;
            _hashCode = hash;
            return hash;
        }
        return _hashCode;
    }
}
