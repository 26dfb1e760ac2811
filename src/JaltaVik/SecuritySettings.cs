/*
 * Holds wireless security choices as a plain settings object. Its constructor presets WPA2 with
 * AES ciphers, passphrase format, automatic WEP authentication, 128-bit ASCII WEP keys and empty
 * passphrases.
 */
namespace JaltaVik
{
    public class SecuritySettings
    {
        public EncryptionEnum Encryption { get; set; }

        public WpaCipherEnum WpaCipher { get; set; }

        public WpaCipherEnum Wpa2Cipher { get; set; }

        public WpaFormatEnum WpaFormat { get; set; }

        public WepAuthEnum WepAuth { get; set; }

        public WepKeyLengthEnum WepKeyLength { get; set; }

        public WepFormatEnum WepFormat { get; set; }

        public string WepPassphrase { get; set; }

        public string WpaPassphrase { get; set; }

        /// <summary>
        /// Every property is settable, so these presets apply only until a caller overwrites them.
        /// </summary>
        public SecuritySettings()
        {
            Encryption = EncryptionEnum.WPA2;
            WpaCipher = WpaCipherEnum.AES;
            Wpa2Cipher = WpaCipherEnum.AES;
            WpaFormat = WpaFormatEnum.Passphrase;
            WepAuth = WepAuthEnum.Auto;
            WepKeyLength = WepKeyLengthEnum.KeyLength128Bit;
            WepFormat = WepFormatEnum.ASCII;
            WepPassphrase = "";
            WpaPassphrase = "";
        }
    }
}
