/*
 * Computes how far to pan content up, as a negative offset, so that a focused field plus its gap
 * clears the bottom inset.
 */
namespace QuateFen.Domain.Mobile;

public static class ImePanPolicy
{
    public static float Shift(float fieldTopNoShift, float fieldHeight, float windowHeight,
                              float imeBottomInset, float gap)
    {
        if (imeBottomInset <= 0 || windowHeight <= 0 || fieldHeight < 0) return 0;

        float visibleBottom = windowHeight - imeBottomInset;
        float fieldBottom = fieldTopNoShift + fieldHeight + (gap < 0 ? 0 : gap);
        float needed = fieldBottom - visibleBottom;           

        if (needed <= 0) return 0;                 

        // The shift is capped by the inset and by the field's top. For example, with window 800,
        // inset 300, top 200 and height 550, 250 is needed, but the result is only -200.
        float room = imeBottomInset;
        if (fieldTopNoShift > 0 && fieldTopNoShift < room) room = fieldTopNoShift;

        return -(needed > room ? room : needed);
    }
}
