/*
 * Stores SIP softphone user settings in one lazily created shared instance built on GenericDAL,
 * persisted to UserTallelio.fdb. Both builder methods fill a User from form values plus fixed
 * defaults and pass it to Save, which adds the user or updates it in place and then rewrites the
 * file. The last stored item is treated as the current user, so IsConnected and Logout both depend
 * on the stored list.
 */
using System;
using System.Linq;

namespace Tallelio.Shared
{
	public class UserManager : GenericDAL<User>
	{
		private static UserManager _instance;

		public static UserManager Instance
		{
			get
			{
				if (_instance == null)
					_instance = new UserManager();
				return _instance;
			}
		}

		public User SelectedItem;

		public override string DB_FILE_NAME => "UserTallelio.fdb";

        /// <summary>
        /// Clear empties the list and writes an empty file; any further exception is swallowed
        /// here, so a logout never throws.
        /// </summary>
        public void RemoveItems()
        {
            try
            {
				Clear();
            }
            catch { }
        }

		/// <summary>
		/// Returns the last item in stored order; an empty list, or any failure while loading it,
		/// gives null.
		/// </summary>
		public User ItemUser
		{
			get
			{
				try
				{
					if (Items.Count > 0)
						return Items.Last();
					else
						return null;
				}
                catch
                {
                    return null;
                }
			}
		}

		//PORTASIP SOFTPHONE
		public void AddNewUser(
		string tfUsername, string authName, string displayName, string password, string UserDomain,
		string ip, string port, string ip_Nat, string port_nat, string stunServer, string stunPort, 
		string OutboundServer, string OutboundPort, string typetransport 
            )
		{
			// Fixed defaults are MWI on with a 3600 interval, the retention and conference options
			// off, echo cancellation and gain control on, RTP ports 10000 to 20000, DTMF by SIP
			// INFO and SRTP off.
			User item = new User()
			{
				SIP_user = tfUsername,
				authName = authName,
                displayName = displayName,
				password = password,

				UserDomain = UserDomain,

				SIP_IP = ip,
                SIP_port = port,
                SIP_IP_NAT = ip_Nat,
                SIP_port_NAT = port_nat,

				stunServer = stunServer,
				stunPort = stunPort,

				OutboundServer = OutboundServer,
				OutboundPort = OutboundPort,

				SIP_protocol = typetransport,

                cbMessageMWI = true,
				cbCallRetention = false,
				cbCallWaitingBIP = false,
				cbConferenceManagement = false,
				cbCheckCallWaiting = false,

				comandConference = DefaultCommands.CONFERENCE,
				comandRetention = "4",
				intervalMWI = "3600",

				srtpPolicy = false,
				enableAEC = true,
				enableAGC = true,
				recordAll = false,

				setRtpPortRangeMIN = 10000,
				setRtpPortRangeMax = 20000,
				enableWifiVideo = true,

				comandRetentionControl = "54",
				voiceMail = "#87",

				comandFlash = DefaultCommands.FLASH,

                timeRegisterSecond = "90",
				OperationDTMF = PortSIP.DTMF_METHOD.DTMF_INFO,

				timerSubscript = "3600",
				mwiSubscribeId = "0"
			};
			// This user becomes the current one only if it ends up last in the list that ItemUser
			// reads.
			Save(item);
		}

		public void SaveAccountUser(
			string tfUsername, string authName, string displayName, string password, string UserDomain,
			string ip, string port, string ip_Nat, string port_nat, string stunServer, string stunPort,
			string OutboundServer, string OutboundPort, string typetransport, string rtp_protocol, string rtp_codec, string dtmf,
			string icti_ip, string icti_port, string icti_ip_nat, string icti_port_nat,
            string icti_number, string icti_pass
			)
		{
			// Uses the same defaults as AddNewUser plus the caller's RTP, codec, DTMF and ICTI
			// values; srtpPolicy is true only when rtp_protocol equals "srtp" ignoring case, so
			// "SRTP" turns it on and null leaves it off.
			User item = new User()
			{
				SIP_user = tfUsername,
				authName = authName,
                displayName = displayName,
				password = password,

				UserDomain = UserDomain,

				SIP_IP = ip,
				SIP_port = port,
				SIP_IP_NAT = ip_Nat,
				SIP_port_NAT = port_nat,

				//PORTASIP
				stunServer = stunServer,
				stunPort = stunPort,

				OutboundServer = OutboundServer,
				OutboundPort = OutboundPort,

                SIP_protocol = typetransport,

				RTP_protocol = rtp_protocol,
				RTP_codec = rtp_codec,
				DTMF = dtmf,

                ICTI_IP = icti_ip,
                ICTI_port = icti_port,
                ICTI_IP_NAT = icti_ip_nat,
                ICTI_port_NAT = icti_port_nat,
                ICTI_number = icti_number,
                ICTI_pass = icti_pass,

				cbMessageMWI = true,
				cbCallRetention = false,
				cbCallWaitingBIP = false,
				cbConferenceManagement = false,
				cbCheckCallWaiting = false,

				comandConference = DefaultCommands.CONFERENCE,
				comandRetention = "4",
				intervalMWI = "3600",

				srtpPolicy = rtp_protocol != null && rtp_protocol.ToLower().Equals("srtp"),
				enableAEC = true,
				enableAGC = true,
				recordAll = false,

				setRtpPortRangeMIN = 10000,
				setRtpPortRangeMax = 20000,
				enableWifiVideo = true,

				comandRetentionControl = "54",
				voiceMail = "#87",

				comandFlash = DefaultCommands.FLASH,

				timeRegisterSecond = "90",
				OperationDTMF = PortSIP.DTMF_METHOD.DTMF_INFO,

				timerSubscript = "3600",
				mwiSubscribeId = "0"
			};
			Save(item);
		}

        public void SaveUser(User user)
        {
            Save(user);
		}

		/// <summary>
		/// True while at least one user is stored; Logout empties the list, which turns it false.
		/// </summary>
		public bool IsConnected()
		{
			return this.ItemUser != null;
		}

		public void Logout()
		{
			RemoveItems();
		}
	}
}
