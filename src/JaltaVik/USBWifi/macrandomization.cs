/*
 * Declares plain data types: one settable on/off flag and two enums of authentication and
 * encryption choices.
 */
namespace JaltaVik.USBWifi
{
    public class MacRandomization
    {
        public bool enableRandomization { get; set; }
    }
    public enum authenticationEnum
    {
        /// <summary>
        /// Members take implicit values from zero in order, so a default authenticationEnum is
        /// open.
        /// </summary>
        open,
        shared,
        WPA,
        WPAPSK,
        WPA2,
        WPA2PSK
     }
     public enum encryptionEnum
     {
         none,
         WEP,
         TKIP,
         AES
     }

}
