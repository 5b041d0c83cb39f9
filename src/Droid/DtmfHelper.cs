/*
 * Turns a dial string into DTMF event codes and sends each one to the current PortSIP session. The
 * digits 0-9 map to 0-9, '*' to 10, '#' to 11 and the uppercase letters A-D to 12-15. Every other
 * character, including lowercase letters and the listed punctuation, is dropped. For example,
 * "1*#" sends 1, 10 and 11.
 */
using System.Collections.Generic;
using PortSIP;

namespace Tallelio.Droid
{
    class DtmfHelper
    {
        public static void SendDtmfCmd(string command, int dtmfMode)
        {
            var commands = new List<int>();

            // All codes are collected first, then sent in order. Nothing is sent for an empty
            // string.
            foreach (char c in command.ToCharArray())
            {
                switch (c)
                {
                    case '0':
                        commands.Add(0);
                        break;
                    case '1':
                        commands.Add(1);
                        break;
                    case '2':
                        commands.Add(2);
                        break;
                    case '3':
                        commands.Add(3);
                        break;
                    case '4':
                        commands.Add(4);
                        break;
                    case '5':
                        commands.Add(5);
                        break;
                    case '6':
                        commands.Add(6);
                        break;
                    case '7':
                        commands.Add(7);
                        break;
                    case '8':
                        commands.Add(8);
                        break;
                    case '9':
                        commands.Add(9);
                        break;
                    case '*':
                        commands.Add(10);
                        break;
                    case '#':
                        commands.Add(11);
                        break;
                    case 'A':
                        commands.Add(12);
                        break;
                    case 'B':
                        commands.Add(13);
                        break;
                    case 'C':
                        commands.Add(14);
                        break;
                    case 'D':
                        commands.Add(15);
                        break;

                    case ',':
                        break;
                    case '+':
                        break;
                    case '-':
                        break;
                    case '.':
                        break;
                    case '\'':
                        break;
                    case '(':
                        break;
                    case ')':
                        break;
                    case '/':
                        break;
                    case '&':
                        break;
                    case '%':
                        break;
                    case '$':
                        break;

                    default:
                        break;
                }
            }

            foreach (var item in commands)
            {
                // dtmfMode is cast straight to DTMF_METHOD. Each code is sent with the same fixed
                // arguments 160 and true, to whatever session is current at that moment.
                PortSipManager.Instance.engine.sendDtmf(PortSipManager.Instance.CurrentSession.SessionID, (DTMF_METHOD)dtmfMode, item, 160, true);
            }
        }
    }
}
