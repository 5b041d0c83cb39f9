/*
 * Sends a short internal text message to another extension through the PABX and reports the result
 * through the success or failure callback, always setting
 * PABXCommunicationManager.Instance.Message first. Execute builds a 15-byte header, appends a
 * payload that puts the message text and the destination name in fixed slots, sends it and waits
 * for the matching reply. rxRespMsgTexto turns the reply's result code into the resposta text, and
 * Execute then compares that text with known strings to choose the callback.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace Tallelio.Shared
{
	public class TIMsgService : IPABXService
	{
		public static readonly int TAM_MAX_MSG_TEXTO = 22;
		public static readonly int TAM_MAX_DESTINO_MSG = 10;

		private string message;
		private string receiver;
		private string resposta;

		Action success;
		Action failure;

		public TIMsgService(Action success, Action failure, string message, string receiver)
		{
			this.success = success;
			this.failure = failure;
			this.message = message;
			this.receiver = receiver;
		}

		public void Execute(Socket socket)
		{
			// The origin and destination fields both carry the caller's own DNS index, and the
			// receiver is named as text in the payload instead.
			int IdDestino = PABXCommunicationManager.Instance.indiceDNSRamal;

			byte[] group = Util.IntToBytes(RxTxConsts.GG_FRM_GRP_IOCTR);
			byte[] ioctr = Util.IntToBytes(RxTxConsts.OO_IOCTR_MENSAGEM_TEXTO);
			byte[] dnsorg = Util.IntToBytes(IdDestino);
			byte[] dnsdest = Util.IntToBytes(IdDestino);

			byte[] PackTxIoctrSender = new byte[]{
				RxTxConsts.ZZ_BYTE_SINCRONISMO,
				0,
				0,
				group[0],
				group[1],
				ioctr[0],
				ioctr[1],
				dnsorg[0],
			    dnsorg[1],
			    0,
				0,
			    dnsdest[0],
			    dnsdest[1],
			    0,
				0
			   };

			byte[] response;

			// len and len2 set the slot widths, each one byte larger than its maximum; the byte
			// arrays themselves come from GetBytes and can be of any length.
			int len = TAM_MAX_MSG_TEXTO + 1;
			byte[] pMsgTexto = new byte[len];
			// ISO-8859-1 gives one byte per character, and characters it can't map are replaced,
			// so the byte count equals the character count.
			pMsgTexto = Encoding.GetEncoding("ISO-8859-1").GetBytes(message);

			int len2 = RxTxConsts.TAM_MAX_NOME_PORTA + 1;
			byte[] pDestino = new byte[len2];
			pDestino = Encoding.ASCII.GetBytes(receiver);

			// The payload width is rounded up to an even number; with len 23, a name slot of 12
			// would give 35, which becomes 36.
			int len3 = len + len2;

			if (len3 % 2 != 0) len3++;

			// The array starts zero-filled, so text shorter than its slot is padded with zeros and
			// the destination always starts at offset len.
			byte[] msg = new byte[len3];

			// These copies run before the try block, so a message or receiver longer than its slot
			// throws out of Execute and no callback runs.
			for (int i = 0; i < pMsgTexto.Length; i++)
			{
				msg[i] = pMsgTexto[i];
			}

			for (int i = 0; i < pDestino.Length; i++)
			{
				msg[len + i] = pDestino[i];
			}


			byte[] resultado = new byte[PackTxIoctrSender.Length + len3];
			PackTxIoctrSender.CopyTo(resultado, 0);
			msg.CopyTo(resultado, PackTxIoctrSender.Length);


			// Bytes 1 and 2 hold the total length minus the header count and are written only
			// after the payload is appended.
			byte[] length = Util.IntToBytes(resultado.Length - RxTxConsts.NUM_DADOS_PACOTE_CABECALHO);
			resultado[1] = length[0];
			resultado[2] = length[1];

			// Bytes 9 and 10 hold the payload width plus 4, halved, which is a count of 16-bit
			// words; for example, (36 + 4) / 2 = 20.
			length = Util.IntToBytes((len3 + 4) / 2);
			resultado[9] = length[0];
			resultado[10] = length[1];
			try
			{
				socket.Send(resultado);

				int DNSAPP = 0;
				int status = 0;

				// Waits for the reply to the text-message IOCTR; the reply's DNS index comes back
				// in DNSAPP.
				response = PABXCommunicationManager.Instance.ReceberIoctrl(socket, RxTxConsts.OO_IOCTR_MENSAGEM_TEXTO, 5000, out DNSAPP, out status);

				if (response.Length != 0)
				{
					// A reply carrying a different DNS index is treated as unrecognised and its
					// content is never read.
					if (DNSAPP != PABXCommunicationManager.Instance.indiceDNSRamal)
					{
						PABXCommunicationManager.Instance.Message = "Resposta do envio da mensagem não reconhecida";
						failure();
					}
					else
					{
						rxRespMsgTexto(response);
						// The comparisons use the exact strings set in rxRespMsgTexto, so changing
						// that wording changes the branch taken; every ERRO text falls through to
						// the last branch and is shown as it is.
						if (resposta == "Sem categ Msg TI")
						{
							PABXCommunicationManager.Instance.Message = String.Format("Ramal {0} não tem categoria para enviar mensagem interna", PABXCommunicationManager.Instance.Ramal.nomeramal);
							failure();
						}
						else if (resposta == "Mensagem enviada")
						{
							PABXCommunicationManager.Instance.Message = "Mensagem enviada com sucesso";
							success();
						}
						else
						{
							PABXCommunicationManager.Instance.Message = resposta;
							failure();
						}
					}
				}
				else
				{
					PABXCommunicationManager.Instance.Message = PABXMessages.Timeout;
					failure();
				}
			}
			catch (Exception)
			{
				PABXCommunicationManager.Instance.OnSocketDisconnected();
				PABXCommunicationManager.Instance.Message = "Falha no envio da mensagem.";
				failure();
			}
		}

		/// <summary>
		/// Reply bytes 2 and 3 carry a result code with the low byte first. Codes 1 and 2, and any
		/// code above 5, count as sent, while 0, 3, 4 and 5 produce an error text that names the
		/// receiver.
		/// </summary>
		public void rxRespMsgTexto(byte[] pacoteRx)
		{
			int resultado = Util.BytesToInt(pacoteRx[2], pacoteRx[3]);

			if (resultado == 0)
			{
				resposta = "ERRO: Ramal " + receiver + " não compatível";
				return;
			}
			if (resultado == 1)
			{
				resposta = "Mensagem enviada";
				return;
			}
			if (resultado == 2)
			{
				resposta = "Mensagem enviada";
				return;
			}
			if (resultado == 3)
			{
				resposta = "ERRO: Ramal digital " + receiver + " não conectado";
				return;
			}
			if (resultado == 4)
			{
				resposta = "ERRO: Ramal IP " + receiver + " não registrado";
				return;
			}
			if (resultado == 5)
			{
				resposta = "ERRO: Ramal IP " + receiver + " ocupado";
				return;
			}
			resposta = "Mensagem enviada";
		}
	}
}
