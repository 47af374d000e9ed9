/*
 * Offers two static network checks: a TCP connect attempt bounded by a timeout, and an ICMP ping
 * that reports whether a host answered as true or false.
 */
using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;

namespace ControllerLib.Business.Function
{
    public class CommonFunction
    {
        public static bool TestConnection(string host, int port, int millisecondsTimeout)
        {
            var tcpClient = new TcpClient();
            try
            {
                // The connect runs asynchronously so that WaitOne can cap the wait. If it has not
                // finished within millisecondsTimeout, Connected is still false and Close in the
                // finally block abandons the attempt.
                var asyncResult = tcpClient.BeginConnect(host, port, null, null);
                asyncResult.AsyncWaitHandle.WaitOne(millisecondsTimeout);
                return tcpClient.Connected;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                tcpClient.Close();
            }
        }

        /// <summary>
        /// 检查网络连接
        /// </summary>
        public static bool GetIPLinkState(string PCIP)
        {
            // Returns false for blank input, for any reply status other than Success, and for any
            // exception thrown inside the try, so callers only ever get true or false.
            try
            {
                if (!string.IsNullOrWhiteSpace(PCIP))
                {
                    using (Ping pingSend = new Ping())
                    {
                        PingOptions options = new PingOptions();
                        options.DontFragment = true;
                        string data = "";
                        byte[] buffer = Encoding.ASCII.GetBytes(data);
                        int timeout = 500;  //超时时间
                        PingReply reply = pingSend.Send(PCIP, timeout, buffer, options);
                        if (reply.Status == IPStatus.Success)
                            return true;
                        return false;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
