/*
 * Maps between Band enum values and plain band numbers, using thousands offsets to tell the
 * frequency groups apart: 2000 is added for 2G and 5000 for 5G, and any value above 4000 is
 * treated as 5G.
 */
namespace JaltaVik
{
    public static class BandManager
    {
        public const int Band5GOffset = 5000;
        public const int Band2GOffset = 2000;
        private const Band Band5G_Default = Band.Band_5G_A;
        private const Band Band2G_Default = Band.Band_2G_G;
        private const int BandOffsetFactor = 1000;
        private const int BandBetween2And5G = 4000;

        /// <summary>
        /// Client mode picks the AN or BGN variant of the group; otherwise the A or G variant is
        /// picked.
        /// </summary>
        public static Band GetDefaultBand(BandSupportEnum bandSupported, bool clientMode) => clientMode ? bandSupported == BandSupportEnum.Band5G ? Band.Band_5G_AN : Band.Band_2G_BGN : bandSupported == BandSupportEnum.Band5G ? Band.Band_5G_A : Band.Band_2G_G;

        /// <summary>
        /// Strips the group offset, so a band valued 5036 gives 36.
        /// </summary>
        public static int GetBandNumber(Band band) => (int)band % BandOffsetFactor;

        public static BandSupportEnum GetBandSupport(Band band) => (int)band > BandBetween2And5G ? BandSupportEnum.Band5G : BandSupportEnum.Band2G;

        public static bool TryParseBand(string bandString, BandSupportEnum bandSupport, ref Band band)
        {
            if (!int.TryParse(bandString, out var bandValue))
            {
                return false;
            }

            if (bandSupport == BandSupportEnum.Band5G)
            {
                bandValue += Band5GOffset;
            }
            else if (bandSupport == BandSupportEnum.Band2G)
            {
                bandValue += Band2GOffset;
            }

            // For input "36" with Band5G, the value becomes 5036 and is then parsed as a Band; a
            // bandSupport that is neither group adds no offset.
            if (!Tools.Enum_TryParse(bandValue.ToString(), ref band))
            {
                return false;
            }

            return true;
        }
    }
}
