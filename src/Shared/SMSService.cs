/*
 * Sends one SMS request to the PABX and reports the result through the success or failure
 * callback, leaving a text in the manager's Message. Execute puts a fixed header in front of the
 * body from montaPacoteSms, patches the length fields and sends the frame on the shared socket. It
 * then waits up to 10 s in ReceberIoctrl for a reply of the same type, and rxMsgSms pulls the
 * reply text that selects the outcome. indiceDNSRamal serves as both destination and origin, so
 * the manager's DNSRamal step must have run first.
 */
using System;
using System.Net.Sockets;

namespace Tallelio.Shared
{
    public class SMSService : IPABXService
    {
        /// <summary>
        /// Size of the zero-padded text field; longer text does not fit in it.
        /// </summary>
        public static readonly int TAM_MAX_SMS = 161;

        public static readonly int TAM_MAX_DESTINO_SMS = 24;

        private Action success;

        private Action failure;

        private string message;

        private string receiver;

        private string resposta;

        public SMSService(Action success, Action failure, string message, string receiver)
        {
            this.success = success;
            this.failure = failure;
            this.message = message;
            this.receiver = receiver;
        }
        public void Execute(Socket socket)
        {
            int enderecoPABX = PABXCommunicationManager.Instance.indiceDNSRamal;
            byte[] ioctrBytes = Util.IntToBytes(RxTxConsts.GG_FRM_GRP_IOCTR);
            byte[] ooIoctrBytes = Util.IntToBytes(RxTxConsts.OO_IOCTR_MENSAGEM_SMS_FROM_CTI);
            byte[] destinoBytes = Util.IntToBytes(enderecoPABX);
            byte[] origem1Byte = Util.IntToBytes(enderecoPABX);
            // Header layout: sync byte, two length bytes (patched below), group, type,
            // destination, two bytes patched with a count, origin, then a single byte 1.
            byte[] ioctrPacote = new byte[] { RxTxConsts.ZZ_BYTE_SINCRONISMO, 0x00, 0x00, 
                ioctrBytes[0], ioctrBytes[1], ooIoctrBytes[0], ooIoctrBytes[1], destinoBytes[0], destinoBytes[1], 
                0x00, 0x00, origem1Byte[0], origem1Byte[1], 0x01};
            byte[] smsPacote = montaPacoteSms(message);

            byte[] respostaBytes;
            int origem;
            int statusIoctrRsp;

            int tam = smsPacote.Length;
            byte[] txPacote = new byte[ioctrPacote.Length + tam];
            ioctrPacote.CopyTo(txPacote, 0);
            smsPacote.CopyTo(txPacote, ioctrPacote.Length);

            // Worked size: the body is always 193 bytes, so txPacote is 14 + 193 = 207 bytes and
            // the length field holds 207 − 3 = 204.
            byte[] tamanho = Util.IntToBytes(txPacote.Length - RxTxConsts.NUM_DADOS_PACOTE_CABECALHO);
            txPacote[1] = tamanho[0];
            txPacote[2] = tamanho[1];

            // numero de caraceres
            tamanho = Util.IntToBytes((tam + 3) / 2);
            // With tam = 193 this writes (193 + 3) / 2 = 98 into bytes 9-10.
            txPacote[9] = tamanho[0];
            txPacote[10] = tamanho[1];

            try
            {
                socket.Send(txPacote);
                origem = 0;
                statusIoctrRsp = 0;
                respostaBytes = PABXCommunicationManager.Instance.ReceberIoctrl(
                    socket, RxTxConsts.OO_IOCTR_MENSAGEM_SMS_FROM_CTI, 10000, out origem, out statusIoctrRsp);
                // ReceberIoctrl returns an empty array for every failed read, and all of them are
                // reported as a timeout here.
                if (respostaBytes.Length == 0)
                {
                    PABXCommunicationManager.Instance.Message = PABXMessages.Timeout;
                    this.failure();
                    return;
                }
                // Only a reply whose origin equals this extension's index is parsed; any other is
                // reported as unrecognised.
                if (origem == PABXCommunicationManager.Instance.indiceDNSRamal)
                {
                    rxMsgSms(respostaBytes);
                    switch (resposta)
                    {
                        case "Sem categ SMS":
                            PABXCommunicationManager.Instance.Message = 
                                string.Format("Ramal {0} não tem categoria para enviar SMS",
                                PABXCommunicationManager.Instance.Ramal.nomeramal);
                            this.failure();
                            break;
                        case "OK":
                            PABXCommunicationManager.Instance.Message = "SMS enviado com sucesso";
                            this.success();
                            break;

                        default:
                            PABXCommunicationManager.Instance.Message = this.resposta;
                            this.failure();
                            break;
                    }
                    return;
                }
                resposta = "Resposta do envio do SMS não reconhecida";
                PABXCommunicationManager.Instance.Message = resposta;
                this.failure();
            }
            catch (Exception e)
            {
                // Any exception in sending or receiving drops the connection, so the next request
                // reconnects and logs in again.
                PABXCommunicationManager.Instance.OnSocketDisconnected();
                PABXCommunicationManager.Instance.Message = "Falha no envio de SMS.";
                this.failure();
            }
        }

