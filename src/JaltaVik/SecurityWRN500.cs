/*
 * Models the router's wireless security page. Parse pulls the current settings out of the page's
 * script assignments with regular expressions and stores them in private fields, SetDefault resets
 * those fields, and Description prints them. Two static helpers work on a separate
 * SecuritySettings object. CreateSecuritySettingsFromSite maps a scanned Site's submit values to
 * encryption and cipher choices, and CreateSubmitString turns a SecuritySettings into an
 * ampersand-joined form body for the router. The parsed fields and the static helpers share no
 * state.
 */
using System;
using System.Collections.Generic;

namespace JaltaVik
{
	/// <summary>
	/// The Security tab on the air5
	/// </summary>
	internal class SecurityWRN500 : IRouterPage
	{
        /// <summary>
        /// The apparent encryption setting for this WLAN
        /// </summary>
		private EncryptionEnum encryption;
        
		/// <summary>
		/// The apparent WPA cipher
		/// </summary>
        private WpaCipherEnum wpaCipher;
        
		/// <summary>
		/// The apparent RSN/WPA2-cipher
		/// </summary>
        private WpaCipherEnum wpa2Cipher;

        /// <summary>
        /// The apparent WPA security mode
        /// </summary>
        private WpaFormatEnum wpaFormat;

        /// <summary>
        /// The apparent WEP security length
        /// </summary>
        private WepKeyLengthEnum wepKeyLength;

        /// <summary>
        /// The apparent WEP security format
        /// </summary>
        private WepFormatEnum wepFormat;

        /// <summary>
        /// The apparent WEP security authentication type
        /// </summary>
        private WepAuthEnum wepAuth;

		/// <summary>
		/// The apparent WEP security password
		/// </summary>
		private string wepPassphrase;


		/// <summary>
		/// The apparent WPA security password
		/// </summary>
		private string wpaPassphrase;

		/// <summary>
		/// The apparent WLAN number
		/// </summary>
		private int wlanNum;
		
        /// <summary>
        /// The current WPA Passphrase
        /// </summary>
        public string WpaPassphrase
        {
            get {
                return this.wpaPassphrase;
            }
        }
		
        
        /// <summary>
        /// The current wlan number
        /// </summary>
        public int WlanNum
        {
            get {
                return this.wlanNum;
            }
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
				return "/wlsecurity_all.asp";			
			}
		}
	
		///<inheritdocs />
		public void SetDefault()
		{
			// These values stay in place until Parse overwrites them, and Parse keeps any of them
			// whose pattern fails to match.
			this.encryption = EncryptionEnum.WPA2;
			this.wpaCipher =  WpaCipherEnum.AES;
			this.wpa2Cipher = WpaCipherEnum.AES;
			this.wpaFormat = WpaFormatEnum.Passphrase;
			this.wepKeyLength = WepKeyLengthEnum.KeyLength128Bit;
			this.wepFormat = WepFormatEnum.ASCII;
			this.wepAuth = WepAuthEnum.Auto;
			this.wepPassphrase = "";
			this.wpaPassphrase = "SimMan3G";
            this.wlanNum = 0;
        }
		
		///<inheritdocs />
		public string Description
		{
			get {
				// Each setting becomes a Name:Value line, using the enum member names from
				// ToString. WlanNum comes first, and neither passphrase is included.
				return "WlanNum:" + this.wlanNum.ToString() + Environment.NewLine +
					"Encryption:" + this.encryption.ToString() + Environment.NewLine +
					"WpaCipher:" + this.wpaCipher.ToString() + Environment.NewLine +
					"Wpa2Cipher:" + this.wpa2Cipher.ToString() + Environment.NewLine +
					"WpaFormat:" + this.wpaFormat.ToString() + Environment.NewLine +
					"WepKeyLength:" + this.wepKeyLength.ToString() + Environment.NewLine +
					"WepFormat:" + this.wepFormat.ToString() + Environment.NewLine +
					"WepAuth:" + this.wepAuth.ToString();
			}
		}

