/*
 * Account and call settings built from a provisioning dictionary. ParseDict copies only the SIP_
 * and ICTI_ values that are present, and resets every other setting to fixed defaults on each
 * call.
 */
using System;
using System.Collections.Generic;
using PortSIP;

namespace Tallelio.Shared
{
	public class User
	{
		public String timeRegisterSecond;
		public String timerSubscript;
		public String mwiSubscribeId;
        public String intervalMWI;
		//properties
		public String authName { get; set; }
		public String displayName { get; set; }
		public String password { get; set; }
		public String UserDomain { get; set; }
		public String stunServer { get; set; }
		public String stunPort { get; set; }
		public String OutboundServer { get; set; }
		public String OutboundPort { get; set; }

		public String SIP_user { get; set; }
		public String SIP_IP { get; set; }
		public String SIP_port { get; set; }
		public String SIP_IP_NAT { get; set; }
		public String SIP_port_NAT { get; set; }

		public String SIP_protocol { get; set; }
		public String RTP_protocol { get; set; }
		public String RTP_codec { get; set; }
		public String DTMF { get; set; }

		public String ICTI_IP { get; set; }
		public String ICTI_port { get; set; }
		public String ICTI_IP_NAT { get; set; }
		public String ICTI_port_NAT { get; set; }
		public String ICTI_number { get; set; }
		public String ICTI_pass { get; set; }


        public String comandConference { get; set; }
        public String comandRetention { get; set; }
        public String comandFlash { get; set; }

        public bool cbMessageMWI { get; set; }
        public bool cbCallRetention { get; set; }
        public bool cbCallWaitingBIP { get; set; }
        public bool cbConferenceManagement { get; set; }
        public bool cbCheckCallWaiting { get; set; }

        public bool srtpPolicy { get; set; }
        public bool enableAEC { get; set; }
        public bool enableAGC { get; set; }
        public bool recordAll { get; set; }
        public bool enableVibration { get; set; }
        public int setRtpPortRangeMIN { get; set; }
        public int setRtpPortRangeMax { get; set; }
        public bool enableWifiVideo { get; set; }

        public String comandRetentionControl { get; set; }
        public String voiceMail { get; set; }

        public PortSIP.DTMF_METHOD OperationDTMF { get; set; }
        public int messageCount { get; set; }


        /// <summary>
        /// Only keys that are present are copied, so a missing key keeps the earlier value of its
        /// property. Values pass through Convert.ToString and EmptyIfNull, so none is stored as
        /// null.
        /// </summary>
        public void ParseDict(IDictionary<String, object> dict)
		{
			if (dict.ContainsKey("SIP_user"))
				SIP_user = EmptyIfNull(Convert.ToString(dict["SIP_user"]));
			if (dict.ContainsKey("SIP_IP"))
				SIP_IP = EmptyIfNull(Convert.ToString(dict["SIP_IP"]));
			if (dict.ContainsKey("SIP_IP_NAT"))
				SIP_IP_NAT = EmptyIfNull(Convert.ToString(dict["SIP_IP_NAT"]));
			// The dictionary key is "SIP_pass" but the value lands in password.
			if (dict.ContainsKey("SIP_pass"))
				password = EmptyIfNull(Convert.ToString(dict["SIP_pass"]));
			if (dict.ContainsKey("SIP_port"))
				SIP_port = EmptyIfNull(Convert.ToString(dict["SIP_port"]));
			if (dict.ContainsKey("SIP_port_NAT"))
				SIP_port_NAT = EmptyIfNull(Convert.ToString(dict["SIP_port_NAT"]));
			if (dict.ContainsKey("SIP_protocol"))
				SIP_protocol = EmptyIfNull(Convert.ToString(dict["SIP_protocol"]));
			if (dict.ContainsKey("RTP_protocol"))
				RTP_protocol = EmptyIfNull(Convert.ToString(dict["RTP_protocol"]));
			if (dict.ContainsKey("RTP_codec"))
				RTP_codec = EmptyIfNull(Convert.ToString(dict["RTP_codec"]));
			if (dict.ContainsKey("DTMF"))
				DTMF = EmptyIfNull(Convert.ToString(dict["DTMF"]));

			if (dict.ContainsKey("ICTI_IP"))
				ICTI_IP = EmptyIfNull(Convert.ToString(dict["ICTI_IP"]));
			if (dict.ContainsKey("ICTI_port"))
				ICTI_port = EmptyIfNull(Convert.ToString(dict["ICTI_port"]));
			if (dict.ContainsKey("ICTI_IP_NAT"))
				ICTI_IP_NAT = EmptyIfNull(Convert.ToString(dict["ICTI_IP_NAT"]));
			if (dict.ContainsKey("ICTI_port_NAT"))
				ICTI_port_NAT = EmptyIfNull(Convert.ToString(dict["ICTI_port_NAT"]));
			if (dict.ContainsKey("ICTI_number"))
				ICTI_number = EmptyIfNull(Convert.ToString(dict["ICTI_number"]));
			if (dict.ContainsKey("ICTI_pass"))
				ICTI_pass = EmptyIfNull(Convert.ToString(dict["ICTI_pass"]));

			// From here on, every value is overwritten on each call, whatever the dictionary
			// holds.
			authName = "";
			displayName = "";
			UserDomain = "";
			stunServer = "";
			stunPort = "0";
			OutboundServer = "";
			OutboundPort = "0";
			cbMessageMWI = true;
			cbCallRetention = false;
			cbCallWaitingBIP = false;
			cbConferenceManagement = false;
			cbCheckCallWaiting = false;
            comandConference = DefaultCommands.CONFERENCE;
            comandRetention = "4";
			// Derived from RTP_protocol, ignoring case: "SRTP" or "srtp" gives true, and anything
			// else, or null, gives false.
			srtpPolicy = (RTP_protocol != null && RTP_protocol.ToLower().Equals("srtp"));
			enableAEC = true;
			enableAGC = true;
			recordAll = false;
			enableVibration = true;
			// The RTP port range defaults to 10000 through 20000.
			setRtpPortRangeMIN = 10000;
			setRtpPortRangeMax = 20000;
			enableWifiVideo = true;
			comandRetentionControl = "54";
			voiceMail = "#87";
			OperationDTMF = DTMF_METHOD.DTMF_INFO;
            comandFlash = DefaultCommands.FLASH;
            // Timer values are kept as strings: register 90, subscribe 3600, MWI 3600.
            timeRegisterSecond = "90";
            timerSubscript = "3600";
            intervalMWI = "3600";
            mwiSubscribeId = "0";
        }

		/// <summary>
		/// Turns null into the empty string; other strings pass through unchanged.
		/// </summary>
		public string EmptyIfNull(String valItem)
		{
			return valItem != null ? valItem : "";
		}

	}
}
