/*
 * Checks ImageUtils' conversions between Bitmap and GAImage and from raw RGB bytes, along with its
 * size arithmetic. ToGAImage is the helper that other tests use to build GAImages.
 */
using System.Drawing;
using EPIBUILDER;
using EPIUtils;
using Xunit;

// Image conversions and size arithmetic (EPIUtils/ImageUtils.cs, linked as the plug-in links it).
public class ImageUtilsTests
{
    internal static GAImage ToGAImage(Bitmap bitmap)
    {
        return ImageUtils.ConvertImageToGAImage(bitmap);
    }

    [Fact]
    public void ImageToGAImageAndBackKeepsSizeAndPixels()
    {
        var bitmap = new Bitmap(30, 20);
        for (int y = 0; y < 20; y++)
            for (int x = 0; x < 30; x++)
                bitmap.SetPixel(x, y, Color.FromArgb(255, x * 8, y * 12, (x + y) * 3));

        GAImage gaImage = ImageUtils.ConvertImageToGAImage(bitmap);
        int width, height;
        gaImage.GetSize(out width, out height);
        Assert.Equal(new Size(30, 20), new Size(width, height));

        var back = (Bitmap)ImageUtils.ConvertGAImageToImage(gaImage);
        Assert.Equal(bitmap.Size, back.Size);
        for (int y = 0; y < 20; y++)
            for (int x = 0; x < 30; x++)
                Assert.Equal(bitmap.GetPixel(x, y).ToArgb(), back.GetPixel(x, y).ToArgb());
    }

    [Fact]
    public void RawRgbNeedsAWidthThatIsAMultipleOfFour()
    {
        byte[] rgb = new byte[4 * 2 * 3];
        // The first three bytes are read as blue, green and red, so 10, 20, 30 become the colour
        // (30, 20, 10).
        rgb[0] = 10; rgb[1] = 20; rgb[2] = 30;
        var image = (Bitmap)ImageUtils.ConvertRawRGBToImage(rgb, 4, 2);
        Assert.Equal(Color.FromArgb(30, 20, 10).ToArgb(), image.GetPixel(0, 0).ToArgb());
        // A width of 3 is refused with an ArgumentException.
        Assert.Throws<System.ArgumentException>(() => ImageUtils.ConvertRawRGBToImage(new byte[9], 3, 1));
    }

    [Fact]
    public void AspectRatiosShrinkAndGrow()
    {
        // The size is cut down to the ratio of the second size. For example, 600 x 300 at 1:1
        // gives 300 x 300, and 300 x 600 at 2:1 gives 300 x 150.
        Assert.Equal(new Size(300, 300), ImageUtils.ShrinkAspectRatio(new Size(600, 300), new Size(400, 400)));
        Assert.Equal(new Size(300, 150), ImageUtils.ShrinkAspectRatio(new Size(300, 600), new Size(400, 200)));
        // A negative width keeps its sign, and a ratio with a zero side leaves the size unchanged.
        Assert.Equal(new Size(-300, 300), ImageUtils.ShrinkAspectRatio(new Size(-600, 300), new Size(1, 1)));
        Assert.Equal(new Size(600, 300), ImageUtils.ShrinkAspectRatio(new Size(600, 300), new Size(0, 5)));
        // GrowAspectRatio widens or heightens to fit the ratio instead: 30 x 60 at 4:3 gives 80 x
        // 60, and 60 x 10 gives 60 x 45.
        Assert.Equal(new Size(80, 60), ImageUtils.GrowAspectRatio(new Size(30, 60), new Size(4, 3)));
        Assert.Equal(new Size(60, 45), ImageUtils.GrowAspectRatio(new Size(60, 10), new Size(4, 3)));
        // MulDiv rounds to the nearest integer: 3 * 1 / 2 = 1.5 gives 2, and 1 / 3 gives 0.
        Assert.Equal(2, ImageUtils.MulDiv(3, 1, 2));
        Assert.Equal(0, ImageUtils.MulDiv(1, 1, 3));
    }
}
