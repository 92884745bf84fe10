/*
 * Supplies named opaque colors. Each getter builds a new DColor with alpha 255 on every call, and
 * because DColor compares by channels, the results still work with == and Equals.
 */
namespace DView.Drawing;

public static class DColors
{
    public static DColor WhiteSmoke
    {
        get
        {
            return new DColor(245, 245, 245, byte.MaxValue);
        }
    }

    public static DColor DarkGray
    {
        get
        {
            return new DColor(169, 169, 169, byte.MaxValue);
        }
    }

    public static DColor Black
    {
        get
        {
            return new DColor(0, 0, 0, byte.MaxValue);
        }
    }

    public static DColor DarkGreen
    {
        get
        {
            return new DColor(0, 100, 0, byte.MaxValue);
        }
    }

    public static DColor DarkBlue
    {
        get
        {
            return new DColor(78, 124, 255, byte.MaxValue);
        }
    }

    public static DColor LightGray
    {
        get
        {
            return new DColor(192, 192, 192, byte.MaxValue);
        }
    }

    public static DColor White
    {
        get
        {
            return new DColor(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
        }
    }

    public static DColor Blue
    {
        get
        {
            return new DColor(0, 0, byte.MaxValue, byte.MaxValue);
        }
    }

    public static DColor Red
    {
        get
        {
            return new DColor(byte.MaxValue, 0, 0, byte.MaxValue);
        }
    }

    public static DColor Green
    {
        get
        {
            return new DColor(0, byte.MaxValue, 0, byte.MaxValue);
        }
    }

    /// <summary>
    /// Its channels (1, 1, 1) keep it distinct from Black under equality.
    /// </summary>
    public static DColor SpecialEventColor
    {
        get
        {
            return new DColor(1, 1, 1, byte.MaxValue);
        }
    }
}
