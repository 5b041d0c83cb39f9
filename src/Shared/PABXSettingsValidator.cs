/*
 * Static checks for the connection settings form: address, port, password and extension number.
 * Each check returns false for bad input and never throws.
 */
using System;
using System.Net;

namespace Tallelio.Shared
{
    public class PABXSettingsValidator
    {
        public static bool ValidateIP(string ip)
        {

            IPAddress Ip;
            return IPAddress.TryParse(ip, out Ip);
        }
        public static bool IsValidHostname(string hostname)
        {
            try
            {
                // CheckHostName returns Unknown for empty or malformed text. Valid IPv4 or IPv6
                // strings are also accepted here.
                var r = Uri.CheckHostName(hostname);
                return r != UriHostNameType.Unknown;
            }
            catch
            {
                return false;
            }
        }

        public static bool ValidateDomain(string domain)
        {
            return ValidateIP(domain) || IsValidHostname(domain);
        }

        /// <summary>
        /// TryParse leaves valor at 0 when parsing fails, so "abc" and "0" are rejected while
        /// "5060" is accepted.
        /// </summary>
        public static bool ValidatePort(string port)
        {
            if (!string.IsNullOrWhiteSpace(port))
            {
                int valor;
                Int32.TryParse(port, out valor);
                if (valor > 0 && valor <= 65535)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts at most 8 characters that parse to a positive int. For example, "0012" passes,
        /// while "0000" and "-5" fail.
        /// </summary>
        public static bool ValidatePassword(string senha)
        {
            int MAX_DIGITS = 8;
            if (!string.IsNullOrWhiteSpace(senha) && senha.Length <= MAX_DIGITS)
            {
                int valor = 0;
                Int32.TryParse(senha, out valor);

                if (valor > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same rule as the password check, but the length limit comes from
        /// RxTxConsts.TAMANHO_MAX_NR_RAMAL.
        /// </summary>
        public static bool ValidateRamal(string ramal)
        {
            if (!string.IsNullOrWhiteSpace(ramal) && ramal.Length <= RxTxConsts.TAMANHO_MAX_NR_RAMAL)
            {
                int valor = 0;
                Int32.TryParse(ramal, out valor);
                if (valor > 0)
                    return true;
            }
            return false;
        }
    }
}
