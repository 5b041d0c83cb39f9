/*
 * Collects the constants of the PABX framing protocol: frame group and type codes, header sizes,
 * limits and marker values. Most are static readonly, but ZZ_BYTE_SINCRONISMO is a const, so it
 * can be written straight into a byte array initializer, as SMSService does.
 */
namespace Tallelio.Shared
{
    public class RxTxConsts
    {
        public RxTxConsts()
        {
        }

        /// <summary>
        /// The sync byte plus the two length bytes. SMSService subtracts it from the frame size, so
        /// the length field counts only what follows, matching how ReceberIoctrl reads TT.
        /// </summary>
        public static readonly int NUM_DADOS_PACOTE_CABECALHO = 3;

        /// <summary>
        /// Upper bound on each Receive call while ReceberIoctrl reads a reply's data.
        /// </summary>
        public static readonly int NUM_MAX_DADOS_PACOTE = 2048;

        /// <summary>
        /// A senharamal equal to this means no programming password is set on the PABX.
        /// ValidatePassword reports it apart from a wrong password.
        /// </summary>
        public static readonly string SENHA_NAO_CFG = "vazia";

        public static readonly int TAMANHO_MAX_NR_RAMAL = 10;

        public static readonly int TAM_MAX_NOME_PORTA = 10;

        public static readonly int TAM_MAX_NOME_USUARIO = 16;

        /// <summary>
        /// Every frame begins with this byte, and ReceberIoctrl skips incoming bytes until it sees
        /// it.
        /// </summary>
        public const int ZZ_BYTE_SINCRONISMO = 85;

        public static readonly int TT_NR_BYTES_LOGIN = 10;

        public static readonly int TT_NR_BYTES_TRAP_PABX_CNX = 10;

        /// <summary>
        /// The only frame group ReceberIoctrl accepts; frames of any other group are drained and
        /// ignored.
        /// </summary>
        public static readonly int GG_FRM_GRP_IOCTR = 6;

        public static readonly int GG_FRM_GRP_TRAP = 7;

        public static readonly int OO_IOCTR_LOGIN = 32771;

        public static readonly int OO_IOCTR_SET_RESP = 32770;

        public static readonly int OO_IOCTR_TRAP_PABX = 4;

        public static readonly int OO_IOCTR_RX_ENDERECO = 169;

        public static readonly int IOCTR_RESP_OK = 1;

        public static readonly int IOCTR_RESP_NOK = 2;

        public static readonly int DD_PABX_DESCNX = 0;

        public static readonly int DD_PABX_CONECTOU = 1;

        public static readonly int OO_IOCTR_GET = 3;

        public static readonly int OO_IOCTR_PEDIR_ENDERECO = 168;

        public static readonly int OO_IOCTR_MENSAGEM_SMS_FROM_CTI = 162;

        public static readonly int OO_IOCTR_CLICK_CALL = 163;

        public static readonly int OO_IOCTR_ATRIA_PRG_RM = 166;

        public static readonly int OO_IOCTR_CATEGORIA_PORTA = 172;

        public static readonly int OO_IOCTR_HISTORICO_PORTA = 173;

        public static readonly int OO_IOCTR_AGENDAS_PABX = 174;

        public static readonly int OO_IOCTR_MENSAGEM_TEXTO = 175;

        public static readonly int OO_IOCTR_TROCA_APELIDO = 176;

        public static readonly int OO_IOCTR_ENDERECO_CORREIO = 177;

        public static readonly int OO_IOCTR_COMANDO_EXTERNO = 178;

        public static readonly int OO_IOCTR_SET = 2;

        public static readonly int IOCTRL_COMANDOS_DISCAVEIS = 300;

        public static readonly int OO_IOCTRL_PEDE_COD_ACESSO = 182;

        public static readonly int AA_ADDR_SERV_DNS = 2;

        public static readonly int AA_SERV_CATEGORIA = 7;

        public static readonly int AA_SERV_AGENDA = 9;

        public static readonly int AA_ADDR_SERV_CHAMADA = 22;

        public static readonly int AA_ADDR_SERV_CORREIO = 24;

        public static readonly int AA_ADDR_FILE_SYSTEM = 140;

        public static readonly int DD_PORTA_VAZIA = 0xfff0;

        public static readonly int DD_PORTA_APP = 0xfff2;
    }
}