        /// <summary>
        /// Parses a Router page string into a new WRN500SecurityPage.
        /// </summary>
        /// <returns>
        /// True if no parse errors were found; the errors are given in the errors list.
        /// </returns>
        public bool Parse(string page, out List<string> errors)
        {
            // A failed field adds one message and parsing goes on, so one call can report several
            // failures. The result is true only when no message was added.
            errors = new List<string>();

            // The capture admits a single digit followed directly by a semicolon, so wlan_idx=1;
            // gives 1, while a two-digit index such as 10; does not match the pattern.
            var r = Tools.GetRegex(page, "var wlan_idx=([0-9]);");
            if (r == null)
            {
                errors.Add("Failed to parse encryption in security page");
            }
            else
            {
                // int.Parse gets a one-digit capture, so it receives a value from 0 to 9.
                this.wlanNum = int.Parse(r);
            }

            // A nonzero index is only logged and is not added to errors. On a failed match the
            // previous value remains and is still used to build the next pattern.
            if (this.wlanNum != 0)
            {
                Log.Error("wlanNum is {0} but should have been zero in the basic page.", this.wlanNum);
            }

            // The field name is built from the index. For example, wlanNum 0 searches for
            // dF.pskValue0.value="...";, and wlanNum 2 searches for dF.pskValue2.
            r = Tools.GetRegex(page, "dF.pskValue" + this.wlanNum.ToString() + ".value=\"(.*)\";");
            if (r == null)
            {
                errors.Add("Failed to parse wpa passphrase in security page");
            }
            else
            {
                this.wpaPassphrase = r;
            }
            
            // Each numeric capture is converted straight into its field by Tools.Enum_TryParse. A
            // failure adds its own message and does not stop the later fields from being parsed.
            r = Tools.GetRegex(page, "mode=\"([0-9]+)\";");
            if (!Tools.Enum_TryParse(r, out this.encryption))
            {
                errors.Add("Failed to parse encryption in security page");
            }

            r = Tools.GetRegex(page, "wlan_auth=\"([0-9]+)\";");
            if (!Tools.Enum_TryParse(r, out this.wepAuth))
            {
                errors.Add("Failed to parse wep auth in security page");
            }

            r = Tools.GetRegex(page, "wep_key_fmt=\"([0-9]+)\";");
            if (!Tools.Enum_TryParse(r, out this.wepFormat))
            {
                errors.Add("Failed to parse wep key format  in security page");
            }

            r = Tools.GetRegex(page, "wepmode=\"([0-9]+)\";");
            if (!Tools.Enum_TryParse(r, out this.wepKeyLength))
            {
                errors.Add("Failed to parse wep key length in security page");
            }

            r = Tools.GetRegex(page, "wpa_cipher=\"([0-9]+)\";");
            if (!Tools.Enum_TryParse(r, out this.wpaCipher))
            {
                errors.Add("Failed to parse wpa cipher in security page");
            }

            r = Tools.GetRegex(page, "wpa2_cipher=\"([0-9]+)\";");
            if (!Tools.Enum_TryParse(r, out this.wpa2Cipher))
            {
                errors.Add("Failed to parse wpa2 cipher in security page");
            }

            r = Tools.GetRegex(page, "psk_fmt=\"([0-9]+)\";");
            if (!Tools.Enum_TryParse(r, out this.wpaFormat))
            {
                errors.Add("Failed to parse wpa format in security page");
            }

            return errors.Count == 0;
        }

