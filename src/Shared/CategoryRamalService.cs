/*
 * Asks the PABX for the category data of the extension identified by indiceDNSRamal and hands the
 * XML reply to XmlParser.ParseCategoryRamalXML. Execute checks, in order, that the socket exists,
 * that it is connected, that login succeeded and that the DNS index was received. Each failed
 * check sets PABXCommunicationManager.Instance.Message and calls failure. When all checks pass it
 * builds a fixed 17-byte request, sends it and waits up to 1500 ms for the matching IOCTR reply.
 * It calls success once the XML has been parsed.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace Tallelio.Shared
{
    class CategoryRamalService : IPABXService
    {
        /// <summary>
        /// Callbacks run synchronously from Execute to report the outcome; the detailed text goes
        /// to the manager's Message, not to the callbacks.
        /// </summary>
        Action success;
        Action failure;
        public CategoryRamalService(Action success, Action failure)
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
                        if (PABXCommunicationManager.Instance.bRxIndiceDNS)
                        {
                            // Each two-byte field below comes from Util.IntToBytes, and only the
                            // first two bytes of each result are used.
                            byte[] tempGrupoIoctr = Util.IntToBytes(RxTxConsts.GG_FRM_GRP_IOCTR);
                            byte[] tempOpcao = Util.IntToBytes(RxTxConsts.OO_IOCTR_CATEGORIA_PORTA);
                            byte[] tempAplicacao = Util.IntToBytes(RxTxConsts.AA_SERV_CATEGORIA);
                            byte[] tempDNSRem = Util.IntToBytes(PABXCommunicationManager.Instance.indiceDNSRamal);
                            byte[] tempJuntaRem = Util.IntToBytes(0);
                            byte[] tempPosIni = Util.IntToBytes(0);
                            // The value 3 goes into bytes 9-10. It matches the number of two-byte
                            // words after it: remote DNS, junction and start position, 6 bytes in
                            // all.
                            byte[] tempFlag = Util.IntToBytes(3);

                            // Bytes 1-2 start at zero and are filled below with the payload length
                            // once the full packet size is known.
                            byte[] tx = new byte[] { RxTxConsts.ZZ_BYTE_SINCRONISMO, 00, 00, tempGrupoIoctr[0], tempGrupoIoctr[1], 
												     tempOpcao[0], tempOpcao[1], tempAplicacao[0], tempAplicacao[1], 
												     tempFlag[0], tempFlag[1], tempDNSRem[0], tempDNSRem[1], tempJuntaRem[0], 
												     tempJuntaRem[1], tempPosIni[0],tempPosIni[1] };
                            // Payload length is the packet size minus the header size, which for
                            // this 17-byte packet is 17 - NUM_DADOS_PACOTE_CABECALHO.
                            byte[] length = Util.IntToBytes(tx.Length - RxTxConsts.NUM_DADOS_PACOTE_CABECALHO);
                            tx[1] = length[0];
                            tx[2] = length[1];

                            byte[] pacoteRx = null;
                            try
                            {
                                socket.Send(tx);

                                int aplicationResp = 0;
                                int opResp = 0;

                                // Blocks for at most 1500 ms waiting for a reply to the category
                                // opcode; the returned application and op codes are not checked
                                // here.
                                pacoteRx = PABXCommunicationManager.Instance.ReceberIoctrl(socket, RxTxConsts.OO_IOCTR_CATEGORIA_PORTA, 1500, out aplicationResp, out opResp);

                                if (pacoteRx.Length != 0)
                                {
                                    int i = 0, j = 4;
                                    // The reply length is stored low byte first in bytes 2-3, and
                                    // the XML text starts at byte 4. The length is clamped to the
                                    // bytes actually received, so a declared 300 in a 100-byte
                                    // packet yields 96.
                                    int tamanho = pacoteRx[2] + pacoteRx[3] * 256;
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
                                    // Decoded as ASCII, so any byte above 0x7F becomes '?'.
                                    string msgXml = Encoding.ASCII.GetString(xml);
                                    Console.WriteLine();
                                    // Associando a aplicacao de categoria de ramal(Receber dados da central)
                                    XmlParser.ParseCategoryRamalXML(msgXml);
                                    if (success != null)
                                    {
                                        success();
                                    }
                                }
                                else failure();
                            }
                            catch (Exception e)
                            {
                                // Any exception inside the try is reported as a send error and
                                // marks the socket disconnected through OnSocketDisconnected. This
                                // includes exceptions thrown by the XML parser or by success.
                                Console.WriteLine(e.Message);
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
