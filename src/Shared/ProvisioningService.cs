/*
 * Asks the PABX for its provisioning data over an open socket. It sends one fixed request, waits
 * up to 5000 ms for the reply, parses the ASCII XML into settings and passes them to the success
 * callback. Every failure path sets PABXCommunicationManager.Message (except a rejected reply) and
 * calls failure.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
namespace Tallelio.Shared
{
	class ProvisioningService : IPABXService
	{
		private Action<Dictionary<string, string>> success;

		private Action failure;

		public ProvisioningService(Action<Dictionary<string, string>> success, Action failure)
		{
			this.success = success;
			this.failure = failure;
		}

		public void Execute(Socket socket)
		{
			if (socket != null)
			{
				if (socket.Connected)
				{
					// Runs only after a successful PABX login and after the DNS index has been
					// received.
					if (PABXCommunicationManager.Instance.bLoginSucesso)
					{
						if (PABXCommunicationManager.Instance.bRxIndiceDNS)
						{
							byte[] h_grpI = Util.IntToBytes(RxTxConsts.GG_FRM_GRP_IOCTR);
							byte[] i_cmd = Util.IntToBytes(RxTxConsts.IOCTRL_COMANDOS_DISCAVEIS);
							byte[] aa_addr = Util.IntToBytes(RxTxConsts.AA_ADDR_SERV_DNS);

							// 11-byte request: sync byte, two length bytes filled in below, then
							// group, command and address (two bytes each) and two zero bytes.
							Byte[] pkt = { RxTxConsts.ZZ_BYTE_SINCRONISMO, 0x00, 0x00, h_grpI[0], h_grpI[1], i_cmd[0], i_cmd[1], aa_addr[0], aa_addr[1], 0x00, 0x00 };
							Byte[] buffer = null;

							// The length field is the total packet size minus the header constant,
							// written into bytes 1 and 2.
							byte[] length = Util.IntToBytes(pkt.Length - RxTxConsts.NUM_DADOS_PACOTE_CABECALHO);
							pkt[1] = length[0];
							pkt[2] = length[1];

							try
							{
								socket.Send(pkt);
								int adr = 0;
								int resp = 0;
								buffer = PABXCommunicationManager.Instance.ReceberIoctrl(socket, RxTxConsts.IOCTRL_COMANDOS_DISCAVEIS, 5000, out adr, out resp);

								// Fails on an empty reply, or on a reply for the DNS address whose
								// response code is not OK.
								if ((buffer.Length == 0) || ((adr == RxTxConsts.AA_ADDR_SERV_DNS) && (resp != RxTxConsts.IOCTR_RESP_OK)))
								{
									failure();
									return;
								}

								String message = Encoding.ASCII.GetString(buffer);
								Dictionary<string, string> newSettings = XmlParser.ParseProvisioningXML(message);

								// Success is optional; the settings are dropped if it is null.
								if (success != null)
								{
									success(newSettings);
								}
							}
							catch (Exception ex)
							{
								Console.WriteLine(ex.Message);

								// A send or receive exception marks the socket disconnected before
								// reporting SendError.
								PABXCommunicationManager.Instance.OnSocketDisconnected();
								PABXCommunicationManager.Instance.Message = PABXMessages.SendError;

								failure();
							}
						}
						else
						{
							PABXCommunicationManager.Instance.Message = PABXMessages.DNSRamalError;

							failure();
							return;
						}
					}
					else
					{
						PABXCommunicationManager.Instance.Message = PABXMessages.NoConnection;

						failure();
						return;
					}
				}
				else
				{
					PABXCommunicationManager.Instance.Message = PABXMessages.NoConnection;

					failure();
					return;
				}
			}
			else
			{
				PABXCommunicationManager.Instance.Message = PABXMessages.NoConnection;

				failure();
			}
		}
	}
}