        /// <summary>
        /// Pairs are joined with &amp; in the order they are added. Only the two passphrases are
        /// percent-escaped, and every other value is either a fixed literal or an enum's name or
        /// number, always for SSID index 0.
        /// </summary>
        public static string CreateSubmitString(SecuritySettings s)
        {
            var items = new List<string>();

            items.Add("SSID_Setting=" + "0"); // Just one SSID
            items.Add("wpaAuth0=psk");

            // Any cipher other than AES or TKIP, for example Both, sends the key twice:
            // ciphersuite0=tkip&ciphersuite0=aes.
            if (s.WpaCipher == WpaCipherEnum.AES)
                items.Add("ciphersuite0=aes");
            else if (s.WpaCipher == WpaCipherEnum.TKIP)
                items.Add("ciphersuite0=tkip");
            else
            {
                items.Add("ciphersuite0=tkip");
                items.Add("ciphersuite0=aes");
            }

            if (s.Wpa2Cipher == WpaCipherEnum.AES)
                items.Add("wpa2ciphersuite0=aes");
            else if (s.Wpa2Cipher == WpaCipherEnum.TKIP)
                items.Add("wpa2ciphersuite0=tkip");
            else
            {
                items.Add("wpa2ciphersuite0=tkip");
                items.Add("wpa2ciphersuite0=aes");
            }

            items.Add("wapiAuth0=psk");
            items.Add("wps_clear_configure_by_reg0=0");
            items.Add("wlan_ssid=0"); // Just one SSID
            items.Add("wlan_ssid_id=0"); // Just one SSID

            // Encryption type
            items.Add("method0=" + ((int)s.Encryption).ToString());
						
			// WEP authentication
			if (s.WepAuth == WepAuthEnum.Auto)
			{
                // If WepAuth matches none of the three values, no authType pair is sent at all.
                items.Add("authType=auto");
			}
			else if (s.WepAuth == WepAuthEnum.Open)
			{
				items.Add("authType=open");
			}
			else if (s.WepAuth == WepAuthEnum.Shared)
			{
				items.Add("authType=shared");
			}

			// WEP key length
			items.Add("wepKeyLen0=" + (s.WepKeyLength == WepKeyLengthEnum.KeyLength128Bit ? "wep128" : "wep64")); 
			items.Add("wlan_wepkeyfmt=");
			items.Add("wlan_wepdefaultkey=");
			items.Add("wlan_wepkey=");
            items.Add("wepEnabled0=ON");
            // length0, format0 and method0 send the enums' integer values. wepKeyLen0 sends a text
            // name instead, and any length other than 128-bit becomes wep64.
            items.Add("length0=" + ((int)s.WepKeyLength).ToString());
            items.Add("format0=" + ((int)s.WepFormat).ToString());


			// The WEP key
			// If we're just saving presets, don't overwrite. This is recognized by the 
			// length of the password. We can't set the wep password to blank, since router
			// will throw HTTP error 500. 
			if (string.IsNullOrEmpty(s.WepPassphrase))
			{
			    // The placeholder lengths of 13 and 5 characters match ASCII WEP keys for 128-bit
			    // and 64-bit keys.
			    if (s.WepKeyLength == WepKeyLengthEnum.KeyLength128Bit)
			    {
					items.Add("key0=" + "*************"); // Just filling up with stars here.
				}
				else
				{
					items.Add("key0=" + "*****"); // Just filling up with stars here.
			    }
			}
			else
			{
                // Escaping keeps & and = inside the key from splitting the form body; for example,
                // a&b is sent as a%26b.
                items.Add("key0=" + Uri.EscapeDataString(s.WepPassphrase));
			}

			items.Add("pskFormat0=" + ((int)s.WpaFormat).ToString());
            // Uri.EscapeDataString throws ArgumentNullException on null, so WpaPassphrase must be
            // set, though it may be empty.
            items.Add("pskValue0=" + Uri.EscapeDataString(s.WpaPassphrase));
            items.Add("preAuth0=");
            items.Add("radiusIP0=");
            // The RADIUS and EAP fields are sent with empty or default values. 1812 is the
            // standard RADIUS authentication port.
            items.Add("radiusPort0=1812");
            items.Add("radiusPass0=");
            items.Add("use1x0=OFF");
            items.Add("eapType0=0");
            items.Add("eapInsideType0=0");
            items.Add("eapUserId0=");
            items.Add("radiusUserName0=");
            items.Add("radiusUserPass0=");
            items.Add("radiusUserCertPass0=");
            items.Add("wapiPskFormat0=0");
            items.Add("wapiPskValue0=");
            items.Add("wapiASIP0=");
            // The value is already percent-encoded; %2F is a slash.
            items.Add("submit-url=%2Fwlsecurity.asp");
            return string.Join("&", items.ToArray());
		}

        /// <summary>
        /// A null site returns a freshly constructed SecuritySettings. A non-null site must have at
        /// least five Submit entries, or the index reads throw ArgumentOutOfRangeException.
        /// </summary>
        public static SecuritySettings CreateSecuritySettingsFromSite(Site site)
        {
            SecuritySettings s = new SecuritySettings();
            if (site != null)
            {
                var encrypt = site.Submit[2].Value;
                var wpaTkipAes = site.Submit[3].Value;
                var wpa2TkipAes = site.Submit[4].Value;

                // WPA2 is tested before WPA because any string containing WPA2 also contains WPA.
                // Contains is case-sensitive, and a value matching none of the branches leaves
                // Encryption as the constructor set it.
                if (encrypt == "no")
                {
                    s.Encryption = EncryptionEnum.Disabled;
                }
                else if (encrypt.Contains("WEP"))
                {
                    s.Encryption = EncryptionEnum.WEP;
                }
                else if (encrypt.Contains("WPA2"))
                {
                    s.Encryption = EncryptionEnum.WPA2;
                    // Only an exact tkip or aes selects a single cipher, and anything else becomes
                    // Both. These compared values are the escaped strings the site survey stored.
                    if (wpa2TkipAes == "tkip")
                        s.Wpa2Cipher = WpaCipherEnum.TKIP;
                    else if (wpa2TkipAes == "aes")
                        s.Wpa2Cipher = WpaCipherEnum.AES;
                    else
                        s.Wpa2Cipher = WpaCipherEnum.Both;
                }
                else if (encrypt.Contains("WPA"))
                {
                    // This branch sets only WpaCipher, and the WPA2 branch sets only Wpa2Cipher,
                    // so the other cipher keeps its constructed value.
                    s.Encryption = EncryptionEnum.WPA;
                    if (wpaTkipAes == "tkip")
                        s.WpaCipher = WpaCipherEnum.TKIP;
                    else if (wpaTkipAes == "aes")
                        s.WpaCipher = WpaCipherEnum.AES;
                    else
                        s.WpaCipher = WpaCipherEnum.Both;
                }
            }

            return s;
        }

	}
}
