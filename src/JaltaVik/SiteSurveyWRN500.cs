using System;
using System.Collections.Generic;
using HtmlAgilityPack;
namespace JaltaVik
{
	/// <summary>
	/// Reads the router's site survey table into Site entries; each entry keeps the form inputs of
	/// its row so a later connect request can reuse them.
	/// </summary>
	internal class SiteSurveyWRN500 : IRouterPage
	{
        /// <summary>
        /// A list of all sites found
        /// </summary>
        public List<Site> Sites
        {
            get { return this.sites;}
        }
		
		///<inheritdocs />
		public bool RequirePreparationPage
		{
			get {
				return true;		
			}
		}
		///<inheritdocs />
		public string SourceUrl
		{
			get {
				return "/pocket_sitesurvey.asp";				
			}
		}
		
		///<inheritdocs />
		public void SetDefault()
		{
            this.sites.Clear();
		}
		
		/// <summary>
		/// Gets a list of all sites and their info from Site survey page
		/// </summary>
		private static List<Site> GetSites(string html)
		{
            Log.Info("SiteSurvey.GetSites()");
            var sites = new List<Site>();
			
			var doc = new HtmlAgilityPack.HtmlDocument();
			doc.LoadHtml(html);
			// SelectNodes returns null, not an empty collection, when the page has no rows at all.
			HtmlNodeCollection nodes = doc.DocumentNode.SelectNodes("//tr");
			
			// A page holding only the two header rows yields an empty list, as does a page with
			// fewer rows or none.
			if (nodes == null || nodes.Count < 2)
			{
				return sites;
			}

			// Remove the first two rows in the list, these are the headers
			nodes.RemoveAt(0);
            nodes.RemoveAt(0);

			foreach (HtmlNode node in nodes)
			{
				// Cells are read by position: SSID, BSSID, channel, type, encryption, signal, then
				// the cell with the row's inputs.
				var childNodes = node.SelectNodes("td");

                // Rows with fewer than seven cells are logged and skipped instead of failing the
                // whole parse.
                if (childNodes == null || childNodes.Count < 7)
				{
                    Log.Info("There were less than 7 fields in the site: {0}", node.InnerHtml);
					continue;
                }

                var site = new Site();
                site.SSID = childNodes[0].InnerText;
                site.BSSID = childNodes[1].InnerText;
				site.Channel = childNodes[2].InnerText;
				site.Type = childNodes[3].InnerText;
				site.Encrypt = childNodes[4].InnerText;
				site.Signal = childNodes[5].InnerText;

				// A row is kept only when its last cell holds input elements; rows without them
				// are dropped quietly.
				var actionNodes = childNodes[6].SelectNodes("input");
				if (actionNodes != null)
				{				
					foreach (var actionNode in actionNodes)
					{
                        // Each input's id and value are stored in page order, the value
                        // percent-escaped for the form body as in Site.CreateDefaultNetwork, and
                        // CreateConnectSubmitString reads them back by index.
                        site.Submit.Add(new KeyValuePair<string, string>(actionNode.Id, Uri.EscapeDataString(actionNode.Attributes["value"].Value)));
					}
					
					sites.Add(site);
				}
			}
			
			return sites;
		}

		
		///<inheritdocs />
		public string Description
		{
			get {
				var desc = new List<string>();
                desc.Add("SiteCount:" + this.sites.Count.ToString());
				foreach (var site in this.sites)
				{
					desc.Add(string.Format("Site: {0} {1} {2} {3} {4} {5} -> {6}", 
                        site.SSID, 
                        site.BSSID, 
                                        site.Channel,
                                        site.Type,
                                        site.Encrypt,
                                        site.Signal,
                        site.Submit
                   ));
                }
				 
				return string.Join(Environment.NewLine, desc.ToArray());
			}
		}
		
		/// <summary>
		/// Validates the default
		/// </summary>
		public bool Validate(out List<string> errors)
		{
			errors = new List<string>();
            return errors.Count == 0;
		}
		
		/// <summary>
		/// A list of all sites found
		/// </summary>
        private List<Site> sites = new List<Site>();

