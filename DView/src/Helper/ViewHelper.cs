using DView.Drawing;

namespace DView.Helper;

/// <summary>
/// Helpers that scale a rectangle uniformly to a screen area and center it there, keeping the
/// rectangle's aspect ratio.
/// </summary>
public static class ViewHelper
{
    /// <summary>
    /// Fit: the whole rect lies inside screen. Example: rect 200x100, screen 100x100 gives ratios 2
    /// and 1, scale 2, result 100x50 at top 25 of the screen.
    /// </summary>
    public static DRect GetFitRect(DRect rect, DRect screen)
    {
        // Calculate the ratio of the rectangle to the screen on each axis
        double widthRatio = (double)rect.Width / screen.Width;
        double heightRatio = (double)rect.Height / screen.Height;
        
        // Determine the scale factor to fit the rectangle on the screen
        double scaleFactor = Math.Max(widthRatio, heightRatio);
        
        double scaledWidth = rect.Width / scaleFactor;
        double scaledHeight = rect.Height / scaleFactor;
        
        // Calculate the position to center the rectangle on the screen
        float left = (float)((screen.Width - scaledWidth) / 2);
        float top = (float)((screen.Height - scaledHeight) / 2);
        float right = (float)(left + scaledWidth);
        float bottom = (float)(top + scaledHeight);
        
        // Offsets are computed relative to the screen's own origin, so its Left and Top are added
        // last.
        return new DRect(left + screen.Left, top + screen.Top , right + screen.Left, bottom + screen.Top);
    }

    
    /// <summary>
    /// Cover: the result fills the screen and may overflow it on one axis, giving negative offsets.
    /// </summary>
    public static DRect GetCoverRect(DRect rect, DRect screen)
    {
        // Calculate the ratio of the rectangle to the screen on each axis
        double widthRatio = (double)rect.Width / screen.Width;
        double heightRatio = (double)rect.Height / screen.Height;
        
        // Determine the scale factor to cover the screen with the rectangle
        double scaleFactor = Math.Min(widthRatio, heightRatio);
        
        // Calculate the scaled dimensions of the rectangle
        double scaledWidth = rect.Width / scaleFactor;
        double scaledHeight = rect.Height / scaleFactor;
        
        // Calculate the position to center the rectangle on the screen
        float left = (float)((screen.Width - scaledWidth) / 2);
        float top = (float)((screen.Height - scaledHeight) / 2);
        float right = (float)(left + scaledWidth);
        float bottom = (float)(top + scaledHeight);
        
        return new DRect(left + screen.Left, top + screen.Top, right  + screen.Left,bottom  + screen.Top);
    }


    /// <summary>
    /// Earlier cover calculation, which picks the scaling axis by comparing how far each side is
    /// from the screen's.
    /// </summary>
    public static DRect GetCoverRect_old(DRect rect, DRect screen)
    {
        // Width-to-height aspect; a zero height yields infinity or NaN.
        float kat = rect.Width / rect.Height;

        // Each side as a ratio to the screen's, so the side that needs the larger scale wins.
        float diffW = rect.Width / screen.Width;

        float diffH = rect.Height / screen.Height;

        bool isScale;

        if (rect.Width < screen.Width)
        {
            isScale = true;
            if (rect.Height < screen.Height)
            {
                if (diffW > diffH)
                {
                    isScale = false;
                }
            }
        }
        else
        {
            isScale = false;
            if (rect.Height > screen.Height)
            {
                if (diffW < diffH)
                {
                    isScale = true;
                }
            }
        }

        float _W, _H;

        if (isScale)
        {
            float _scale = screen.Width / rect.Width;

            _W = rect.Width * _scale;

            _H = _W * (1 / kat);
        }
        else
        {
            float _scale = screen.Height / rect.Height;

            _H = rect.Height * _scale;

            _W = _H * kat;
        }

        // Unlike the newer methods, this one centers around the screen's absolute center directly.
        DPoint center = new DPoint(screen.Width / 2f + screen.Left, screen.Height / 2f + screen.Top);

        DPoint size = new DPoint(_W / 2f, _H / 2f);

        float x = center.X - size.X;
        float y = center.Y - size.Y;

        return new DRect(0 + x, 0 + y, _W + x, _H + y);

    }
    
}
