/*
 * Lists the kinds of livescan capture, with None as the default zero value.
 */
namespace CalveRio.EPIBuilder.Livescan
{
    public enum CaptureType
    {
        None,
        FingerFlat,
        FingerRoll,
        FourSlap,
        FullPalm,
        WritersPalm,
        LowerPalm,
        UpperPalm,
        Thumbs
    }
}
