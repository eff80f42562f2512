using System;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// Provides a description of device capabilities. 
    /// </summary>
    public class DeviceCapabilities
    {
        private bool certified;
        private bool flatsLicensed;
        private bool rollsLicensed;
        private bool slapsLicensed;

        /// <summary>
        /// The parameterless constructor leaves all four flags at their default of false, so such
        /// an instance reports nothing certified or licensed.
        /// </summary>
        internal DeviceCapabilities()
        {
        }

        /// <summary>
        /// This constructor is primarily for unit testing/mocking.
        /// </summary>
        internal DeviceCapabilities(
            bool certified, bool flatsLicensed, bool rollsLicensed,
            bool slapsLicensed)
        {
            // The flags are set only at construction and never changed, so a capabilities object
            // is a snapshot and won't reflect later license changes.
            this.certified = certified;
            this.flatsLicensed = flatsLicensed;
            this.rollsLicensed = rollsLicensed;
            this.slapsLicensed = slapsLicensed;
        }
        
        /// <summary>
        /// Indicates whether the device has been certified. 
        /// </summary>
        public bool Certified
        {
            get
            {
                return certified;
            }
        }
	
        /// <summary>
        /// Indicates whether flats acquisition is licensed. 
        /// </summary>
        public bool FlatsLicensed
        {
            get
            {
                return flatsLicensed;
            }
        }
	
        /// <summary>
        /// Indicates whether roll acquisition is licensed. 
        /// </summary>
        public bool RollsLicensed
        {
            get
            {
                return rollsLicensed;
            }
        }
	
        /// <summary>
        /// Indicates whether slap acquisition is licensed. 
        /// </summary>
        public bool SlapsLicensed
        {
            get
            {
                return slapsLicensed;
            }
        }

        /// <summary>
        /// Obsolete.  FBI Roll is always licensed.  Check RollsLicensed for overall roll acquire 
        /// license.
        /// </summary>
        [Obsolete("Use RollsLicensed instead.")]
        public bool FbiRollLicensed
        {
            // Each obsolete property simply returns the flag for its whole category. Changing a
            // category flag therefore changes all the obsolete properties that map to it.
            get
            {
                return rollsLicensed;
            }
        }

        /// <summary>
        /// Obsolete.  FBI 1 Slap is always licensed.  Check SlapsLicensed for overall slap 
        /// acquire license.
        /// </summary>
        [Obsolete("Use SlapsLicensed instead.")]
        public bool Fbi1SlapLicensed
        {
            // Fbi1SlapLicensed and Fbi4SlapLicensed both return slapsLicensed, so they always
            // agree with SlapsLicensed.
            get
            {
                return slapsLicensed;
            }
        }

        /// <summary>
        /// Obsolete.  FBI 4 Slap is always licensed.  Check SlapsLicensed for overall slap 
        /// acquire license.
        /// </summary>
        [Obsolete("Use SlapsLicensed instead.")]
        public bool Fbi4SlapLicensed
        {
            get
            {
                return slapsLicensed;
            }
        }

        /// <summary>
        /// Obsolete.  ID Flats 2 Slap is always licensed.  Check FlatsLicensed for overall 
        /// flats acquire license.
        /// </summary>
        [Obsolete("Use FlatsLicensed instead.")]
        public bool IdFlats2SlapLicensed
        {
            // IdFlats2SlapLicensed and IdFlats4SlapLicensed both return flatsLicensed, so they
            // always agree with FlatsLicensed.
            get
            {
                return flatsLicensed;
            }
        }

        /// <summary>
        /// Obsolete.  ID Flats 4 Slap is always licensed.  Check FlatsLicensed for overall 
        /// flats acquire license.
        /// </summary>
        [Obsolete("Use FlatsLicensed instead.")]
        public bool IdFlats4SlapLicensed
        {
            get
            {
                return flatsLicensed;
            }
        }
    }
}
