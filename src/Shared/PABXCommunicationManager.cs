/*
 * Holds the single connection to the PABX and the settings it uses, and runs each request against
 * it. Settings are saved with CrossSettings and applied by Setup, which validates host and ports
 * and clears the cached per-extension flags. Each public request starts a worker thread that takes
 * the static semaphore and logs in over the shared socket. It then runs DNSRamal and
 * GetProgrammingRamal until their flags are set, checks Password with Ramal.ValidatePassword, and
 * runs one service object on the socket. ReceberIoctrl is the shared reader that services call to
 * pull one framed reply from the stream.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace Tallelio.Shared
{
    /// <summary>
    /// A lazily created singleton reached through Instance. Services such as SMSService read
    /// indiceDNSRamal and Ramal from it and write their user-facing outcome into Message.
    /// </summary>
    public class PABXCommunicationManager
    {
        /// <summary>
        /// One socket is shared by every request. OpenSocket replaces it whenever it is null, not
        /// connected or flagged by SocketDisconnected, and Setup closes it when the endpoint
        /// changes.
        /// </summary>
        private Socket socket;

        private const int ConnectTimeout = 5000;
        /// <summary>
        /// Set by OnSocketDisconnected and cleared by OpenSocket once a connect attempt stops
        /// waiting. It forces a fresh socket on the next Login even if the old one still reports
        /// Connected.
        /// </summary>
        public bool SocketDisconnected = false;

        /// <summary>
        /// Read right after Login to decide whether a request goes on. Login runs LoginService only
        /// while this is false, and both Setup (on an endpoint change) and OnSocketDisconnected
        /// reset it.
        /// </summary>
        public bool bLoginSucesso;
        /// <summary>
        /// bRxIndiceDNS and recebeuProgramacaoRamal guard DNSRamal and GetProgrammingRamal, so each
        /// runs only until its flag is set. Setup clears both, and GetCategoryRamal and
        /// GetProvisionsRamal clear recebeuProgramacaoRamal to force a new read.
        /// </summary>
        public bool bRxIndiceDNS;
        public bool enviouDNSRamal = false;
        public bool recebeuProgramacaoRamal = false;
        /// <summary>
        /// Passed to HistoryService and AgendaService and read by SMSService as enderecoPABX, the
        /// address used in outgoing frames and matched against a reply's origem.
        /// </summary>
        public int indiceDNSRamal;


        /// <summary>
        /// Created with one free slot, so only one request at a time drives the shared socket. Each
        /// worker waits on it before Login and releases it after its service returns.
        /// </summary>
        private static Semaphore PabxAccess;

        private DNSRamalService dnsRamalService = null;
        private HistoryService historyService = null;
        private LoginService loginService = null;
        private AgendaService agendaService = null;
        private ProgrammingRamalService progRamalService = null;
        private CategoryRamalService categoryRamalService = null;
        private ProvisioningService provisioningService = null;
        private SMSService SMSService = null;
        private TIMsgService TIMsgService = null;
        private DialingService dialingService = null;
        private ChangeUserNameService changeUserNameService = null;
        private ExternalActuationService externalActuationService = null;

        private bool _setupCorrect = false;

        public string IpAddress { get; set; }

        public string IpAddressNAT { get; set; }

        public int Port { get; set; }

        public int PortNAT { get; set; }

        public string Password { get; set; }

        public string RamalNumber { get; set; }

        public string Message { get; set; }

        public bool LocalConnected { get; set; }

        public Ramal Ramal { get; set; }

        public CategoryRamal CategoryRamal { get; set; }

        public System.Collections.Generic.List<AgendaItem> Agenda = new System.Collections.Generic.List<AgendaItem>();

        public System.Collections.Generic.List<string> History = new System.Collections.Generic.List<string>();

        public bool SetupCorrect
        {
            get { return _setupCorrect; }
            set { _setupCorrect = value; }
        }

        private static PABXCommunicationManager _instance;

        PABXCommunicationManager()
        {
            PabxAccess = new Semaphore(1, 1);
        }

        /// <summary>
        /// Creates the instance on first read. The private constructor makes this the only way to
        /// get one, and that constructor also creates the semaphore.
        /// </summary>
        public static PABXCommunicationManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new PABXCommunicationManager();
                return _instance;
            }
        }

        /// <summary>
        /// Stores the six connection values under fixed keys and applies them through Setup. It
        /// then calls GetAgenda, which runs on its own thread with no-op callbacks, so SaveSettings
        /// returns before any network work is done.
        /// </summary>
        public void SaveSettings(string ipAddress, string ipAddressNAT, int port, int portNAT, string numRamal, string password)
        {
            Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("ip", ipAddress);
            Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("ipNAT", ipAddressNAT);
            Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("port", port);
            Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("portNAT", portNAT);
            Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("ramal", numRamal);
            Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("password", password);

            Setup(ipAddress, ipAddressNAT, port, portNAT, numRamal, password);
            GetAgenda();
        }

        /// <summary>
        /// Reads back the values SaveSettings stored, mirrors them into UserManager's current user
        /// when there is one, and applies them with Setup. Ports default to 51001 when never saved,
        /// and a stored 0 is also mapped to 51001 before Setup. The user object gets the value
        /// before that mapping: for a stored 0, ICTI_port becomes "0" while Setup receives 51001.
        /// </summary>
        public void LoadSettings()
        {
            string ipAddress = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("ip", "");
            string ipAddressNAT = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("ipNAT", "");
            int port = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("port", 51001);
            int portNAT = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("portNAT", 51001);
            string numRamal = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("ramal", "");
            string password = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("password", "");

            try
            {
                // Any exception while filling the user object is logged and ignored, so Setup
                // still runs.
                if (UserManager.Instance.ItemUser != null)
                {
                    UserManager.Instance.ItemUser.ICTI_IP = ipAddress;
                    UserManager.Instance.ItemUser.ICTI_IP_NAT = ipAddressNAT;
                    UserManager.Instance.ItemUser.ICTI_port = port.ToString();
                    UserManager.Instance.ItemUser.ICTI_port_NAT = portNAT.ToString();
                    UserManager.Instance.ItemUser.ICTI_number = numRamal;
                    UserManager.Instance.ItemUser.ICTI_pass = password;
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("User is null not instance: " + e.Message);
            }
            port = port != 0 ? port : 51001;
            portNAT = portNAT != 0 ? portNAT : 51001;

            Setup(ipAddress, ipAddressNAT, port, portNAT, numRamal, password);
        }

        /// <summary>
        /// Removes only the keys SaveSettings wrote. The in-memory properties and the socket are
        /// untouched, so the current connection stays usable until Setup runs again.
        /// </summary>
        public void ClearSettings()
        {
            try
            {
                Plugin.Settings.CrossSettings.Current.Remove("ip");
                Plugin.Settings.CrossSettings.Current.Remove("ipNAT");
                Plugin.Settings.CrossSettings.Current.Remove("port");
                Plugin.Settings.CrossSettings.Current.Remove("portNAT");
                Plugin.Settings.CrossSettings.Current.Remove("ramal");
                Plugin.Settings.CrossSettings.Current.Remove("password");
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
            }
        }

        /// <summary>
        /// Used by SaveSettings; starts the threaded fetch with callbacks that do nothing.
        /// </summary>
        public void GetAgenda()
        {
            GetAgenda(() => { }, () => { });
        }

        /// <summary>
        /// SetupCorrect ends true only if ipAddress passes IsValidHostname and port passes
        /// ValidatePort. When a NAT address is given, it and portNAT must pass too; an empty NAT
        /// address skips those two checks. Example: a valid host and port with empty NAT gives
        /// true, but the same with a NAT host that fails validation gives false.
        /// </summary>
        public void Setup(String ipAddress, String ipAddressNAT, int port, int portNAT, String numRamal, String password)
        {
            SetupCorrect = false;

            //validar dnsname
            if (PABXSettingsValidator.IsValidHostname(ipAddress))
                SetupCorrect = true;

            if (!PABXSettingsValidator.ValidatePort(port.ToString()))
                SetupCorrect = false;
            if (!string.IsNullOrEmpty(ipAddressNAT))
            {
                if (!PABXSettingsValidator.IsValidHostname(ipAddressNAT))
                    SetupCorrect = false;

                if (!PABXSettingsValidator.ValidatePort(portNAT.ToString()))
                    SetupCorrect = false;
            }
            // Changing only the password or extension number keeps the socket and its login. A
            // changed host or port closes it and clears bLoginSucesso, so the next Login
            // reconnects and logs in again.
            if (ipAddress != IpAddress || ipAddressNAT != IpAddressNAT || port != Port || portNAT != PortNAT)
            {
                if (socket != null)
                {
                    socket.Close();
                    bLoginSucesso = false;
                }
            }

            IpAddress = ipAddress;
            IpAddressNAT = ipAddressNAT;
            Port = port;
            PortNAT = portNAT;
            Password = password;
            RamalNumber = numRamal;

            // A fresh Ramal with an empty senharamal replaces the old one, so ValidatePassword
            // returns false until senharamal is filled again.
            Ramal = new Shared.Ramal();
            Ramal.nomeramal = numRamal;
            Ramal.senharamal = string.Empty;

            // saber se ja recebeu Indice ou Programação do Ramal
            bRxIndiceDNS = recebeuProgramacaoRamal = enviouDNSRamal = false;
        }
        /// <summary>
        /// Connects only when there is no usable socket; LocalConnected picks the local or the NAT
        /// address and port. Literal IPv4 or IPv6 text is parsed and connected to directly, and
        /// anything else goes to the host-name overload. The wait is capped at ConnectTimeout (5000
        /// ms). On timeout the socket is closed and the thrown exception is caught and logged here,
        /// so OpenSocket never throws and Login carries on with whatever socket state results.
        /// </summary>
        private void OpenSocket()
        {
            if (socket == null || !socket.Connected || SocketDisconnected)
            {
                try
                {
                    // Create TCP/IP socket
                    socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // Default read timeout for the session. ReceberIoctrl swaps in its own value
                    // for each reply and puts this one back before it returns.
                    socket.ReceiveTimeout = 1500;

                    string ipHost = "";
                    int port = 0;

                    if (LocalConnected)
                    {
                        ipHost = IpAddress;
                        port = Port;
                    }
                    else
                    { // connect width NAT
                        ipHost = IpAddressNAT;
                        port = PortNAT;
                    }

                    IAsyncResult result;

                    if ((System.Uri.CheckHostName(ipHost) == System.UriHostNameType.IPv4) ||
                        System.Uri.CheckHostName(ipHost) == System.UriHostNameType.IPv6)
                    {
                        result = socket.BeginConnect(System.Net.IPAddress.Parse(ipHost), port, null, null);
                    }
                    else
                    {
                        result = socket.BeginConnect(ipHost, port, null, null);
                    }

                    // Waits on the connect's handle instead of blocking in Connect, so an
                    // unreachable host costs at most five seconds.
                    var success = result.AsyncWaitHandle.WaitOne(ConnectTimeout, true);
                    // Cleared as soon as waiting ends, before success is checked, so even a failed
                    // attempt clears it. The next OpenSocket then decides from socket.Connected.
                    SocketDisconnected = false;

                    if (!success)
                    {
                        socket.Close();
                        throw new ApplicationException("erro");
                    }

                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Erro: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Services call this when a socket operation throws; SMSService does so in its catch.
        /// Shutdown errors are only logged, so the close and flag updates always happen. Setting
        /// SocketDisconnected makes the next OpenSocket build a new socket, and clearing
        /// bLoginSucesso makes the next Login log in again.
        /// </summary>
        public void OnSocketDisconnected()
        {

            try
            {
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Erro: " + e.Message);
            }
            socket.Close();
            bLoginSucesso = false;
            SocketDisconnected = true;
        }

        /// <summary>
        /// Does nothing when settings are invalid. Otherwise it ensures a socket and runs
        /// LoginService only while bLoginSucesso is false, so a session already logged in is reused
        /// across requests.
        /// </summary>
        public void Login()
        {
            if (SetupCorrect)
            {
                OpenSocket();
                // verificando se ja tem conexão (pode requerer no envio de programação do ramal)
                if (!bLoginSucesso)
                {
                    loginService = new LoginService();
                    loginService.Execute(socket);
                }
            }
        }

        /// <summary>
        /// Runs DNSRamalService for the current Ramal until bRxIndiceDNS is set. The services below
        /// use indiceDNSRamal, so this must run before them.
        /// </summary>
        public void DNSRamal()
        {
            if (!bRxIndiceDNS)
            {
                dnsRamalService = new DNSRamalService(Ramal);
                dnsRamalService.Execute(socket);
            }
        }

        /// <summary>
        /// Runs ProgrammingRamalService only while recebeuProgramacaoRamal is false; clearing that
        /// flag forces a new read.
        /// </summary>
        public void GetProgrammingRamal()
        {
            if (!recebeuProgramacaoRamal)
            {
                progRamalService = new ProgrammingRamalService();
                progRamalService.Execute(socket);
            }
        }

        /// <summary>
        /// Every request method below follows this pattern. A new thread first checks SetupCorrect,
        /// failing with an invalid-settings message without touching the semaphore. Under
        /// PabxAccess it runs Login, DNSRamal and GetProgrammingRamal, checks Password, and only
        /// then builds and runs the service. A failed login sets a no-connection Message, while a
        /// password failure keeps whatever ValidatePassword wrote. The callbacks run on the worker
        /// thread, and those called directly here run before the semaphore is released.
        /// </summary>
        public void GetHistory(Action success, Action failure)
        {
            new System.Threading.Thread(() =>
            {
                if (SetupCorrect)
                {
                    PabxAccess.WaitOne();
                    Login();
                    if (bLoginSucesso)
                    {
                        DNSRamal();
                        GetProgrammingRamal();
                        if (Ramal.ValidatePassword(Password))
                        {
                            // HistoryService gets the extension index and wrappers around the
                            // caller's callbacks, and reports its outcome through them.
                            historyService = new HistoryService(indiceDNSRamal, () => { success(); }, () => { failure(); });
                            historyService.Execute(socket);
                        }
                        else
                        {
                            failure();
                        }
                    }
                    else
                    {
                        Message = "Sem conexão com a central";
                        failure();
                    }

                    PabxAccess.Release();

                }
                else
                {
                    Message = "Configurações Inválidas";
                    failure();
                }
            }).Start();
        }

        /// <summary>
        /// Same sequence as GetHistory, using AgendaService. agendaService is set back to null at
        /// the end of the thread on every path.
        /// </summary>
        public void GetAgenda(Action success, Action failure)
        {
            new System.Threading.Thread(() =>
            {
                if (SetupCorrect)
                {
                    PabxAccess.WaitOne();
                    Login();
                    if (bLoginSucesso)
                    {
                        DNSRamal();
                        GetProgrammingRamal();
                        if (Ramal.ValidatePassword(Password))
                        {
                            agendaService = new AgendaService(indiceDNSRamal, () => { success(); }, () => { failure(); });
                            agendaService.Execute(socket);
                        }
                        else
                        {
                            failure();
                        }
                    }
                    else
                    {
                        Message = "Sem conexão com a central";
                        failure();
                    }

                    PabxAccess.Release();
                }
                else
                {
                    Message = "Configurações Inválidas";
                    failure();
                }
                agendaService = null;
            }).Start();
        }

        /// <summary>
        /// Same sequence as GetHistory, except that recebeuProgramacaoRamal is cleared first. That
        /// makes GetProgrammingRamal read the programming again before CategoryRamalService runs,
        /// even if it was read earlier in the session.
        /// </summary>
        public void GetCategoryRamal(Action success, Action failure)
        {
            new System.Threading.Thread(() =>
            {
                if (SetupCorrect)
                {
                    PabxAccess.WaitOne();
                    Login();
                    if (bLoginSucesso)
                    {
                        DNSRamal();
                        recebeuProgramacaoRamal = false;
                        GetProgrammingRamal();
                        if (Ramal.ValidatePassword(Password))
                        {
                            categoryRamalService = new CategoryRamalService(() => { success(); }, () => { failure(); });
                            categoryRamalService.Execute(socket);
                        }
                        else
                        {
                            failure();
                        }
                    }
                    else
                    {
                        Message = "Sem conexão com a central";
                        failure();
                    }

                    PabxAccess.Release();

                }
                else
                {
                    Message = "Configurações Inválidas";
                    failure();
                }
            }).Start();
        }

        /// <summary>
        /// Like GetCategoryRamal, this forces a fresh programming read. The success callback
        /// receives the dictionary that ProvisioningService passes back.
        /// </summary>
        public void GetProvisionsRamal(Action<System.Collections.Generic.Dictionary<string, string>> success, Action failure)
        {
            new System.Threading.Thread(() =>
            {
                if (SetupCorrect)
                {
                    PabxAccess.WaitOne();
                    Login();
                    if (bLoginSucesso)
                    {
                        DNSRamal();

                        recebeuProgramacaoRamal = false;
                        GetProgrammingRamal();
                        if (Ramal.ValidatePassword(Password))
                        {
                            provisioningService = new ProvisioningService((response) => { success(response); }, () => { failure(); });
                            provisioningService.Execute(socket);
                        }
                        else
                        {
                            failure();
                        }
                    }
                    else
                    {
                        Message = "Sem conexão com a central";
                        failure();
                    }

                    PabxAccess.Release();

                }
                else
                {
                    Message = "Configurações Inválidas";
                    failure();
                }
            }).Start();
        }

        /// <summary>
        /// Same sequence as GetHistory. SMSService builds the frame from message and receiver and
        /// sets Message to the outcome.
        /// </summary>
        public void SendSMS(Action success, Action failure, string message, string receiver)
        {
            new System.Threading.Thread(() =>
            {
                if (SetupCorrect)
                {
                    PabxAccess.WaitOne();
                    Login();
                    if (bLoginSucesso)
                    {
                        DNSRamal();
                        GetProgrammingRamal();
                        if (Ramal.ValidatePassword(Password))
                        {
                            SMSService = new SMSService(() => { success(); }, () => { failure(); }, message, receiver);
                            SMSService.Execute(socket);
                        }
                        else
                        {
                            failure();
                        }
                    }
                    else
                    {
                        Message = "Sem conexão com a central";
                        failure();
                    }

                    PabxAccess.Release();

                }
                else
                {
                    Message = "Configurações Inválidas";
                    failure();
                }
            }).Start();
        }

        /// <summary>
        /// Same sequence, sending message to receiver through TIMsgService.
        /// </summary>
        public void SendTIMessage(Action success, Action failure, string message, string receiver)
        {
            new System.Threading.Thread(() =>
            {
                if (SetupCorrect)
                {
                    PabxAccess.WaitOne();
                    Login();
                    if (bLoginSucesso)
                    {
                        DNSRamal();
                        GetProgrammingRamal();
                        if (Ramal.ValidatePassword(Password))
                        {
                            TIMsgService = new TIMsgService(() => { success(); }, () => { failure(); }, message, receiver);
                            TIMsgService.Execute(socket);
                        }
                        else
                        {
                            failure();
                        }
                    }
                    else
                    {
                        Message = "Sem conexão com a central";
                        failure();
                    }

                    PabxAccess.Release();

                }
                else
                {
                    Message = "Configurações Inválidas";
                    failure();
                }
            }).Start();
        }

        /// <summary>
        /// Same sequence, running DialingService with source and destiny.
        /// </summary>
        public void Dial(Action success, Action failure, string source, string destiny)
        {
            new System.Threading.Thread(() =>
            {
                if (SetupCorrect)
                {
                    PabxAccess.WaitOne();
                    Login();
                    if (bLoginSucesso)
                    {
                        DNSRamal();
                        GetProgrammingRamal();
                        if (Ramal.ValidatePassword(Password))
                        {
                            dialingService = new DialingService(() => { success(); }, () => { failure(); }, source, destiny);
                            dialingService.Execute(socket);
                        }
                        else
                        {
                            failure();
                        }
                    }
                    else
                    {
                        Message = "Sem conexão com a central";
                        failure();
                    }

                    PabxAccess.Release();

                }
                else
                {
                    Message = "Configurações Inválidas";
                    failure();
                }
            }).Start();
        }

        public void ChangeUserName(Action success, Action failure, string newUsername)
        {
            new System.Threading.Thread(() =>
            {
                if (SetupCorrect)
                {
                    PabxAccess.WaitOne();
                    Login();
                    if (bLoginSucesso)
                    {
                        DNSRamal();
                        GetProgrammingRamal();
                        if (Ramal.ValidatePassword(Password))
                        {
                            // When newUsername already equals Ramal.nomeusuario, nothing is sent
                            // and success is reported directly with a success message.
                            if (newUsername != Ramal.nomeusuario)
                            {
                                changeUserNameService = new ChangeUserNameService(() => { success(); }, () => { failure(); }, newUsername);
                                changeUserNameService.Execute(socket);
                            }
                            else
                            {
                                Message = "Nome do usuário alterado com sucesso.";
                                success();
                            }
                        }
                        else
                        {
                            failure();
                        }
                    }
                    else
                    {
                        Message = "Sem conexão com a central";
                        failure();
                    }

                    PabxAccess.Release();

                }
                else
                {
                    Message = "Configurações Inválidas";
                    failure();
                }
            }).Start();
        }

        /// <summary>
        /// Same sequence, passing the actuation type and number to ExternalActuationService.
        /// </summary>
        public void ExternalActuation(Action success, Action failure, string tipoAcionamentoExterno, int numeroAcionamentoExterno)
        {
            new System.Threading.Thread(() =>
            {
                if (SetupCorrect)
                {
                    PabxAccess.WaitOne();
                    Login();
                    if (bLoginSucesso)
                    {
                        DNSRamal();
                        GetProgrammingRamal();
                        if (Ramal.ValidatePassword(Password))
                        {
                            externalActuationService = new ExternalActuationService(() => { success(); }, () => { failure(); }, tipoAcionamentoExterno, numeroAcionamentoExterno);
                            externalActuationService.Execute(socket);
                        }
                        else
                        {
                            failure();
                        }
                    }
                    else
                    {
                        Message = "Sem conexão com a central";
                        failure();
                    }

                    PabxAccess.Release();

                }
                else
                {
                    Message = "Configurações Inválidas";
                    failure();
                }
            }).Start();
        }

        /// <summary>
        /// Same sequence, but CheckEmptyFields runs after the programming read and before the
        /// password check. SendProgrammingRamalService therefore sees the listed Ramal fields
        /// non-null.
        /// </summary>
        public void SendProgRamal(Action success, Action failure)
        {
            new System.Threading.Thread(
            () =>
            {
                if (SetupCorrect)
                {
                    PabxAccess.WaitOne();
                    Login();
                    if (bLoginSucesso)
                    {
                        DNSRamal();
                        GetProgrammingRamal();
                        CheckEmptyFields();
                        if (Ramal.ValidatePassword(Password))
                        {
                            SendProgrammingRamalService sendProgRamalService = new SendProgrammingRamalService(() => { success(); }, () => { failure(); });
                            sendProgRamalService.Execute(socket);
                        }
                        else
                        {
                            failure();
                        }
                    }
                    else
                    {
                        Message = "Sem conexão com a central";
                        failure();
                    }

                    PabxAccess.Release();

                }
                else
                {
                    Message = "Configurações Inválidas";
                    failure();
                }
            }
            ).Start();
        }

        /// <summary>
        /// Each listed field that is null or empty becomes a single space, except sigame, which
        /// becomes an empty string. Fields that already hold text are left alone. Example:
        /// desvioentrante null becomes " ", and sigame null becomes "".
        /// </summary>
        private void CheckEmptyFields()
        {
            if (Ramal.desvioocupado == null || Ramal.desvioocupado.Length < 1)
            {
                Ramal.desvioocupado = " ";
            }
            if (Ramal.desvionaoatende == null || Ramal.desvionaoatende.Length < 1)
            {
                Ramal.desvionaoatende = " ";
            }
            if (Ramal.desvioentrante == null || Ramal.desvioentrante.Length < 1)
            {
                Ramal.desvioentrante = " ";
            }
            if (Ramal.sigame == null || Ramal.sigame.Length < 1)
            {
                Ramal.sigame = "";
            }
            if (Ramal.intmultchamada == null || Ramal.intmultchamada.Length < 1)
            {
                Ramal.intmultchamada = " ";
            }
            if (Ramal.cha1multchamada == null || Ramal.cha1multchamada.Length < 1)
            {
                Ramal.cha1multchamada = " ";
            }
            if (Ramal.cha2multchamada == null || Ramal.cha2multchamada.Length < 1)
            {
                Ramal.cha2multchamada = " ";
            }
        }

        /// <summary>
        /// Wraps Socket.Receive with up to five tries, retrying at once only on WouldBlock. The
        /// loop test sees attempts 5, 4, 3, 2 and 1, so a WouldBlock on the fifth try (attempts now
        /// 0) is rethrown like any other socket error. Other exceptions are logged and rethrown.
        /// The result is whatever Receive returned: possibly fewer bytes than size, or 0 when the
        /// peer has closed.
        /// </summary>
        private int socketReceiveDontWouldBlock(Socket socket, byte[] dataOut, int offset, int size)
        {
            int rx = 0;

            int attempts = 5;
            while (attempts-- > 0)
            {
                try
                {
                    rx = socket.Receive(dataOut, offset, size, SocketFlags.None);
                }
                catch (SocketException e)
                {
                    if (e.SocketErrorCode == SocketError.WouldBlock && attempts > 0)
                    {
                        rx = 0;
                        continue;
                    }

                    throw;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error: " + e.Message);
                    throw;
                }

                break;
            }

            return rx;
        }

        /// <summary>
        /// Reads the next reply frame of type tipoIoctrl and returns its data bytes, or an empty
        /// array on a short read. The socket's read timeout is set to timeOut for the call and
        /// restored on every return, but exceptions from the reads reach the caller. Frames of
        /// another group are drained whole. A frame of the right group but another type is left in
        /// the stream and passed over by the byte-by-byte search for the next sync byte.
        /// </summary>
        public byte[] ReceberIoctrl(Socket socket, int tipoIoctrl, int timeOut, out int origem, out int statusIoctrRsp)
        {
            byte[] rxData;
            byte[] rxBuffer = new byte[7];
            int rx = 0;
            int tam;
            int TT;
            int parcial = 0;
            bool status = false;

            int timeOutOriginal = socket.ReceiveTimeout;
            socket.ReceiveTimeout = timeOut;



            statusIoctrRsp = 0;
            origem = 0;

            while (true)
            {
                // Discards bytes one at a time until the sync byte appears, so reading can start
                // mid-stream.
                rx = socketReceiveDontWouldBlock(socket, rxBuffer, 0, 1);
                if ((rx > 0) && (rxBuffer[0] != RxTxConsts.ZZ_BYTE_SINCRONISMO))
                    continue;

                // Only a zero-byte read (peer closed) reaches here, since a non-sync byte loops
                // and a sync byte has rx equal to 1.
                if (rx != 1)
                {
                    socket.ReceiveTimeout = timeOutOriginal;
                    return new byte[0];
                }


                // The six header bytes after the sync byte: TT in indexes 1-2, the frame group in
                // 3-4 and the type in 5-6.
                rx = socketReceiveDontWouldBlock(socket, rxBuffer, 1, 6);
                if (rx != 6)
                {
                    socket.ReceiveTimeout = timeOutOriginal;
                    return new byte[0];
                }

                TT = Util.BytesToInt(rxBuffer[1], rxBuffer[2]);

                // TT counts the bytes after the sync byte and TT itself. Once group and type (four
                // bytes) are read, TT − 4 bytes of the frame remain; for example, TT = 10 leaves 6
                // bytes.
                parcial = 4;

                /* Testa ioctl recebido*/
                if (Util.BytesToInt(rxBuffer[3], rxBuffer[4]) == RxTxConsts.GG_FRM_GRP_IOCTR)
                {
                    // The top bit of rxBuffer[6] flags that a two-byte status follows. It is
                    // cleared before the comparison, so a flagged reply still matches tipoIoctrl.
                    if ((rxBuffer[6] & 0x80) == 0x80)
                    {
                        status = true;
                        rxBuffer[6] = (byte)(rxBuffer[6] & 0x7F);
                    }

                    if (Util.BytesToInt(rxBuffer[5], rxBuffer[6]) == tipoIoctrl)
                    {
                        break;
                    }
                }
                else
                {
                    // For any other group, the rest of the frame is drained so the next search
                    // starts at a frame boundary. A TT below 4 would give a negative length, so
                    // the read gives up instead.
                    if (TT < parcial)
                    {
                        socket.ReceiveTimeout = timeOutOriginal;
                        return new byte[0];
                    }
                    byte[] Buffer = new byte[TT - parcial];
                    for (int lidos = 0; lidos < Buffer.Length && rx > 0; lidos += rx)
                        rx = socketReceiveDontWouldBlock(socket, Buffer, lidos, Buffer.Length - lidos);
                }

            }

            // A matching reply then holds the status (only when flagged), origem and the data
            // length tam, each read as two bytes through Util.BytesToInt.
            byte[] rxBufDado = new byte[2];
            if (status)
            {
                rx = socketReceiveDontWouldBlock(socket, rxBufDado, 0, 2);
                if (rx != 2)
                {
                    socket.ReceiveTimeout = timeOutOriginal;
                    return new byte[0];
                }

                statusIoctrRsp = Util.BytesToInt(rxBufDado[0], rxBufDado[1]);
            }

            rx = socketReceiveDontWouldBlock(socket, rxBufDado, 0, 2);
            if (rx != 2)
            {
                socket.ReceiveTimeout = timeOutOriginal;
                return new byte[0];
            }

            origem = Util.BytesToInt(rxBufDado[0], rxBufDado[1]);


            rx = socketReceiveDontWouldBlock(socket, rxBufDado, 0, 2);
            if (rx != 2)
            {
                socket.ReceiveTimeout = timeOutOriginal;
                return new byte[0];
            }

            tam = Util.BytesToInt(rxBufDado[0], rxBufDado[1]);

            // LMM_OBN_Rm_Alterado levanta tamanho*2 bytes, 2048*2 msg
            tam = tam * 2;

            // Example: tam 3 becomes 6 bytes to read. A tam of 0 yields an empty array, the same
            // value the failure paths return.
            rxData = new byte[tam];


            if (tam > 0)
            {
                int nRx = 0;

                while (nRx < tam)
                {
                    // Each call asks for at most NUM_MAX_DADOS_PACOTE bytes and advances by what
                    // Receive actually returned. A zero return ends the read with an empty result.
                    if ((tam - nRx) > RxTxConsts.NUM_MAX_DADOS_PACOTE)
                    {
                        rx = socketReceiveDontWouldBlock(socket, rxData, nRx, RxTxConsts.NUM_MAX_DADOS_PACOTE);
                        nRx += rx;
                    }
                    else
                    {
                        rx = socketReceiveDontWouldBlock(socket, rxData, nRx, (tam - nRx));
                        nRx += rx;
                    }
                    if (rx <= 0)
                    {
                        socket.ReceiveTimeout = timeOutOriginal;
                        return new byte[0];
                    }
                }
            }
            socket.ReceiveTimeout = timeOutOriginal;

            return rxData;
        }
    }
}
