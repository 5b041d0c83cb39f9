/*
 * Sends an external actuation command to the PABX on behalf of the current extension. The command
 * is either type 1 or type 2, plus a number. Execute applies the same gate as the other services,
 * encodes the type and number into a fixed 19-byte request and waits up to 5000 ms for the reply.
 * rxRespAcionamentoExternoDaCentral maps the reply code to a Message text and stores the code in
 * resposta. Execute calls success only for code 4.
 */
using System;
using System.Net.Sockets;


namespace Tallelio.Shared
{   
    /*
     * Atuacao Externa ou Acionamento Externo serve para executar que existem na central.
     * Sao: Porteiro Eletronico, Sirene, Sirene Alarme Incendio e Exaustor.
     */

     public class ExternalActuationService : IPABXService
    {   
        
        /// <summary>
        /// Compared exactly with "Porteiro", which selects type 1; any other value is sent as type
        /// 2.
        /// </summary>
        String tipoAcionamentoExterno = "";
        int numeroAcionamentoExterno;
        /// <summary>
        /// Last reply code from the PABX; 4 means the command was executed.
        /// </summary>
        int resposta;
        Action success;
        Action failure;

        public ExternalActuationService(Action success, Action failure, string tipoAcionamentoExterno, int numeroAcionamentoExterno)
        {
            this.success = success;
            this.failure = failure;
            this.tipoAcionamentoExterno = tipoAcionamentoExterno;
            this.numeroAcionamentoExterno = numeroAcionamentoExterno;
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
                            byte[] tempGrupoIoctr = Util.IntToBytes(RxTxConsts.GG_FRM_GRP_IOCTR);
                            byte[] tempOpcao = Util.IntToBytes(RxTxConsts.OO_IOCTR_COMANDO_EXTERNO);
                            // The extension's DNS index is written twice, at bytes 7-8 and at
                            // bytes 11-12.
                            byte[] tempDNSRam = Util.IntToBytes(PABXCommunicationManager.Instance.indiceDNSRamal);
                            // Bytes 9-10 hold 4, matching the four two-byte words after them:
                            // tempJuntaRam, tempTipoAcion, tempDDD and tempDNSExt.
                            byte[] tempAplicacao = Util.IntToBytes(4);
                            byte[] tempJuntaRam = Util.IntToBytes(PABXCommunicationManager.Instance.indiceDNSRamal);
                            int tempTipoAcionamento = 0;

                            if (tipoAcionamentoExterno == "Porteiro")
                            {
                                tempTipoAcionamento = 1;
                            }
                            else// Atuação
                            {
                                tempTipoAcionamento = 2;
                            }
                            byte[] tempTipoAcion = Util.IntToBytes(tempTipoAcionamento);
                            byte[] tempDDD = Util.IntToBytes(0);
                            byte[] tempDNSExt = Util.IntToBytes(numeroAcionamentoExterno);

                            // The stored type and number are cleared once encoded, so calling
                            // Execute again on the same instance sends type 2 with number 0.
                            tipoAcionamentoExterno = "";
                            numeroAcionamentoExterno = 0;//igual a nunca foi setado.

                            byte[] tx = new byte[] { RxTxConsts.ZZ_BYTE_SINCRONISMO, 00, 00, tempGrupoIoctr[0], tempGrupoIoctr[1], 
												     tempOpcao[0], tempOpcao[1], tempDNSRam[0], tempDNSRam[1], 
												     tempAplicacao[0], tempAplicacao[1], tempJuntaRam[0], tempJuntaRam[1], 
												     tempTipoAcion[0], tempTipoAcion[1], tempDDD[0], tempDDD[1],
                                                        tempDNSExt[0], tempDNSExt[1]};
                            // Payload length is 19 minus the header size.
                            byte[] length = Util.IntToBytes(tx.Length - RxTxConsts.NUM_DADOS_PACOTE_CABECALHO);
                            tx[1] = length[0];
                            tx[2] = length[1];

                            byte[] pacoteRx;
                            try
                            {
                                socket.Send(tx);

                                int aplicationResp = 0;
                                int opResp = 0;

                                // An empty reply calls failure without setting Message, so Message
                                // keeps its earlier text.
                                pacoteRx = PABXCommunicationManager.Instance.ReceberIoctrl(socket, RxTxConsts.OO_IOCTR_COMANDO_EXTERNO, 5000, out aplicationResp, out opResp);

                                if (pacoteRx.Length != 0)
                                {
                                    rxRespAcionamentoExternoDaCentral(pacoteRx);

                                    if (resposta == 4)
                                    {
                                        success();
                                    }
                                    else
                                    {
                                        failure();
                                    }

                                }
                                else failure();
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
        /// <summary>
        /// Reads the result code from bytes 4-5. Codes 1 to 5 each get their own Message text and
        /// any other code gets a generic error. The code is kept in resposta for Execute to test;
        /// code 5, for example, reports a busy port and leads to failure.
        /// </summary>
        public void rxRespAcionamentoExternoDaCentral(byte[] pacoteRx)
        {
            int resp = Util.BytesToInt(pacoteRx[4], pacoteRx[5]);
            if (resp == 1)
            {
                PABXCommunicationManager.Instance.Message = "\nComando inválido.\n";
            }
            else if (resp == 2)
            {
                PABXCommunicationManager.Instance.Message = "\nRamal não tem categoria para acionamento externo.\n";
            }
            else if (resp == 3)
            {
                PABXCommunicationManager.Instance.Message = "\nAtuação ou porteiro não existe.\n";
            }
            else if (resp == 4)
            {
                PABXCommunicationManager.Instance.Message = "\nComando de acionamento externo executado.\n";
            }
            else if (resp == 5)
            {
                PABXCommunicationManager.Instance.Message = "\nPorta ocupada na central.\n";
            }
            else
            {
                PABXCommunicationManager.Instance.Message = "\nErro na execução do acionamento externo.\n";
            }
            resposta = resp;
        }
    }
}
