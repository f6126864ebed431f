/*
 * Converts the mouse position between screen pixels and two normalized forms: a signed axis from
 * -1 to 1 measured from the screen centre, and a 0 to 1 fraction of the screen size. The centre
 * pixels are computed once in the static constructor, so they keep the screen size from first use
 * and do not follow later resizes. When IgnoreOffScreenCoords is set, the readers return NaN for a
 * position outside the screen instead of a clamped value, and callers must check for it.
 */
using UnityEngine;

public static class MouseInput
{
    private static uint nCenterXPixel;

    private static uint nCenterYPixel;

    private static bool bIgnoreOffScreenCoords;

    static MouseInput( )
    {
        // Shifting right by one halves with truncation: a width of 1921 gives a centre of 960.
        nCenterXPixel = (uint) Screen.width >> 1;
        nCenterYPixel = (uint) Screen.height >> 1;
        bIgnoreOffScreenCoords = false;
    }

    public static bool IgnoreOffScreenCoords
    {
        get { return bIgnoreOffScreenCoords; }
        set { bIgnoreOffScreenCoords = value; }
    }

    public static float GetMouseAxisX()
    {
        if (bIgnoreOffScreenCoords)
        {
            if (Input.mousePosition.x < 0 || Input.mousePosition.x > Screen.width)
            {
                return float.NaN;
            }
        }

        // Left of centre maps to -1..0 as distance over the centre: with centre 960, x 480 gives
        // -0.5, and clamping caps positions past the left edge at -1.
        if (Input.mousePosition.x < nCenterXPixel)
        {
            return Mathf.Clamp01(Mathf.Abs(Input.mousePosition.x - nCenterXPixel) / nCenterXPixel) * -1f;
        }
        if (Input.mousePosition.x > nCenterXPixel)
        {
            // Dividing by width minus centre covers the extra pixel of an odd width: width 1921,
            // centre 960, x 1921 gives 961/961 = 1.
            return Mathf.Clamp01((Input.mousePosition.x - nCenterXPixel) / (Screen.width - nCenterXPixel));
        }
        return 0;
    }

    public static float GetMouseAxisY()
    {
        if (bIgnoreOffScreenCoords)
        {
            if (Input.mousePosition.y < 0 || Input.mousePosition.y > Screen.height)
            {
                return float.NaN;
            }
        }

        if (Input.mousePosition.y < nCenterYPixel)
        {
            return Mathf.Clamp01(Mathf.Abs(Input.mousePosition.y - nCenterYPixel) / nCenterYPixel) * -1f;
        }
        if (Input.mousePosition.y > nCenterYPixel)
        {
            return Mathf.Clamp01((Input.mousePosition.y - nCenterYPixel) / (Screen.height - nCenterYPixel));
        }
        return 0;
    }

    /// <summary>
    /// Inverts the axis reading by scaling the centre on either side and rounding: centre 960, axis
    /// 0.5 gives 1440 and -0.5 gives 480; both sides use the centre, so an odd width's last pixel
    /// is not reached.
    /// </summary>
    public static float transformXAxisToPixel(float axis)
    {
        if (axis == 0f)
        {
            return nCenterXPixel;
        }
        if (axis < 0)
        {
            return Mathf.Round(nCenterXPixel - Mathf.Abs(nCenterXPixel * axis));
        }
        return Mathf.Round(nCenterXPixel + Mathf.Abs(nCenterXPixel * axis));
    }

    public static float transformYAxisToPixel(float axis)
    {
        if (axis == 0f)
        {
            return nCenterYPixel;
        }
        // Sign is flipped against the Y axis reading: a positive axis (above centre) gives a pixel
        // row less than centre, counted top-down. Example: centre 540, axis 0.5 gives 270.
        if (axis > 0)
        {
            return Mathf.Round(nCenterYPixel - Mathf.Abs(nCenterYPixel * axis));
        }
        return Mathf.Round(nCenterYPixel + Mathf.Abs(nCenterYPixel * axis));
    }


    public static Vector2 GetMouseAxis()
    {
        return new Vector2(MouseInput.GetMouseAxisX(), MouseInput.GetMouseAxisY());
    }

    public static Vector2 transformAxisToPixel(float xAxis, float yAxis)
    {
        return new Vector2(MouseInput.transformXAxisToPixel(xAxis), MouseInput.transformYAxisToPixel(yAxis));
    }

    public static Vector2 transformAxisToPixel(Vector2 axis)
    {
        return new Vector2(MouseInput.transformXAxisToPixel(axis.x), MouseInput.transformYAxisToPixel(axis.y));
    }

    public static float GetMouseXPositionNormalized()
    {
        if (bIgnoreOffScreenCoords)
        {
            if (Input.mousePosition.x < 0 || Input.mousePosition.x > Screen.width)
            {
                return float.NaN;
            }
        }
        // Without the off-screen check, positions outside the screen are clamped into 0..1, so a
        // cursor past the left edge reads 0.
        return Mathf.Clamp01(Input.mousePosition.x / Screen.width);
    }

    public static float GetMouseYPositionNormalized()
    {
        if (bIgnoreOffScreenCoords)
        {
            if (Input.mousePosition.y < 0 || Input.mousePosition.y > Screen.height)
            {
                return float.NaN;
            }
        }

        return Mathf.Clamp01(Input.mousePosition.y / Screen.height);
    }

    public static Vector2 GetMousePositionNormalized()
    {
        return new Vector2(MouseInput.GetMouseXPositionNormalized(), MouseInput.GetMouseYPositionNormalized());
    }

    /// <summary>
    /// Scales by the current Screen.width, unlike the axis conversions, which use the centre cached
    /// at first use.
    /// </summary>
    public static float transformNormalizedXtoPosition(float x)
    {
        return Mathf.Round(x * Screen.width);
    }

    public static float transformNormalizedYtoPosition(float y)
    {
        return Mathf.Round(y * Screen.height);
    }

    public static Vector2 transformNormalizedtoPosition(Vector2 position)
    {
        return new Vector2(MouseInput.transformNormalizedXtoPosition(position.x), MouseInput.transformNormalizedYtoPosition(position.y));
    }
}
