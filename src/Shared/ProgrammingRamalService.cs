/*
 * Asks the PABX for this extension's programming over an open socket and passes the XML reply to
 * XmlParser, which stores the parsed Ramal on PABXCommunicationManager. Four preconditions must
 * hold first: a socket, a connected socket, a successful login and a received DNS index. If any
 * fails, it sets a message and returns without sending. A timeout leaves recebeuProgramacaoRamal
 * unchanged, and so does any exception from sending, reading or parsing, which is reported as a
 * disconnect.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace Tallelio.Shared
{
	public class ProgrammingRamalService : IPABXService
	{
		public void Execute(Socket socket)
		{
			if (socket == null)
			{
				PABXCommunicationManager.Instance.Message = PABXMessages.NoConnection;
				return;
			}

			if (!socket.Connected)
			{
				PABXCommunicationManager.Instance.Message = PABXMessages.NoConnection;
				return;
			}

			if (PABXCommunicationManager.Instance.bLoginSucesso == false)
			{
				PABXCommunicationManager.Instance.Message = PABXMessages.NoConnection;
				return;
			}

			if (PABXCommunicationManager.Instance.bRxIndiceDNS == false)
			{
				PABXCommunicationManager.Instance.Message = PABXMessages.DNSRamalError;
				return;
			}

			// Util.IntToBytes splits each value with the low byte first, matching the order the
			// frame fields are laid out in.
			byte[] group = Util.IntToBytes(RxTxConsts.GG_FRM_GRP_IOCTR);
			byte[] ioctr = Util.IntToBytes(RxTxConsts.OO_IOCTR_ATRIA_PRG_RM);
			byte[] dnsapp = Util.IntToBytes(PABXCommunicationManager.Instance.indiceDNSRamal);
			byte[] portApp = Util.IntToBytes(RxTxConsts.DD_PORTA_APP);
			byte[] PackTxIoctrSender = new byte[]{
				RxTxConsts.ZZ_BYTE_SINCRONISMO,
				0,
				0,

				group[0],
				group[1],

				ioctr[0],
				ioctr[1],

				dnsapp[0],
				dnsapp[1],

				2,
				0,

				portApp[0],
				portApp[1],

				0,
				0
		   };

			// The length is written after the frame is built: the 15 frame bytes minus
			// NUM_DADOS_PACOTE_CABECALHO, stored low byte first in bytes 1 and 2.
			byte[] length = Util.IntToBytes(PackTxIoctrSender.Length - RxTxConsts.NUM_DADOS_PACOTE_CABECALHO);
			PackTxIoctrSender[1] = length[0];
			PackTxIoctrSender[2] = length[1];

			try
			{
				socket.Send(PackTxIoctrSender); //send request
				int DNSAPP = 0;
				int status = 0;
				// 5000 is passed as the wait limit for a reply to this same IOCTR code, and an
				// empty array means nothing arrived.
				byte[] response = PABXCommunicationManager.Instance.ReceberIoctrl(socket, RxTxConsts.OO_IOCTR_ATRIA_PRG_RM, 5000, out DNSAPP, out status);

				if (response.Length == 0)
				{
					PABXCommunicationManager.Instance.Message = PABXMessages.Timeout;
					return;
				}

				int i = 0;
				int c = 4;
				// Reply bytes 2 and 3 give the XML length with the low byte first, and the text
				// starts at byte 4; for example, the bytes 0x10 and 0x01 mean 272 bytes.
				int length2 = Util.BytesToInt(response[2], response[3]);
				byte[] utf8 = new byte[length2];

				for (int a = 0; a < utf8.Length; a++)
				{
					utf8[a] = (byte)'0';
				}

				// If the reply holds fewer than 4 + length2 bytes, the index throws, and the catch
				// below reports a send error and disconnects.
				while (i < length2)
				{
					utf8[i] = response[c + i];
					i++;
				}

				XmlParser.ParseProgRamalXML(Encoding.UTF8.GetString(utf8));
				PABXCommunicationManager.Instance.recebeuProgramacaoRamal = true;
			}
			catch (Exception)
			{
				PABXCommunicationManager.Instance.OnSocketDisconnected();
				PABXCommunicationManager.Instance.Message = PABXMessages.SendError;
			}
		}

	}
}
