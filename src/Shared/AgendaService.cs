/*
 * Downloads the extension directory from the switch and collects it as AgendaItem entries. Execute
 * needs a connected socket, and PABXCommunicationManager must already have logged in and received
 * the DNS index. It sends one agenda request, then reads reply blocks through ReceberIoctrl and
 * parses each one with rxXmlAgenda, until a reply is empty or a block reports that no more data
 * follows. The result goes to the manager's shared Agenda list, and the outcome is reported
 * through the constructor's callbacks, with the reason stored in the manager's Message.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;

namespace Tallelio.Shared
{
    public class AgendaService : IPABXService
    {
        private Action success, failure;
        /// <summary>
        /// Collects entries from every reply block of a run. Nothing in this class clears it.
        /// </summary>
        public List<AgendaItem> Agenda = new List<AgendaItem>();
        private int indiceDNSRamal;
        /// <summary>
        /// rxXmlAgenda sets this from each block's continuation flag, and it keeps the receive loop
        /// running.
        /// </summary>
        private bool temMaisAgenda;

        public AgendaService(int dns, Action success, Action failure)
        {
            this.indiceDNSRamal = dns;
            this.success = success;
            this.failure = failure;
        }

        public void Execute(Socket socket)
        {
            if (socket != null && socket.Connected && PABXCommunicationManager.Instance.bLoginSucesso
                && PABXCommunicationManager.Instance.bRxIndiceDNS)
            {
                byte[] GG = Util.IntToBytes(RxTxConsts.GG_FRM_GRP_IOCTR);
                byte[] OO = Util.IntToBytes(RxTxConsts.OO_IOCTR_AGENDAS_PABX);
                byte[] AA = Util.IntToBytes(RxTxConsts.AA_SERV_AGENDA);
                byte[] CProt = Util.IntToBytes(indiceDNSRamal);
                const byte TT = 0x00;
                const byte OC = 0x00;
                byte[] LM = Util.IntToBytes(0);
                byte[] LL = Util.IntToBytes(0);
                byte[] LP = Util.IntToBytes(4);
                // Frame layout: a sync byte, two length bytes filled in below, then two bytes each
                // for GG, OO, AA, LP (set to 4) and the DNS index, followed by the zeroed TT, LM,
                // LL and OC fields.
                byte[] pacote = new byte[] { RxTxConsts.ZZ_BYTE_SINCRONISMO,
                    0x00, 0x00,
                    GG [0],GG [1],
                    OO [0],OO [1],
                    AA [0],AA [1],
                    LP [0],LP [1],
                    CProt [0],CProt [1],
                    TT,
                    LM [0], LM [1],
                    LL [0], LL [1],
                    OC
                };
                // The length leaves out the sync byte and the two length bytes themselves. The
                // frame is 19 bytes long, so 16 is written.
                byte[] tamanhoPacote = Util.IntToBytes(pacote.Length - RxTxConsts.NUM_DADOS_PACOTE_CABECALHO);
                pacote[1] = tamanhoPacote[0];
                pacote[2] = tamanhoPacote[1];

                try
                {
                    socket.Send(pacote);
                    temMaisAgenda = true;
                    while (temMaisAgenda) //Executa várias vezes até receber todas as agendas
                    {
                        byte[] pacoteRx;
                        int recursoOk;
                        int sequenciaStream;
                        // Each reply block is awaited with 10000 passed as the wait limit.
                        pacoteRx = PABXCommunicationManager.Instance.ReceberIoctrl(socket, RxTxConsts.OO_IOCTR_AGENDAS_PABX, 10000, out recursoOk, out sequenciaStream);
                        //Verifica se a resposta não veio em branco
                        if (pacoteRx.Length == 0)
                        {
                            temMaisAgenda = false;
                            break;
                        }
                        rxXmlAgenda(pacoteRx);//analisa o XML recebido no pacote e grava na Agenda
                    }
                    // The shared list is replaced only when at least one entry arrived, so an
                    // empty download keeps the previous directory.
                    if (Agenda.Count > 0)
                    {
                        PABXCommunicationManager.Instance.Agenda.Clear();
                        PABXCommunicationManager.Instance.Agenda.AddRange(Agenda);
                    }

                    success();
                }
                catch (Exception e)
                {
                    Console.WriteLine("ERROR: " + e.StackTrace);
                    // Any exception while sending or receiving is treated as a dropped connection,
                    // and the send-error text is stored.
                    PABXCommunicationManager.Instance.OnSocketDisconnected();
                    PABXCommunicationManager.Instance.Message = PABXMessages.SendError;
                    failure();
                }
            }
            else
            {
                // If the socket is connected and logged in but the DNS index is missing, the index
                // error is reported. Every other case is reported as no connection.
                if (socket != null && socket.Connected && PABXCommunicationManager.Instance.bLoginSucesso)
                    PABXCommunicationManager.Instance.Message = PABXMessages.DNSRamalError;
                else
                    PABXCommunicationManager.Instance.Message = PABXMessages.NoConnection;
                failure();
                return;
            }
        }

        public void rxXmlAgenda(byte[] pacoteRx)
        {
            // As read here, bytes 2-3 of a block hold the continuation flag, bytes 4-5 hold the
            // XML byte count, and ASCII XML starts at offset 6. A block shorter than 6 bytes ends
            // the loop.
            int i = 6;
            string retXml = "";
            if (pacoteRx == null || pacoteRx.Length < i)
            {
                temMaisAgenda = false;
                return;
            }
            int contAtual = Util.BytesToInt(pacoteRx[2], pacoteRx[3]);
            int contTotal = Util.BytesToInt(pacoteRx[4], pacoteRx[5]);
            if (contTotal < 0)
            {
                contTotal = 0;
            }
            // The count is clamped to the bytes actually present. For example, a claimed count of
            // 500 in a 106-byte block copies only 100 bytes.
            if (contTotal > pacoteRx.Length - i)
            {
                contTotal = pacoteRx.Length - i;
            }

            // Count 1 = tem mais agenda
            // Count 0 = não tem mais agenda
            if (contAtual == 1)
            {
                temMaisAgenda = true;
            }
            else
            {
                temMaisAgenda = false;
            }

            int j = 0;
            int mIndiceReceb = i;
            byte[] xml = new byte[contTotal];
            for (; j < contTotal; j++)
            {
                xml[j] = pacoteRx[mIndiceReceb + j];
            }

            retXml += Encoding.ASCII.GetString(xml);
            // Parse errors are only logged, so a bad block adds no entries, but the loop still
            // follows that block's flag.
            try
            {
                List<AgendaItem> ramais = XmlParser.ParseAgendaXML(retXml);
                Agenda.AddRange(ramais);

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
