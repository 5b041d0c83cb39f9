/*
 * Sends a new user name for the current extension to the PABX and, when the reply confirms it,
 * stores that name in PABXCommunicationManager.Instance.Ramal.nomeusuario. Execute applies the
 * same gate as the other services: socket present and connected, login done, DNS index received.
 * It then appends the ASCII name to a 15-byte header inside a fixed, even-length field and waits
 * up to 5000 ms for the reply. rxRespTrocaNomeUsuario reads the echoed name and a status word from
 * the reply and chooses between success and failure.
 */
using System;
using System.Net.Sockets;
using System.Text;


namespace Tallelio.Shared
{
    public class ChangeUserNameService : IPABXService
    {
        Action success;
        Action failure;
        /// <summary>
        /// Encoded with Encoding.ASCII, so any non-ASCII character is sent as '?'.
        /// </summary>
        string newUsername;
        public ChangeUserNameService(Action success, Action failure, string newUsername)
        {
            this.success = success;
            this.failure = failure;
            this.newUsername = newUsername;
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
                            byte[] tempOpcao = Util.IntToBytes(RxTxConsts.OO_IOCTR_TROCA_APELIDO);
                            byte[] tempAplicacao = Util.IntToBytes(RxTxConsts.AA_SERV_AGENDA);
                            byte[] tempDNSRem = Util.IntToBytes(PABXCommunicationManager.Instance.indiceDNSRamal);
                            // Bytes 9-10 start as 0x02 0x00 and are overwritten below with the
                            // word count; bytes 13-14 stay zero.
                            byte[] tx = new byte[] { RxTxConsts.ZZ_BYTE_SINCRONISMO, 00, 00, tempGrupoIoctr[0], tempGrupoIoctr[1], 
												     tempOpcao[0], tempOpcao[1],tempAplicacao[0], tempAplicacao[1], 0x02, 0x00,
                                                        tempDNSRem[0], tempDNSRem[1], 0x00, 0x00
                            };

                            byte[] pacoteRx = new byte[RxTxConsts.NUM_MAX_DADOS_PACOTE];
                            // The name field reserves room for the longest name plus a terminating
                            // zero, rounded up to an even size so the payload is a whole number of
                            // two-byte words.
                            int tamMaxcmp = RxTxConsts.TAM_MAX_NOME_USUARIO + 1;

                                                        if ((tamMaxcmp % 2) != 0)//Se o número for inpar
                            {
                                tamMaxcmp = tamMaxcmp + 1;
                            }
                            byte[] dnsUsuario = Encoding.ASCII.GetBytes(newUsername);
                            // New arrays are zero-filled, so the bytes after the copied name serve
                            // as its terminator and padding.
                            byte[] txPacket = new byte[tx.Length + tamMaxcmp];
                            tx.CopyTo(txPacket, 0);
                            dnsUsuario.CopyTo(txPacket, tx.Length);
                            byte[] length = Util.IntToBytes(txPacket.Length - RxTxConsts.NUM_DADOS_PACOTE_CABECALHO);
                            txPacket[1] = length[0];
                            txPacket[2] = length[1];
                            // Bytes 9-10 count the two-byte words that follow them: the 4 bytes of
                            // remote DNS and zero field plus the name field. A 22-byte field gives
                            // (22 + 4) / 2 = 13.
                            length = Util.IntToBytes((tamMaxcmp + 4) / 2);
                            txPacket[9] = length[0];
                            txPacket[10] = length[1];
                            try
                            {
                                // Enviando conteúdo do objeto como Inactive Session.
                                socket.Send(txPacket);
                                int aplSetFlag;
                                int opSetFlag = 0;
                                // Waits up to 5000 ms for the reply to the name-change opcode; an
                                // empty result is reported as the name not being changed.
                                pacoteRx = PABXCommunicationManager.Instance.ReceberIoctrl(socket, RxTxConsts.OO_IOCTR_TROCA_APELIDO,
                                                                                                  5000,
                                                                                                  out aplSetFlag, out opSetFlag);
                                if (pacoteRx.Length != 0)
                                {
                                    rxRespTrocaNomeUsuario(pacoteRx);
                                }
                                else
                                {
                                    PABXCommunicationManager.Instance.Message = "ERRO: Nome do usuário não foi alterado.";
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

        /// <summary>
        /// Byte 2-3 of the reply hold a status that must equal 1, and from byte 4 onward comes the
        /// name in ASCII, up to the first zero byte or the end of the packet. Only a status of 1
        /// with a non-empty name updates the stored user name and calls success. Anything else sets
        /// the error message and calls failure.
        /// </summary>
        public void rxRespTrocaNomeUsuario(byte[] pacoteRx)
        {
            int tamanho = 0, j = 4;

            int numBytesBloco = pacoteRx.Length - j;

            int i;

            int tamDados;

            tamDados = 0;

            // Counts the name bytes: the bytes 'abc' followed by 0 give tamDados = 3.
            for (i = 0; i < numBytesBloco; i++)
            {
                if (pacoteRx[j + i] == 0)
                    break;
                tamDados++;
            }

            String nomeUsuario = "";

            if (tamDados > 0)
            {
                byte[] xml = new byte[tamDados];

                for (int k = 0; k < xml.Length; k++)
                {
                    xml[k] = 0x30;
                }

                tamanho = 0;

                for (; tamanho < tamDados; tamanho++)
                {
                    xml[tamanho] = pacoteRx[j + tamanho];
                }
                nomeUsuario = Encoding.ASCII.GetString(xml);
            }



            if ((Util.BytesToInt(pacoteRx[2], pacoteRx[3])) == 1 && nomeUsuario.Length > 0)
            {
                PABXCommunicationManager.Instance.Ramal.nomeusuario = nomeUsuario;
                PABXCommunicationManager.Instance.Message = "Nome do usuário alterado com sucesso.";
                success();
            }
            else
            {
                PABXCommunicationManager.Instance.Message = "ERRO: Nome do usuário não foi alterado.";
                failure();
            }
        }
    }
}
