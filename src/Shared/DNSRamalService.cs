/*
 * Requests from the PABX the DNS index of the extension named in Ramal.nomeramal; the other
 * services send this index as their remote DNS field. Execute needs only a connected socket and a
 * successful login. It clears bRxIndiceDNS before sending, so the flag becomes true again only
 * when rxIndiceDnsRamal accepts a reply. It takes no callbacks: outcomes are reported through
 * Message, bRxIndiceDNS and indiceDNSRamal. enviouDNSRamal is set to true at the end of every path
 * that returns normally, failures included.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace Tallelio.Shared
{
    public class DNSRamalService : IPABXService
    {
        public Ramal Ramal;

        public DNSRamalService(Ramal r)
        {
            Ramal = r;
        }

        public void Execute(Socket socket)
        {
            if (socket != null)
            {
                if (socket.Connected)
                {
                    if (PABXCommunicationManager.Instance.bLoginSucesso)
                    {
                        byte[] tempGrupoIoctr = Util.IntToBytes(RxTxConsts.GG_FRM_GRP_IOCTR);
                        byte[] tempOpcao = Util.IntToBytes(RxTxConsts.OO_IOCTR_PEDIR_ENDERECO);
                        byte[] tempAppDNS = Util.IntToBytes(RxTxConsts.AA_ADDR_SERV_DNS);
                        byte[] tempPorta = Util.IntToBytes(RxTxConsts.DD_PORTA_VAZIA);
                        // Bytes 9-10 are placeholders here and are set below to the word count.
                        byte[] tx = new byte[] { RxTxConsts.ZZ_BYTE_SINCRONISMO, 00, 00, tempGrupoIoctr[0], tempGrupoIoctr[1], 
												     tempOpcao[0], tempOpcao[1], tempAppDNS[0], tempAppDNS[1], 0, 0,
                                                        tempPorta[0], tempPorta[1]
                        };

                        byte[] nomeBytes = Encoding.ASCII.GetBytes(Ramal.nomeramal);


                        byte[] pacoteRx;
                        // The name field holds the name plus a terminating zero, rounded up to
                        // even: a 4-character name gives 5, then 6.
                        int numBytesBloco = nomeBytes.Length + 1;
                        if ((numBytesBloco % 2) != 0)//Se o número for inpar
                        {
                            numBytesBloco = numBytesBloco + 1;
                        }
                        int tamMaxcmp = numBytesBloco;
                        byte[] txPacket = new byte[tx.Length + tamMaxcmp];
                        tx.CopyTo(txPacket, 0);
                        nomeBytes.CopyTo(txPacket, tx.Length);

                        byte[] length = Util.IntToBytes(txPacket.Length - RxTxConsts.NUM_DADOS_PACOTE_CABECALHO);
                        txPacket[1] = length[0];
                        txPacket[2] = length[1];
                        // The word count after bytes 9-10 is the name field's words plus one for
                        // the 2-byte port field. For the 6-byte field above that is 6 / 2 + 1 = 4.
                        tamMaxcmp = tamMaxcmp / 2;
                        tamMaxcmp = tamMaxcmp + 1;
                        length = Util.IntToBytes(tamMaxcmp);
                        txPacket[9] = length[0];
                        txPacket[10] = length[1];
                        try
                        {
                            PABXCommunicationManager.Instance.bRxIndiceDNS = false;
                            // Enviando conteúdo do objeto como Inactive Session.
                            socket.Send(txPacket);

                            int aplSetFlag = 0;
                            int opSetFlag = 0;

                            // The reply is awaited on the receive-address opcode, not on the
                            // request opcode that was sent. It is accepted only when the returned
                            // application is the DNS address service.
                            pacoteRx = PABXCommunicationManager.Instance.ReceberIoctrl(socket, RxTxConsts.OO_IOCTR_RX_ENDERECO,
                                                                                              5000,
                                                                                              out aplSetFlag, out opSetFlag);
                            if (pacoteRx.Length != 0 && aplSetFlag == RxTxConsts.AA_ADDR_SERV_DNS)
                            {
                                rxIndiceDnsRamal(pacoteRx);
                            }
                            else
                            {
                                PABXCommunicationManager.Instance.Message = "Não recebido resposta da central para Indice DNS do Ramal.";
                            }
                        }
                        catch (Exception e)
                        {
                            PABXCommunicationManager.Instance.OnSocketDisconnected();
                            PABXCommunicationManager.Instance.Message = PABXMessages.SendError;
                        }
                    }
                    else
                    {
                        PABXCommunicationManager.Instance.Message = PABXMessages.LoginError;
                    }
                }
                else
                {
                    PABXCommunicationManager.Instance.Message = PABXMessages.NoConnection;
                }
            }
            else
            {
                PABXCommunicationManager.Instance.Message = PABXMessages.NoConnection;
            }
            PABXCommunicationManager.Instance.enviouDNSRamal = true;
        }

        /// <summary>
        /// Stores bytes 0-1 as indiceDNSRamal before any check, so the index changes even when the
        /// extension test fails. Bytes 4-5 go to Ramal.GetIntEhRamal, which decides whether
        /// bRxIndiceDNS is set or an error message is written.
        /// </summary>
        public void rxIndiceDnsRamal(byte[] pacoteRx)
        {

            PABXCommunicationManager.Instance.indiceDNSRamal = Util.BytesToInt(pacoteRx[0], pacoteRx[1]);
            int intEhRamal = Util.BytesToInt(pacoteRx[4], pacoteRx[5]);
            if (Ramal.GetIntEhRamal(intEhRamal))
            {
                int posicaoRamal = 22;
                int i = 0;
                String strNomeRamal = "";

                // Reads bytes from offset 22 and subtracts 0x30 from each, turning bytes 0x32 0x35
                // into "25". It stops after TAMANHO_MAX_NR_RAMAL bytes, at a zero byte, or at the
                // end of the packet.
                while (((posicaoRamal + i) < pacoteRx.Length)
                    && (i < RxTxConsts.TAMANHO_MAX_NR_RAMAL)
                    && (pacoteRx[posicaoRamal + i] != 0x0))
                {
                    strNomeRamal += (pacoteRx[posicaoRamal + i] - 0x30).ToString();
                    i++;
                }

                // Setando flag para RxIndiceDns.
                PABXCommunicationManager.Instance.bRxIndiceDNS = true;
            }
            else
            {
                PABXCommunicationManager.Instance.bRxIndiceDNS = false;
                PABXCommunicationManager.Instance.Message = "Falha: " + Ramal.nomeramal + "não está configurado como ramal na central.\n" +
                "Consultar o administrador do Sistema.";
            }
        }
    }
}
