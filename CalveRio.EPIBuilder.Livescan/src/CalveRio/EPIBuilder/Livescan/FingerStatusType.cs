/*
 * Pairs a name with a captured flag; a default instance holds null and false.
 */
namespace CalveRio.EPIBuilder.Livescan
{
    public struct FingerStatusType
    {
        public string Name;
        public bool Captured;
    }
}
