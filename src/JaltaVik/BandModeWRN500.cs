/*
 * Reads the wireless band mode from the router's band mode page and builds the form string that
 * sets it. Parse takes the number after "wlBandMode = " and keeps it only if it names a
 * BandModeEnum member, and SetDefault supplies a fallback value.
 */
using System.Collections.Generic;

namespace JaltaVik
{
    class BandModeWRN500 : IRouterPage
    {
        // instance state
        private BandModeEnum bandMode;

        public BandModeEnum BandMode { get { return bandMode; } }
        public void SetDefault()
        {
            bandMode = BandModeEnum.SelectiveMode;
        }
        public string Description
        {
            get 
            {
                return "BandMode:" + bandMode.ToString();
            }
        }
        public bool RequirePreparationPage
        {
            get { return false; }
        }
        public string SourceUrl
        {
            get { return "/wlbandmode.asp"; }
        }
        /// <summary>
        /// If parsing fails, bandMode keeps whatever it held before, because Enum_TryParse writes
        /// through ref only on success.
        /// </summary>
        public bool Parse(string page, out List<string> errors)
        {
            errors = new List<string>();

            // e.g. var wlBandMode = 3 ;
            if (!Tools.Enum_TryParse<BandModeEnum>(Tools.GetRegex(page, "wlBandMode = ([0-9]+) ;"), ref bandMode))
            {
                errors.Add("Failed to parse band mode in band mode page");
            }

            return errors.Count == 0;
        }

        public static string CreateSubmitString(BandSupportEnum supportedBand)
        {
            // wlBandMode is fixed at 3 whatever the argument is; only band_mode_24g_on varies,
            // "enable" for Band2G and "disable" for every other value.
            return string.Format("wlBandMode={0}" +
                "&band_mode_24g_on={1}" +
                "&submit-url=%2Fwlbandmode.asp" +
                "&apply=Apply+Changes",
                3.ToString(),
                supportedBand == BandSupportEnum.Band2G ? "enable" : "disable"); 
        }

        public BandModeWRN500()
        {
        }
    }
}
