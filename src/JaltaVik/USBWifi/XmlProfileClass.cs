/*
 * Maps WLAN profile XML onto classes for XmlSerializer. A ComputerConfiguration holds
 * NetworkConfig entries, each entry holds WLANProfile elements, and those nest the SSID,
 * connection mode and MSM security settings down to the 802.1X and EAP configuration. Property
 * names become element names, which is why many members are lowercase. XmlElement namespaces place
 * the EAP-related elements in their own namespaces, and ShouldSerialize methods drop optional
 * values that are not set. WifiNetworkItem stands apart as an immutable record of one scanned
 * network.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace JaltaVik.USBWifi
{
    public class ComputerConfiguration
    {
        /// <summary>
        /// With XmlElement on a list, the items are written as repeated NetworkConfig elements
        /// directly under the parent, with no wrapper element.
        /// </summary>
        [XmlElement(ElementName = "NetworkConfig")]
        public List<NetworkConfigStruct> NetworkConfig { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor. NetworkConfig stays null until
        /// it is assigned or filled by deserialization.
        /// </summary>
        public ComputerConfiguration()
        {
        }
    }
    /// <summary>
    /// The XmlRoot name and namespace apply only when this type is serialized as the document root.
    /// Nested under ComputerConfiguration, the XmlElement attribute on the property names it
    /// instead.
    /// </summary>
    [XmlRoot("NetworkConfig", Namespace = "http://www.microsoft.com/networking/WLAN/profile/v1")]
    public class NetworkConfigStruct
    {
        public string PartOfCaptionName { get; set; }

        [XmlElement(ElementName = "WLANProfile")]
        public List<WLANProfile> WLANProfile { get; set; }
    }

    /// <summary>
    /// Specifies a Wi-Fi network.
    /// </summary>
    public class WifiNetworkItem
    {
        /// <summary>
        /// The SSID.
        /// </summary>
        private readonly string _name = "";

        /// <summary>
        /// These initializers never survive, because the only constructor assigns every field.
        /// </summary>
        private readonly bool _requiresPassword = true;

        private readonly int _strength;

        private readonly bool _connected;

        private readonly bool _unavailableDefault;

        private readonly bool _requiresUser;

        public bool IsConnected
        {
            get
            {
                return _connected;
            }
        }

        public string SSID
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Gets the network strength as a quality level.
        /// </summary>
        public int Quality
        {
            get
            {
                // Integer division maps strength to quality steps. For example, 100 gives 115/25 =
                // 4, 60 gives 3, 35 gives 2, 10 gives 1 and 9 gives 0.
                return (_strength + 15) / 25;
            }
        }

        public bool UnavailableDefault
        {
            get
            {
                return _unavailableDefault;
            }
        }

        public bool NeedsPassword
        {
            get
            {
                return _requiresPassword;
            }
        }

        /// <summary>
        /// unavailableDefault may be omitted and then is false. Every field is readonly and fixed
        /// once the constructor finishes.
        /// </summary>
        public WifiNetworkItem(
            string name,
            int strength, 
            bool connected, 
            bool requiresPassword, 
            bool requiresUser, 
            bool unavailableDefault = false)
        {
            this._name = name;
            this._strength = strength;
            this._connected = connected;
            this._unavailableDefault = unavailableDefault;
            this._requiresPassword = requiresPassword;
            this._requiresUser = requiresUser;
        }
    }

    public class WLANProfile
    {
        /// <summary>
        /// XML names are case-sensitive, so these lowercase property names must match the profile's
        /// element names exactly, including name, connectionType and connectionMode.
        /// </summary>
        public string name { get; set; }

        public SSIDConfig SSIDConfig { get; set; }

        public string connectionType { get; set; }
        public string connectionMode { get; set; }

        public MSM MSM { get; set; }
    }

    public class MSM
    {
        public security security { get; set; }
    }

    public class security
    {
        public authEncryption authEncryption { get; set; }

        public sharedKey sharedKey { get; set; }

        public string PMKCacheMode { get; set; }

        /// <summary>
        /// XmlSerializer calls ShouldSerializeX before writing X. Here a null PMKCacheMode leaves
        /// the element out.
        /// </summary>
        public bool ShouldSerializePMKCacheMode()
        {
            return PMKCacheMode != null;
        }

        /// <summary>
        /// Each nullable value is paired with a HasValue check, so an unset TTL or size is left out
        /// of the XML.
        /// </summary>
        public int? PMKCacheTTL { get; set; }

        public bool ShouldSerializePMKCacheTTL()
        {
            return PMKCacheTTL.HasValue;
        }

        public int? PMKCacheSize { get; set; }

        public bool ShouldSerializePMKCacheSize()
        {
            return PMKCacheSize.HasValue;
        }

        public string preAuthMode { get; set; }

        [XmlElement(Namespace = "http://www.microsoft.com/networking/OneX/v1")]
        public OneX OneX { get; set; }
    }
    public class OneX
    {
        /// <summary>
        /// A non-nullable bool is always written, so false still appears as an element. The same
        /// holds for useOneX and the PeapExtensions flags.
        /// </summary>
        public bool cacheUserData { get; set; }

        public string authMode { get; set; }

        public EAPConfig EAPConfig { get; set; }
    }
    public class EAPConfig
    {
        [XmlElement(Namespace = "http://www.microsoft.com/provisioning/EapHostConfig")]
        public EapHostConfig EapHostConfig { get; set; }
    }
    public class EapHostConfig
    {
        public EapMethod EapMethod { get; set; }

        [XmlElement(Namespace = "http://www.microsoft.com/provisioning/EapHostConfig")]
        public Config Config { get; set; }
    }

    public class Config
    {
        [XmlElement(Namespace = "http://www.microsoft.com/provisioning/BaseEapConnectionPropertiesV1")]
        public Eap Eap { get; set; }
    }

    /// <summary>
    /// Eap and EapType contain each other, so each Eap element can carry an inner method's
    /// description one level deeper.
    /// </summary>
    public class Eap
    {
        public int Type { get; set; }

        [XmlElement(Namespace = "http://www.microsoft.com/provisioning/MsPeapConnectionPropertiesV1")]
        public EapType EapType { get; set; }

        /// <summary>
        /// Both properties produce an element named EapType, and only their namespaces tell them
        /// apart. The second property is named explicitly because its property name differs.
        /// </summary>
        [XmlElement("EapType", Namespace = "http://www.microsoft.com/provisioning/MsChapV2ConnectionPropertiesV1")]
        public EapType EapTypeMsChap { get; set; }
    }

    public class EapType
    {
        public ServerValidation ServerValidation { get; set; }

        public bool? FastReconnect { get; set; }

        public bool ShouldSerializeFastReconnect()
        {
            return FastReconnect.HasValue;
        }

        public bool? InnerEapOptional { get; set; }

        public bool ShouldSerializeInnerEapOptional()
        {
            return InnerEapOptional.HasValue;
        }

        [XmlElement(Namespace = "http://www.microsoft.com/provisioning/BaseEapConnectionPropertiesV1")]
        public Eap Eap { get; set; }
        public bool? EnableQuarantineChecks { get; set; }

        public bool ShouldSerializeEnableQuarantineChecks()
        {
            return EnableQuarantineChecks.HasValue;
        }
        public bool? RequireCryptoBinding { get; set; }

        public bool ShouldSerializeRequireCryptoBinding()
        {
            return RequireCryptoBinding.HasValue;
        }

        public PeapExtensions PeapExtensions { get; set; }
        public bool? UseWinLogonCredentials { get; set; }

        public bool ShouldSerializeUseWinLogonCredentials()
        {
            return UseWinLogonCredentials.HasValue;
        }
    }

    public class PeapExtensions
    {
        [XmlElement(Namespace = "http://www.microsoft.com/provisioning/MsPeapConnectionPropertiesV2")]
        public bool PerformServerValidation { get; set; }

        [XmlElement(Namespace = "http://www.microsoft.com/provisioning/MsPeapConnectionPropertiesV2")]
        public bool AcceptServerName { get; set; }

        [XmlElement(Namespace = "http://www.microsoft.com/provisioning/MsPeapConnectionPropertiesV2")]
        public PeapExtensionsV2 PeapExtensionsV2 { get; set; }
    }

    public class PeapExtensionsV2
    {
        [XmlElement(Namespace = "http://www.microsoft.com/provisioning/MsPeapConnectionPropertiesV3")]
        public bool AllowPromptingWhenServerCANotFound { get; set; }
    }

    public class ServerValidation
    {
        public bool DisableUserPromptForServerValidation { get; set; }
        /// <summary>
        /// Without XmlElement, the list is written inside a ServerNames wrapper with one string
        /// child element per name.
        /// </summary>
        public List<string> ServerNames { get; set; }
    }

    public class EapMethod
    {
        [XmlElement(Namespace = "http://www.microsoft.com/provisioning/EapCommon")]
        public int Type { get; set; }

        [XmlElement(Namespace = "http://www.microsoft.com/provisioning/EapCommon")]
        public int VendorId { get; set; }

        [XmlElement(Namespace = "http://www.microsoft.com/provisioning/EapCommon")]
        public int VendorType { get; set; }

        [XmlElement(Namespace = "http://www.microsoft.com/provisioning/EapCommon")]
        public int AuthorId { get; set; }
    }

    public class sharedKey
    {
        public string keyType { get; set; }
        /// <summary>
        /// The element is named protected, which is a C# keyword, so the property carries a
        /// different name and the attribute supplies the element name.
        /// </summary>
        [XmlElement("protected")]
        public Boolean Protected { get; set; }
        public string keyMaterial { get; set; }
    }

    public class authEncryption
    {
        public string authentication { get; set; }

        public string encryption { get; set; }

        public bool useOneX { get; set; }
    }
    public class SSIDConfig
    {
        public SSID SSID { get; set; }
    }

    public class SSID
    {
        public string name { get; set; }
    }
}
