/*
 * Carries the owning BaseTcpClient so static socket callbacks can reach it.
 */
using System.Net.Sockets;

public class SocketAsyncEventArgsData : SocketAsyncEventArgs
{
    public BaseTcpClient client;
}
