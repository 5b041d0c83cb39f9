/*
 * Contract for a service that does its work on a supplied socket.
 */
using System.Net.Sockets;

namespace Tallelio.Shared
{
    public interface IPABXService {
        void Execute(Socket socket);
    }
}
