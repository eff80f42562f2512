namespace CalveRio.EPIBuilder.Livescan
{
    /// <summary>
    /// Indexes of the items in the DriverExtraData field set, in the order SetDriverExtraData
    /// reads them.
    /// </summary>
    public enum ExtraCaptureData
    {
        FingerCaptureList,
        OldImages,
        PromptMissingFingers,
        UseMissingPalmsDialog,
        MissingFingers,
        MissingFingersList
    }
}
