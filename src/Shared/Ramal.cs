/*
 * Holds one extension's settings as plain properties that XmlSerializer maps under the root
 * element atriacallazo, and checks a given password against senharamal. The manager builds a new
 * Ramal in Setup, fills empty fields before sending programming, and calls ValidatePassword before
 * every service.
 */
using System;
using System.Xml.Serialization;

namespace Tallelio.Shared
{
    [Serializable]
    [XmlRootAttribute("atriacallazo")]
    public class Ramal
    {
        private String _sigame     = "";
        private String _desvioocupado = "";
        private String _desvionaoatende = "";

        public String nomeramal { get; set; }
        public String nomeusuario { get; set; }
        public String tiporamal { get; set; }
        public String driverramal { get; set; }
        public String cadeado { get; set; }

        /// <summary>
        /// sigame, desvioocupado and desvionaoatende store and return an empty string in place of
        /// null, so readers never get null from them. The other string properties have no such
        /// guard.
        /// </summary>
        public String sigame
        {
            get { return (_sigame == null) ? string.Empty : _sigame; }
            set { _sigame = (value == null) ? string.Empty : value; }
        }
        public String desvioocupado
        {
            get { return (_desvioocupado == null) ? string.Empty : _desvioocupado; }
            set { _desvioocupado = (value == null) ? string.Empty : value; }
        }
        public String desvionaoatende
        {
            get { return (_desvionaoatende == null) ? string.Empty : _desvionaoatende; }
            set { _desvionaoatende = (value == null) ? string.Empty : value; }
        }
        public int tpdesvionatd { get; set; }
        public String naoperturbe { get; set; }
        public String desvioentrante { get; set; }
        public String maildvsmp { get; set; }
        public String maildvocp { get; set; }
        public String maildvnat { get; set; }
        public int mensagensnovas { get; set; }
        public int mensagensouvidas { get; set; }
        public String habmultcham { get; set; }
        public String intmultchamada { get; set; }
        public String cha1multchamada { get; set; }
        public String cha2multchamada { get; set; }
        public String multchamtg { get; set; }
        public String senharamal { get; set; }
        public String smsramal { get; set; }
        public String acessocorreio { get; set; }
        public String dsvextdeint { get; set; }
        public String dsvextdeext { get; set; }
        public String correioporemail { get; set; }
        public String email { get; set; }
        public String flash { get; set; }
        public String progcadeado { get; set; }

        public bool GetIntEhRamal(int tipo)
        {

            switch (tipo)
            {
                case 2:// RX_TIPO_RAMAL_DIGITAL
                case 3:// RX_TIPO_RAMAL_ANALOGICO
                case 45:// RX_TIPO_RAMAL_VIRTUAL_AUDIO
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns true only on an exact, case-sensitive match with senharamal. An empty senharamal
        /// fails without setting Message. The SENHA_NAO_CFG value and a mismatch each fail and
        /// write an explanation to the manager's Message. senharamal must be non-null, since Equals
        /// is called on it.
        /// </summary>
        public Boolean ValidatePassword(String pass)
        {
            if (senharamal.Equals(String.Empty))
            {
                return false;
            }
            if (senharamal.Equals(RxTxConsts.SENHA_NAO_CFG))
            {
                PABXCommunicationManager.Instance.Message = "Senha de programação do ramal não configurada na central";
                return false;
            }
            if (senharamal.Equals(pass) == true)
                return true;

            PABXCommunicationManager.Instance.Message = "Senha incorreta";
            return false;
        }
    }
}
