using System;
using System.Collections.Generic;

namespace JaltaVik
{
	/// <summary>
	/// The Status page on the Pocket WiFi router
	/// </summary>
	internal class StatusWRN500 : IRouterPage
	{
		/// <summary>
		/// The apparent connection state
		/// </summary>
		private string connectionState;

		/// <summary>
		/// The apparent firmware version
		/// </summary>
		private string firmwareVersion;

		/// <summary>
		/// Whether the router asks for a restart
		/// </summary>
		private bool requiresRestart;

		/// <summary>
		/// True if the router asks for a restart
		/// </summary>
		public bool RequireRestart
		{
			get {
				return this.requiresRestart;
			}
		}

		///<inheritdocs />
		public string Description
		{
			get {
				return "Firmware:" + this.firmwareVersion + Environment.NewLine +
					"RequiresRestart:" + this.requiresRestart.ToString() + Environment.NewLine +
					"ConnectionState:" + this.connectionState;
			}
		}

		/// <summary>
		/// The current firmware version
		/// </summary>
		public string FirmwareVersion
		{
			get {
				return this.firmwareVersion;
			}
		}

		/// <summary>
		/// True if the router reports that it is connected
		/// </summary>
		public bool IsConnected
		{
			get {
				// Only the exact text "Connected" counts; a missing or unparsed state reads as not
				// connected.
				return this.connectionState != null && this.connectionState == "Connected";
			}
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
				return "/status.asp";
			}
		}

		///<inheritdocs />
		public void SetDefault()
		{
			this.connectionState = null;
			this.firmwareVersion = "";
			this.requiresRestart = false;
		}

        /// <summary>
        /// Parses a Router page string into a new StatusWRN500.
        /// </summary>
        /// <returns>
        /// True if no parse errors were found; the errors are given in the errors list.
        /// </returns>
		public bool Parse(string page, out List<string> errors)
		{
			errors = new List<string>();

			// The pattern depends on the exact cell markup next to the firmware id, spacing
			// included.
			var r = Tools.GetRegex(page, "id=\"Firmware Version\"></td>\\s*<td >(.*)</td>");
			if (r == null)
			{
				errors.Add("Failed to parse firmware version");
			}
			else
			{
				this.firmwareVersion = r;
			}

			r = Tools.GetRegex(page, "state_drv\\[0\\] ='(.*)';");
			if (r == null)
			{
				errors.Add("Failed to parse state");
			}
			else
			{
				this.connectionState = r;
			}

			// The restart flag depends only on this marker being present, and it is set even when
			// other fields fail to parse.
			this.requiresRestart = page.Contains("id=\"Below status");
			return errors.Count == 0;
		}
	}
}
