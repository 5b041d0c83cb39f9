/*
 * Asks the PABX to place a click-to-call between a source and a destination number, billed to the
 * current extension. Execute applies the usual gate: socket present and connected, login done, DNS
 * index received. It builds an 11-byte header followed by a 52-byte block of three zero-padded
 * ASCII fields and waits up to 10000 ms for the reply. rxRespDiscagem turns the reply's result
 * code into a text in resposta. Execute copies that text to Message and calls failure when it
 * contains "ERRO", success otherwise.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace Tallelio.Shared
{
    public class DialingService : IPABXService
    {
        Action success;
        Action failure;
        /// <summary>
        /// Calling number; only its first TAM_MAX_NOME_EXTERNO characters are sent.
        /// </summary>
        string source;
        string destiny;
        /// <summary>
        /// Result text set by rxRespDiscagem and read back by Execute; it stays null until a reply
        /// has been parsed.
        /// </summary>
        string resposta;
        /// <summary>
        /// Field sizes of the request block, which rxRespDiscagem reuses to locate the fields in
        /// the reply.
        /// </summary>
        public static readonly int TAM_MAX_NOME_EXTERNO = 20;
        public static readonly int TAM_MAX_NOME_PAGA = 12;

        public DialingService(Action success, Action failure, string source, string destiny)
        {
            this.success = success;
            this.failure = failure;
            this.source = source;
            this.destiny = destiny;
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
                            byte[] tempOpcao = Util.IntToBytes(RxTxConsts.OO_IOCTR_CLICK_CALL);
                            byte[] tempAplicacao = Util.IntToBytes(RxTxConsts.AA_ADDR_SERV_CHAMADA);
                            // Bytes 9-10 end the header and are filled below with the block's word
                            // count; no other field follows them.
                            byte[] tx = new byte[] { RxTxConsts.ZZ_BYTE_SINCRONISMO, 00, 00, 
                                tempGrupoIoctr[0], tempGrupoIoctr[1], tempOpcao[0], tempOpcao[1], 
                                tempAplicacao[0], tempAplicacao[1], 0, 0};

                            byte[] pacoteRx = new byte[RxTxConsts.NUM_MAX_DADOS_PACOTE];
                            byte[] paga = null;
                            // The payer field is the extension's own name, truncated to
                            // TAM_MAX_NOME_PAGA characters.
                            string nomePaga = PABXCommunicationManager.Instance.Ramal.nomeramal;
                            int qtdCaractPaga = Math.Min(nomePaga.Length, TAM_MAX_NOME_PAGA);

                            paga = new byte[TAM_MAX_NOME_PAGA];
                            // Copy counts come from string lengths; with ASCII encoding each
                            // character maps to one byte, so they match the byte array lengths.
                            paga = Encoding.ASCII.GetBytes(nomePaga);

                            byte[] nomeSource = null;
                            int qtdCaractSource = Math.Min(source.Length, TAM_MAX_NOME_EXTERNO);

                            nomeSource = new byte[TAM_MAX_NOME_EXTERNO];
                            nomeSource = Encoding.ASCII.GetBytes(source);

                            byte[] nomeDestiny = null;
                            int qtdCaractDestiny = Math.Min(destiny.Length, TAM_MAX_NOME_EXTERNO);

                            nomeDestiny = new byte[TAM_MAX_NOME_EXTERNO];
                            nomeDestiny = Encoding.ASCII.GetBytes(destiny);

                            // Block layout is payer at 0-11, source at 12-31 and destination at
                            // 32-51, 52 bytes in all. That is already even, so no padding byte is
                            // added.
                            int numBytesBloco = TAM_MAX_NOME_PAGA + TAM_MAX_NOME_EXTERNO + TAM_MAX_NOME_EXTERNO;

                            if ((numBytesBloco % 2) != 0)//Se o número for inpar
                                numBytesBloco = numBytesBloco + 1;

                            // The block is zero-initialized, so shorter values are padded with
                            // zeros: a 4-character source fills bytes 12-15 and leaves 16-31 zero.
                            byte[] bytesBloco = new byte[numBytesBloco];

                            for (int i = 0; i < qtdCaractPaga; i++)//quantidade de caracteres do paga
                                bytesBloco[i] = paga[i];

                            for (int i = 0; i < qtdCaractSource; i++)//quantidade de caracteres do source
                                bytesBloco[TAM_MAX_NOME_PAGA + i] = nomeSource[i];

                            for (int i = 0; i < qtdCaractDestiny; i++)//quantidade de caracteres do destiny
                                bytesBloco[TAM_MAX_NOME_PAGA + TAM_MAX_NOME_EXTERNO + i] = nomeDestiny[i];

                            byte[] txPacket = new byte[tx.Length + numBytesBloco];
                            tx.CopyTo(txPacket, 0);
                            bytesBloco.CopyTo(txPacket, tx.Length);

                            // Payload length is the full packet, 11 + 52 bytes, minus the header
                            // size.
                            byte[] aux = Util.IntToBytes(txPacket.Length - RxTxConsts.NUM_DADOS_PACOTE_CABECALHO);

                            txPacket[1] = aux[0];
                            txPacket[2] = aux[1];

                            // Word count 52 / 2 = 26 goes into bytes 9-10.
                            aux = Util.IntToBytes(numBytesBloco / 2);

                            txPacket[9] = aux[0];
                            txPacket[10] = aux[1];

                            try
                            {
                                socket.Send(txPacket);

                                int aplResp = 0;
                                int opResp = 0;

                                // Waits up to 10000 ms for the click-to-call reply; an empty
                                // result is reported as a timeout.
                                pacoteRx = PABXCommunicationManager.Instance.ReceberIoctrl(socket, RxTxConsts.OO_IOCTR_CLICK_CALL, 10000, out aplResp, out opResp);

                                if (pacoteRx.Length != 0)
                                {
                                    rxRespDiscagem(pacoteRx);
                                    PABXCommunicationManager.Instance.Message = resposta;
                                    // Codes 5, 6 and 7, and an unknown code with topIni equal to
                                    // 1, give texts without "ERRO" and lead to success. Every
                                    // other code leads to failure.
                                    if (resposta.Contains("ERRO"))
                                    {
                                        failure();
                                    }
                                    else
                                    {
                                        success();
                                    }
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

        /// <summary>
        /// Parses a reply laid out like the request block. The payer name comes from the first 12
        /// bytes up to a zero, the topIni word from offset 52 and the result code from offset 54. A
        /// reply shorter than 56 bytes throws IndexOutOfRangeException, which Execute's catch
        /// reports as a send error.
        /// </summary>
        public void rxRespDiscagem(byte[] pacoteRx)
        {
            String respDiscagem = "rxRespDiscagem";
            int i, j;
            int numBytesBloco;
            int topIni;
            int resultDiscagem;

            j = 0;
            for (i = 0; i < TAM_MAX_NOME_PAGA; i++)
            {
                if (pacoteRx[i] == 0)
                    break;
                j++;
            }

            byte[] xml = new byte[j];

            for (int k = 0; k < xml.Length; k++)
            {
                xml[k] = 0x30;
            }

            for (i = 0; i < j; i++)
            {
                if (pacoteRx[i] == 0)
                    break;
                xml[i] = pacoteRx[i];
            }

            String nomePagante = Encoding.ASCII.GetString(xml);

            numBytesBloco = TAM_MAX_NOME_PAGA + TAM_MAX_NOME_EXTERNO + TAM_MAX_NOME_EXTERNO;

            topIni = Util.BytesToInt(pacoteRx[numBytesBloco], pacoteRx[numBytesBloco + 1]);

            j = numBytesBloco + 2;

            resultDiscagem = Util.BytesToInt(pacoteRx[j], pacoteRx[j + 1]);

            // A result code of 3 sets the invalid-destination text, so Execute calls failure. Code
            // 6 sets the external-dial text, so Execute calls success.
            switch (resultDiscagem)
            {
                case 0://ERRO TODOS campos inválidos
                    respDiscagem = "ERRO: Dados Invalidos.";
                    break;
                case 1://ERRO Pagante não é ramal
                    respDiscagem = "ERRO: Quem paga a ligação não é ramal.";
                    break;
                case 2://ERRO ORIGEM campo inválido
                    respDiscagem = "ERRO: Campo Origem invalido.";
                    break;
                case 3://ERRO DESTINO campo inválido
                    respDiscagem = "ERRO: Campo Destino invalido.";
                    break;
                case 4://ARMAZENADO PARA EXECUÇÃO POSTERIOR FUNCIONALIDADE CHAMADA INTERNA
                    respDiscagem = "ERRO: Chamada interna invalida.";
                    break;
                case 5:
                    respDiscagem = "Realizada discagem interna.";
                    break;
                case 6:
                    respDiscagem = "Realizada discagem externa.";
                    break;
                case 7://Foi executada despediga com ORIGEM igual a paramal conferente juntora em TOP 01 e o destino discado para TOP 02.
                    respDiscagem = "Realizada discagens externas.";
                    break;
                case 8://ERRO pagante sem categoria para discar.
                    respDiscagem = "ERRO: Ramal " + PABXCommunicationManager.Instance.Ramal.nomeramal + " sem categoria para discar.";
                    break;
                case 9:
                    respDiscagem = "ERRO: Chamada para números iguais.";
                    break;
                // Unlisted codes fall back to topIni: 1 reports a dial made, and any other value
                // reports that no dial was executed.
                default:
                    if (topIni == 1)
                    {
                        respDiscagem = "Realizada discagem.";
                    }
                    else
                    {
                        respDiscagem = "ERRO: Discagem não foi executada.";
                    }
                    break;
            }

            resposta = respDiscagem;
        }
    }
}
