/* Stand-in for the two members of the Windows Gdi32.dll that FancyButton calls, for Mono on
   Linux (loaded as libGdi32.so). On Mono, Region.FromHrgn takes a libgdiplus region, so the
   rounded rectangle is built as a libgdiplus region, one pixel row at a time. */
#include <math.h>

typedef void GpRegion;
typedef struct { int X, Y, Width, Height; } GpRect;
int GdipCreateRegion(GpRegion **region);
int GdipSetEmpty(GpRegion *region);
int GdipCombineRegionRectI(GpRegion *region, const GpRect *rect, int combineMode);
int GdipDeleteRegion(GpRegion *region);
#define CombineModeUnion 2

/* The region covers the pixels left..right-1 and top..bottom-1. Each corner is a quarter of an
   ellipse wEllipse by hEllipse through pixel positions, so a row keeps the pixels within the
   ellipse's half-width of its centre. Returns 0 on failure. */
void *CreateRoundRectRgn(int left, int top, int right, int bottom, int wEllipse, int hEllipse)
{
    GpRegion *region = 0;
    float rx, ry;
    int y;

    if (wEllipse > right - left) wEllipse = right - left;
    if (hEllipse > bottom - top) hEllipse = bottom - top;
    rx = (wEllipse - 1) / 2.0f;
    ry = (hEllipse - 1) / 2.0f;
    if (GdipCreateRegion(&region) != 0)
        return 0;
    GdipSetEmpty(region);
    for (y = top; y < bottom; y++) {
        float dy = 0;
        int inset = 0;
        GpRect row;

        if (y < top + ry)
            dy = top + ry - y;
        else if (y > bottom - 1 - ry)
            dy = y - (bottom - 1 - ry);
        if (dy > 0 && rx > 0)
            inset = (int)ceilf(rx - rx * sqrtf(1 - (dy / ry) * (dy / ry)) - 0.0001f);
        row.X = left + inset;
        row.Y = y;
        row.Width = right - left - 2 * inset;
        row.Height = 1;
        GdipCombineRegionRectI(region, &row, CombineModeUnion);
    }
    return region;
}

int DeleteObject(void *hObject)
{
    return hObject != 0 && GdipDeleteRegion(hObject) == 0;
}
