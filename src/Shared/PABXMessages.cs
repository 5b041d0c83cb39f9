/*
 * Fixed Portuguese error texts that the switch services put into PABXCommunicationManager.Message
 * before they call their failure callbacks.
 */
namespace Tallelio.Shared
{
    public class PABXMessages
    {
        public static readonly string NoConnection = "Sem conexão com a central.";
        public static readonly string SendError = "Falha no envio de dados para a central.";
        public static readonly string DNSRamalError = "Não recebeu indice do Ramal.";
        public static readonly string LoginError = "Ocorreu um erro no login.";
        public static readonly string Timeout = "Pabx demorou para responder.";
    }
}