        /// <summary>
        /// Parses a Router page string into a new SiteSurvey.
        /// </summary>
        /// <returns>
        /// True if no parse errors were found; the errors are given in the errors list.
        /// </returns>
        public bool Parse(string page, out List<string> errors)
        {
            errors = new List<string>();

            // Parsing replaces the whole list rather than merging with earlier results.
            this.sites = GetSites(page);
            return errors.Count == 0;
        }

        public static string CreateScanSubmitString()
        {
            var strings = new List<string>();
            // Asks the router to run a fresh scan and then return to the site survey page.
            strings.Add("refresh=Site+Survey&submit-url=%2Fpocket_sitesurvey.asp&ifname=wlan0&special_wlanid=&wizard_flag=&wizard_wlanMode=");
            return string.Join("&", strings.ToArray());
        }

        public static string CreateConnectSubmitString(BandSupportEnum bandSupported,
            Site site,
            string passphrase
            )
        {
            var items = new List<string>();
            
            // The connect form is built from exactly six row inputs, read by index; any other
            // count gives null.
            if (site.Submit.Count != 6)
            {
                Log.Error("Unexpected number of nodes in submit string when connecting to site");
                return null;
            }

            var ssid = site.Submit[0].Value;
            var channel = site.Submit[1].Value;
            var encrypt = site.Submit[2].Value;
            var wpaTkipAes = site.Submit[3].Value;
            var wpa2TkipAes = site.Submit[4].Value;

            // Only the cipher for the detected mode is sent, so the other cipher suite field is
            // left out.
            var wpaCipher = "";
            var wpa2Cipher = "";
            var wpaEncryptAesMethod = 0;
            // WPA2 is tested before WPA because "WPA2" also contains "WPA"; reversing the order
            // would send WPA settings for WPA2 sites.
            if (encrypt == "no")
            {
                wpaEncryptAesMethod = 0;
            }
            else if (encrypt.Contains("WEP"))
            {
                wpaEncryptAesMethod = 1; // wep open system
            }
            else if (encrypt.Contains("WPA2"))
            {
                wpa2Cipher = wpa2TkipAes;
                wpaEncryptAesMethod = 4; // wpa 2 personal
            }
            else if (encrypt.Contains("WPA"))
            {
                wpaCipher = wpaTkipAes;
                wpaEncryptAesMethod = 2; // wpa personal 
            }

            items.Add("pocketAP_ssid=" + ssid); 
            items.Add("pocket_channel=" + channel);
            items.Add("pocket_encrypt=" + site.Encrypt);
            items.Add("pocket_wpa_tkip_aes=" + wpaTkipAes);
            items.Add("pocket_wpa2_tkip_aes=" + wpa2TkipAes);
            items.Add("wepEnabled0=ON");
            items.Add("select=sel0");
            items.Add("wlan_idx=0");
            items.Add("wlanif=wlan0");
            items.Add("band0=10");
            items.Add("mode0=1");
            items.Add("wps_clear_configure_by_reg0=0");
            items.Add("method0=" + wpaEncryptAesMethod.ToString());
            items.Add("length0=1");
            items.Add("format0=1");
            // The WEP key stays empty; only the PSK below carries the passphrase.
            items.Add("key0=");
            items.Add("wpaAuth0=psk");

            if (!string.IsNullOrEmpty(wpaCipher))
                items.Add("wpaciphersuite0=" + wpaCipher);
            if (!string.IsNullOrEmpty(wpa2Cipher))
                items.Add("wpa2ciphersuite0=" + wpa2Cipher);

            items.Add("pskFormat0=0");
            // The passphrase is percent-escaped so characters such as '&' or '=' cannot split the
            // form body.
            items.Add("pskValue0=" + Uri.EscapeDataString(passphrase));
            items.Add("eapType0=0");
            items.Add("eapInsideType0=0");
            items.Add("eapUserId0=");
            items.Add("radiusUserName0=");
            items.Add("radiusUserPass0=");
            items.Add("radiusUserCertPass0=");
            items.Add("wapiPskFormat0=0");
            items.Add("wapiPskValue0=");
            items.Add("wapiASIP0=0.0.0.0");
            items.Add("connect=connect");
            items.Add("submit-url=%2Fwlsurvey.asp");
            return string.Join("&", items.ToArray());
        }
        
		
	}
}
