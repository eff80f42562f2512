namespace CalveRio.EPIBuilder.Livescan
{
    public struct QualityThreshold
    {
        public int MinQuality;          // Enroll quality threshold
        public int MinSeqMatch;         // Enroll sequence threshold
        /// <summary>
        /// The only upper limit here; a default instance holds zero in all three fields.
        /// </summary>
        public int MaxDupMatch;         // Enroll duplicate threshold
    }
}
