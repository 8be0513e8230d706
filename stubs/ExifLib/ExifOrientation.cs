// Stand-in for ExifLib.PCL: the EXIF orientation of a picture (values are the EXIF tag values).
namespace ExifLib
{
    public enum ExifOrientation
    {
        TopLeft = 1,
        TopRight = 2,
        BottomRight = 3,
        BottomLeft = 4,
        LeftTop = 5,
        RightTop = 6,
        RightBottom = 7,
        LeftBottom = 8,
        Undefined = 9
    }
}
