using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace TorleTor
{
    public class TibboDSManager
    {
        private const string BroadcastEchoCommand = "X";
        private const int MaxRetryCout = 10;

        #region Public Mehtods

        /// <summary>
        /// Discovers devices by broadcasting the echo command to 255.255.255.255.
        /// </summary>
        public static IEnumerable<TibboDS> ActiveDevices()
        {
            return ActiveDevices(IPAddress.Broadcast);
        }

        /// <summary>
        /// Sends the echo command to one address and returns the first reply that parses, with
        /// IPAddress set from the sender. It returns null after about 2 s (10 polls of 200 ms) of
        /// silence or on any socket error. The UdpClient is closed on every path.
        /// </summary>
        public static TibboDS GetTibboDSState(IPAddress ipAddress)
        {
            byte[] buffer;
            Encoding encoding = System.Text.Encoding.GetEncoding(1252); // Latin-1
            UdpClient udp = new UdpClient();
            udp.EnableBroadcast = true;
            IPEndPoint groupEP = new IPEndPoint(ipAddress, 32767);

            buffer = encoding.GetBytes(BroadcastEchoCommand);

            try
            {
                udp.Send(buffer, buffer.Length, groupEP);


                while (true)
                {
                    int retryCout = 0;
                    while (udp.Available == 0)
                    {
                        if (udp.Available == 0)
                        {
                            retryCout++;
                            if (retryCout >= MaxRetryCout)
                            {
                                return null;
                            }
                        }
                        Thread.Sleep(200);
                        Application.DoEvents();
                    }

                    buffer = udp.Receive(ref groupEP);

                    TibboDS ds;
                    if (TibboDS.TryPars(encoding.GetString(buffer), out ds))
                    {
                        // The reply text does not carry the IP address, so it is taken from the
                        // endpoint the datagram came from.
                        ds.IPAddress = groupEP.Address.ToString();
                        return ds;
                    }
                    Application.DoEvents();
                }

            }
            catch
            {
                return null;
            }
            finally
            {
                udp.Close();
            }
        }

        /// <summary>
        /// Lazy sequence: the broadcast is sent only when enumeration starts. Each parsed reply is
        /// yielded as it arrives, and enumeration ends after about 2 s with no new datagram.
        /// Unparsable replies are skipped. Socket errors are not caught here; the UdpClient is
        /// closed when enumeration ends, stops early or fails.
        /// </summary>
        public static IEnumerable<TibboDS> ActiveDevices(IPAddress broadcastAddress)
        {
            Encoding encoding = System.Text.Encoding.GetEncoding(1252); // Latin-1
            UdpClient udp = new UdpClient();
            try
            {
                udp.EnableBroadcast = true;
                IPEndPoint groupEP = new IPEndPoint(broadcastAddress, 32767);

                byte[] buffer = encoding.GetBytes(BroadcastEchoCommand);
                udp.Send(buffer, buffer.Length, groupEP);

                while (true)
                {
                    int retryCout = 0;
                    while (udp.Available == 0)
                    {
                        if (udp.Available == 0)
                        {
                            retryCout++;
                            if (retryCout >= MaxRetryCout)
                            {
                                yield break;
                            }
                        }
                        Thread.Sleep(200);
                        Application.DoEvents();
                    }

                    buffer = udp.Receive(ref groupEP);

                    TibboDS ds;
                    if (TibboDS.TryPars(encoding.GetString(buffer), out ds))
                    {
                        ds.IPAddress = groupEP.Address.ToString();
                        yield return ds;
                    }
                    Application.DoEvents();
                }
            }
            finally
            {
                udp.Close();
            }
        }

        #endregion
    }
}
