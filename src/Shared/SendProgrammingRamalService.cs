/*
 * Sends the extension programming, built as XML by XmlParser.CreateSendProgRamalXML, to the PABX.
 * It then parses the XML sent back with XmlParser.ParseProgRamalXML. Besides the usual socket,
 * login and DNS-index checks, it requires recebeuProgramacaoRamal. If that flag or bRxIndiceDNS is
 * false, it reports DNSRamalError. The request is a 15-byte header followed by the zero-terminated
 * XML padded to an even length, and the reply is awaited for up to 5000 ms.
 */
using System;
using System.Net.Sockets;
using System.Text;


namespace Tallelio.Shared
{
    public class SendProgrammingRamalService : IPABXService
    {
        /// <summary>
        /// Holds the XML only while it is being encoded; it is cleared right after.
        /// </summary>
        String msgXmlEnviar;
        Action success;
        Action failure;
        public SendProgrammingRamalService(Action success, Action failure)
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
                    if (PABXCommunicationManager.Instance.bLoginSucesso)
                    {
                        if (PABXCommunicationManager.Instance.bRxIndiceDNS &&
                            PABXCommunicationManager.Instance.recebeuProgramacaoRamal)
                        {
                            byte[] tempGrupoIoctr = Util.IntToBytes(RxTxConsts.GG_FRM_GRP_IOCTR);
                            byte[] tempOpcao = Util.IntToBytes(RxTxConsts.OO_IOCTR_ATRIA_PRG_RM);
                            // The DNS index is written into both bytes 7-8 and bytes 11-12.
                            byte[] tempAplicacao = Util.IntToBytes(PABXCommunicationManager.Instance.indiceDNSRamal);
                            byte[] tempDNSRem = Util.IntToBytes(PABXCommunicationManager.Instance.indiceDNSRamal);
                            // Bytes 9-10 and 13-14 are filled below with the word count and the
                            // XML field size.
                            byte[] tx = new byte[] { RxTxConsts.ZZ_BYTE_SINCRONISMO, 00, 00, tempGrupoIoctr[0], tempGrupoIoctr[1], 
												     tempOpcao[0], tempOpcao[1], tempAplicacao[0], tempAplicacao[1], 0x02, 0x00,
                                                        tempDNSRem[0], tempDNSRem[1], 00, 0
                            };

                            byte[] pacoteRx = new byte[RxTxConsts.NUM_MAX_DADOS_PACOTE];

                            msgXmlEnviar = Tallelio.Shared.XmlParser.CreateSendProgRamalXML();
                            byte[] dnsUsuario = Encoding.ASCII.GetBytes(msgXmlEnviar);
                            msgXmlEnviar = "";
                            // The field is the XML bytes plus a terminating zero, rounded up to
                            // even: 101 bytes give 102, which is already even, while 100 bytes
                            // give 101 and then 102.
                            int tamMaxcmp = dnsUsuario.Length;
                            tamMaxcmp = tamMaxcmp + 1;
                            if ((tamMaxcmp % 2) != 0)//Se o número for inpar
                            {
                                tamMaxcmp = tamMaxcmp + 1;
                            }
                            byte[] txPacket = new byte[tx.Length + tamMaxcmp];
                            tx.CopyTo(txPacket, 0);
                            dnsUsuario.CopyTo(txPacket, tx.Length);
                            txPacket[tx.Length + dnsUsuario.Length] = 0x00;
                            byte[] length = Util.IntToBytes(txPacket.Length - RxTxConsts.NUM_DADOS_PACOTE_CABECALHO);
                            txPacket[1] = length[0];
                            txPacket[2] = length[1];
                            // Words after bytes 9-10 are the 4 header bytes plus the XML field,
                            // e.g. (102 + 4) / 2 = 53. Bytes 13-14 then carry the field size
                            // itself, 102.
                            length = Util.IntToBytes((tamMaxcmp + 4) / 2);
                            txPacket[9] = length[0];
                            txPacket[10] = length[1];
                            length = Util.IntToBytes(tamMaxcmp);
                            txPacket[13] = length[0];
                            txPacket[14] = length[1];

                            try
                            {
                                socket.Send(txPacket);
                                int aplSetProgramacao;
                                int opSetProgramacao = 0;

                                pacoteRx = PABXCommunicationManager.Instance.ReceberIoctrl(socket,
                                                                                                  RxTxConsts.OO_IOCTR_ATRIA_PRG_RM,
                                                                                                  5000,
                                                                                                  out aplSetProgramacao,
                                                                                                  out opSetProgramacao);
                                if (pacoteRx.Length != 0)
                                {

                                    // Bytes 2-3 give the length of the reply XML and the text
                                    // starts at byte 4, clamped to the bytes actually received.
                                    int i = 0, j = 4;
                                    int tamanho = Util.BytesToInt(pacoteRx[2], pacoteRx[3]);
                                    tamanho = Math.Min(tamanho, Math.Max(0, pacoteRx.Length - j));
                                    byte[] xml = new byte[tamanho];
                                    for (int k = 0; k < xml.Length; k++)
                                    {
                                        xml[k] = 0x30;
                                    }
                                    for (; i < (tamanho); i++)
                                    {
                                        xml[i] = pacoteRx[j + i];
                                    }
                                    string msgXml = Encoding.ASCII.GetString(xml);
                                    XmlParser.ParseProgRamalXML(msgXml);

                                    // success is called after parsing, without checking the
                                    // reply's content. A parse exception reaches the catch below
                                    // and is reported as a send error, with the socket marked
                                    // disconnected.
                                    success();
                                }
                                else
                                {
                                    PABXCommunicationManager.Instance.Message = PABXMessages.Timeout;
                                    failure();
                                }
                            }
                            catch (Exception e)
                            {
                                PABXCommunicationManager.Instance.OnSocketDisconnected();
                                PABXCommunicationManager.Instance.Message = PABXMessages.SendError;
                                failure();
                            }
                        }
                        else
                        {
                            PABXCommunicationManager.Instance.Message = PABXMessages.DNSRamalError;
                            failure();
                        }
                    }
                    else
                    {
                        PABXCommunicationManager.Instance.Message = PABXMessages.NoConnection;
                        failure();
                    }
                }
                else
                {
                    PABXCommunicationManager.Instance.Message = PABXMessages.NoConnection;
                    failure();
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
