/*
 * Holds one accepted PLC TCP connection, together with a sequential id and the remote IP address
 * read once from the socket when the object is built.
 */
using PlcServer.Controllers;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System.Net;
using System.Net.Sockets;

namespace PlcServer
{
    public class Client
    {
        public Client(int clientId, TcpClient tcpClient)
        {
            Id = clientId;
            TcpClient = tcpClient;
            var remoteEndPoint = tcpClient.Client.RemoteEndPoint as IPEndPoint;
            IPAddress = remoteEndPoint.Address;
        }

        public int Id { get; }
        public IPAddress IPAddress { get; }
        public TcpClient TcpClient { get; }
    }
}