        /// <summary>
        /// Builds the body: the text as ASCII in a 161-byte field, the receiver in a 25-byte field
        /// ending in a zero byte, then four ident and two leds zero bytes. 161 + 25 + 6 = 192 is
        /// even, so one more zero byte is added, giving 193 bytes every time.
        /// </summary>
        byte[] montaPacoteSms(string textoSms)
        {
            byte[] mensagem = new byte[TAM_MAX_SMS];

            // Encoding.ASCII writes one byte per character and turns any non-ASCII character into
            // '?'.
            Byte[] sourceBytes = System.Text.Encoding.ASCII.GetBytes(textoSms);
            int tam1 = sourceBytes.Length;

            for (int i = 0; i < tam1; i++)
            {
                mensagem[i] = sourceBytes[i];
            }

            // The appended "F" reserves a last byte that is then overwritten with 0x00, so the
            // receiver ends zero-terminated. Example: "1234" becomes "1234F", which is written as
            // the bytes '1','2','3','4',0.
            string destinoSms = receiver + "F";
            byte[] destinoBytes = new byte[TAM_MAX_DESTINO_SMS + 1];
            byte[] destinoSmsBytes = System.Text.Encoding.ASCII.GetBytes(destinoSms);
            int tam2 = destinoSmsBytes.Length;
            destinoSmsBytes[tam2 - 1] = 0x00;
            for (int i = 0; i < tam2; i++)
            {
                destinoBytes[i] = destinoSmsBytes[i];
            }

            byte[] ident = new byte[4] { 0x00, 0x00, 0x00, 0x00 };
            byte[] leds = new byte[2] { 0x00, 0x00 };
            byte[] t1 = new byte[mensagem.Length + destinoBytes.Length];
            mensagem.CopyTo(t1, 0);
            destinoBytes.CopyTo(t1, mensagem.Length);
            byte[] t2 = new byte[ident.Length + leds.Length];
            ident.CopyTo(t2, 0);
            leds.CopyTo(t2, ident.Length);
            int tpDados = t1.Length + t2.Length;
            if (tpDados % 2 == 0)
            {
                tpDados += 1;
            }
            byte[] packSms = new byte[tpDados];
            t1.CopyTo(packSms, 0);
            t2.CopyTo(packSms, t1.Length);
            return packSms;

        }

        /// <summary>
        /// Takes the reply text from index 3 up to the first zero byte or the end of the data and
        /// stores it in resposta for Execute's switch. Example: data with "OK" at indexes 3-4
        /// followed by 0 gives resposta "OK".
        /// </summary>
        public void rxMsgSms(byte[] pacoteRx)
        {
            int ind = 3;
            int tam = pacoteRx.Length;
            int tamMsg = 0;
            for (int i = 0; ind + i < tam; i++)
            {
                if (pacoteRx[ind + i] == 0x00)
                {
                    break;
                }
                tamMsg++;
            }
            byte[] msg = new byte[tamMsg];
            for (int i = 0; i < tamMsg; i++)
            {
                if (pacoteRx[ind + i] != 0x00)
                {
                    msg[i] = pacoteRx[ind + i];
                }
            }
            resposta = System.Text.Encoding.ASCII.GetString(msg);
        }

    }
}
