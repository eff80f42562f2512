using System;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// Provides information about the results of the frame rate test
    /// performed by a call to <see cref="FingerprintDevice.RunFrameRateTest(FrameRateTestType)"/>. 
    /// </summary>
    public class FrameRateTestResult
    {
        private FrameRateTestType testType;
        private TimeSpan elapsedTime;
        private int frameCount;
        private float rate;
        private float recommendedMinimum;
        private bool canceled;

        /// <summary>
        /// elapsedTime comes in as seconds in a float and is turned into a TimeSpan; for example,
        /// 2.5 becomes 00:00:02.5000000.
        /// </summary>
        internal FrameRateTestResult(FrameRateTestType testType, int frameCount, float elapsedTime,
            float rate, float recommendedMinimum, bool canceled)
        {
            this.testType = testType;
            this.frameCount = frameCount;
            // TimeSpan.FromSeconds throws OverflowException for NaN or values outside the TimeSpan
            // range, so an invalid native value fails here when the object is built.
            this.elapsedTime = TimeSpan.FromSeconds(elapsedTime);
            // Rate and RecommendedMinimum are stored as given; nothing checks that one is above
            // the other or that either is positive.
            this.rate = rate;
            this.recommendedMinimum = recommendedMinimum;
            // A canceled test still carries its frame count and times, which may cover only part
            // of the run.
            this.canceled = canceled;
        }

        /// <summary>
        /// Indicates which test type, either host or server, was performed.
        /// </summary>
        public FrameRateTestType TestType
        {
            get
            {
                return testType;
            }
        }

        /// <summary>
        /// Returns the total number of frames acquired during the test.
        /// </summary>
        public int FrameCount
        {
            get
            {
                return frameCount;
            }
        }

        /// <summary>
        /// Indicates the total amount of time needed to complete the test.
        /// </summary>
        public TimeSpan ElapsedTime
        {
            get
            {
                return elapsedTime;
            }
        }

        /// <summary>
        /// Indicates the rate the host is capable of supporting. 
        /// </summary>
        public float Rate
        {
            get
            {
                return rate;
            }
        }

        /// <summary>
        /// Indicates the minimum rate the host should be capable of supporting.
        /// </summary>
        public float RecommendedMinimum
        {
            get
            {
                return recommendedMinimum;
            }
        }

        /// <summary>
        /// Indicates whether the test was canceled by a call to the connected
        /// device's <see cref="FingerprintDevice.CancelOperation"/> method.
        /// </summary>
        public bool Canceled
        {
            get
            {
                return canceled;
            }
        }
    }
}
