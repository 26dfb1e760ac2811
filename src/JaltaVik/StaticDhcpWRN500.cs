using System;
using System.Collections.Generic;
using System.Net;
using HtmlAgilityPack;
namespace JaltaVik
{
	/// <summary>
	/// Representation of the StaticDhcp Page on the Pocket WiFi
	/// Router.
	/// </summary>
	internal class StaticDhcpWRN500 : IRouterPage
	{
		public List<StaticDhcpEntry> Entries
		{
			get { return this.entries;}
		}
		
		///<inheritdocs />
		public bool RequirePreparationPage
		{
			get {
				return false;		
			}
		}
		
		///<inheritdocs />
		public string SourceUrl
		{
			get {
				return "/tcpip_staticdhcp.asp";				
			}
		}
		
		
		///<inheritdocs />
		public void SetDefault()
		{
			this.entries.Clear();
		}
		
		/// <summary>
		/// Gets a list of all entries and their info from StaticDhcp page
		/// </summary>
		private static List<StaticDhcpEntry> GetEntries(string html)
		{
            Log.Info("StaticDhcp.GetEntries()");
            var entries = new List<StaticDhcpEntry>();
			
			var doc = new HtmlAgilityPack.HtmlDocument();
			doc.LoadHtml(html);
			HtmlNodeCollection nodes = doc.DocumentNode.SelectNodes("//tr");
			
			// Reservation rows begin after the page's first nine rows, so ten rows is the least
			// that can hold any entry.
			if (nodes == null || nodes.Count < 10)
			{
				return entries;
            }

			// Starts at index 9 and stops before the last row, so the last row is never read as an
			// entry.
			for (int i = 9; i < nodes.Count - 1; i++)
			{
				var node = nodes[i];
				
				var childNodes = node.SelectNodes("td");

                // The fourth cell is required but not stored; rows with fewer cells are logged and
                // skipped.
                if (childNodes == null || childNodes.Count < 4)
				{
                    Log.Info("There were less than 4 fields in the staticdhcp entry: {0}", node.InnerHtml);
					continue;
				}

                var entry = new StaticDhcpEntry();
                entry.IP = childNodes[0].InnerText;
                // Dashes are removed so a MAC such as "00-11-22-33-44-55" is kept as
                // "001122334455".
                entry.MAC = childNodes[1].InnerText.Replace("-", "").Trim();
                entry.Comment = childNodes[2].InnerText;
                entries.Add(entry);
				
            }
			
			return entries;
		}

		
		///<inheritdocs />
		public string Description
		{
			get {
				var desc = new List<string>();
                desc.Add("StaticDhcpEntries:" + this.entries.Count.ToString());
				foreach (var entry in this.entries)
				{
					desc.Add(string.Format("StaticDhcpEntry: {0} {1} {2}", 
						entry.IP, 
						entry.MAC, 
						entry.Comment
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
        /// A list of all StaticDhcpEntries found in raw html text
        /// </summary>
        private List<StaticDhcpEntry> entries = new List<StaticDhcpEntry>();

        /// <summary>
        /// Parses a Router page string into a new StaticDhcp.
        /// </summary>
        /// <returns>
        /// True if no parse errors were found; the errors are given in the errors list.
        /// </returns>
        public bool Parse(string page, out List<string> errors)
        {
            errors = new List<string>();

            this.entries = GetEntries(page);
            
            return errors.Count == 0;
        }

        public static string CreateDeleteSubmitString()
        {
            var strings = new List<string>();
            // Deletes every reservation at once; no form here removes a single entry.
            strings.Add("deleteAllRsvIP=Delete+All&submit-url=%2Ftcpip_staticdhcp.asp");
            return string.Join("&", strings.ToArray());
        }
        
        public static string CreateAddSubmitString(IPAddress address, string mac)
        {
            var strings = new List<string>();
            // The address and MAC go in unescaped, and every entry gets the hostname "Manikin".
            strings.Add(string.Format("static_dhcp=1&ip_addr={0}&mac_addr={1}&hostname=Manikin&addRsvIP=Apply+Changes&submit-url=%2Ftcpip_staticdhcp.asp", address, mac));
            return string.Join("&", strings.ToArray());
        }
	}
}
