/*
 * Sends one UTF-8 message to the licence server over a new TCP connection and returns the server's
 * whole reply as text; host and port come from the RoleServer and RolePort app settings.
 */
using System.Configuration;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace AppRole
{
    public class Client
    {
        /// <summary>
        /// 发送消息到授权服务器并返回应答，服务器地址和端口取自配置RoleServer和RolePort
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public string Send(string message)
        {
            string server = ConfigurationManager.AppSettings["RoleServer"];
            // A missing or non-numeric RolePort makes int.Parse throw before any connection is
            // tried.
            int port = int.Parse(ConfigurationManager.AppSettings["RolePort"]);
            using (TcpClient tcp = new TcpClient(server, port))
            {
                NetworkStream stream = tcp.GetStream();
                byte[] data = Encoding.UTF8.GetBytes(message);
                stream.Write(data, 0, data.Length);
                // Half-closing the send side tells the server that the message is complete;
                // ReadToEnd then returns only after the server closes its side.
                tcp.Client.Shutdown(SocketShutdown.Send);
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                return reader.ReadToEnd();
            }
        }
    }
}
