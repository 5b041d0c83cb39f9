/*
 * Service whose obsolete Execute leaves the socket untouched and reports nothing.
 */
using System;
using System.Net.Sockets;

namespace Tallelio.Shared
{   
    public class GetTrapPabxCnxService : IPABXService
    {
        [Obsolete]
        public void Execute(Socket socket)
        {
        }
    
    }
}
