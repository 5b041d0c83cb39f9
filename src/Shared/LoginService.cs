/*
 * Logs in to the PABX by sending a fixed request and records the outcome in bLoginSucesso, which
 * every other service checks before sending. It takes no callbacks. The result comes from the op
 * code of the reply received within 5000 ms, and Message explains a rejection or a missing reply.
 */
using System;
using System.Net.Sockets;


namespace Tallelio.Shared
{
    // Enviar conteúdo do objeto como Inactive Session.
    // ZZ_BYTE_SINCRONISMO, 40, 00, 06, 00, 03, 00, 21, 27(CAMPO COM O NUMERO COMPLETO COMEÇANDO PELO NUMERO 4(NUMERO DE IP)), 10, 00, 49, 00, 63, 00, 74, 00, 69, 00, 
    // 4D, 00, 6F, 00, 6E, 00, 69, 00, 74, 00, 6F, 00, 72, 00, 2C, 00, 31, 00, 32, 00, 
    // 33, 00, 34, 00


    public class LoginService : IPABXService
    {
        public void Execute(Socket socket)
        {
            if (socket != null)
            {
                if (socket.Connected)
                {
                    try
                    {
                        // Fixed packet, including its length bytes; nothing in it depends on
                        // runtime state.
                        byte[] tx = new byte[] { RxTxConsts.ZZ_BYTE_SINCRONISMO, 40,00, 06,00, 03,00, 21,39, 16,00, 
                            73,00, 99,00, 116,00, 105,00, 77,00, 111,00, 
                            110,00, 105,00, 116,00, 111,00, 114,00, 44,00, 49,00, 50,00, 
                            51,00, 52,00
                        };
                        socket.Send(tx);

                        int aplicationResp = 0;
                        int opResp = 0;

                        // The returned packet is not used; only opResp decides the outcome.
                        PABXCommunicationManager.Instance.ReceberIoctrl(socket, RxTxConsts.OO_IOCTR_GET,
                                                                        5000, out aplicationResp, out opResp);

                        if (opResp == RxTxConsts.IOCTR_RESP_OK)
                        {
                            PABXCommunicationManager.Instance.bLoginSucesso = true;
                        }
                        else if (opResp == RxTxConsts.IOCTR_RESP_NOK)
                        {
                            PABXCommunicationManager.Instance.bLoginSucesso = false;
                            PABXCommunicationManager.Instance.Message = "Resposta de Login incorreta(Aplicação incorreta).";
                        }
                        else
                        {
                            // Any op code other than OK or NOK clears the flag and is reported as
                            // no reply.
                            PABXCommunicationManager.Instance.bLoginSucesso = false;
                            PABXCommunicationManager.Instance.Message = "Não recebido resposta da central para o Login.";
                        }
                    }
                    catch (Exception e)
                    {
                        // On an exception bLoginSucesso keeps its previous value; only the
                        // connection state and Message change.
                        PABXCommunicationManager.Instance.OnSocketDisconnected();
                        PABXCommunicationManager.Instance.Message = PABXMessages.SendError;
                    }
                }
                else
                {
                    PABXCommunicationManager.Instance.Message = PABXMessages.NoConnection;
                    return;
                }
            }
            else
            {
                PABXCommunicationManager.Instance.Message = PABXMessages.NoConnection;
            }
        }
    }
}
