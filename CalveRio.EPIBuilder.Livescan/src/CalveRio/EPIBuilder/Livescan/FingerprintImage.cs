using EPIBUILDER;

namespace CalveRio.EPIBuilder.Livescan
{
    public class FingerprintImage
    {
        public EPIFingerImageType ImageType { get; private set; }

        public IGAImage Image { get; private set; }

        public IEPIFingerImageInfo Info { get; private set; }

        public FingerprintImage(EPIFingerImageType type, IGAImage image, IEPIFingerImageInfo info)
        {
            this.ImageType = type;
            this.Image = image;
            this.Info = info;

            // Set the image type.
            info.ImageType = type;

            // Set the SubImages array from the ImageTypes.
            ImageTypeInfo typeInfo = ImageTypes.Info(type);
            // Adds one sub-image entry per finger of this type, in the order ImageTypes lists
            // them. AcceptImageNoPrompt later reads these entries back by position, so both rely
            // on the same order. Palms other than full palms have no fingers, so no entries.
            foreach (EPIFinger finger in typeInfo.Fingers ?? new EPIFinger[0])
            {
                info.AddSubImageInfo(finger);
            }
        }
    }
}
