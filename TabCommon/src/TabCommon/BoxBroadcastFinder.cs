/*
 * Listens for UDP broadcasts and reports the sender of the first valid JSON message whose BoxInfo
 * has a positive Display. Start binds a fresh IPv4 client, and Find polls it without blocking and
 * returns null when nothing qualifies. Stop releases the socket and drops partial messages.
 * Messages split over several datagrams are reassembled per sender, possibly as Base64, before
 * parsing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using TabCommon.Helper;

namespace TabCommon
{
    /// <summary>
    /// Search for Boxes
    /// </summary>
    public class BoxBroadcastFinder
    {
        private UdpClient m_client;
        private readonly bool exclusiveAddressUse;

        /// <summary>
        /// Holds, for each sender, the reassembly buffer and the bytes fed into it so far, which
        /// caps one message at 131072 bytes.
        /// </summary>
        private readonly Dictionary<IPAddress, (ReceiveBuffer, int)> receiveBuffers =
            new Dictionary<IPAddress, (ReceiveBuffer, int)>();

        public BoxBroadcastFinder()
        {
        }

        public BoxBroadcastFinder(bool exclusiveAddressUse)
        {
            this.exclusiveAddressUse = exclusiveAddressUse;
        }

        /// <summary>
        /// start listening for broadcasts on the given port
        /// </summary>
        /// <param name="_port">the port to listen to</param>
        public void Start(int _port)
        {
            // Calling Start again closes any earlier socket first, so only one binding exists at a
            // time.
            Stop();

            var localEP = new IPEndPoint(IPAddress.Any, _port);
            m_client = new UdpClient(AddressFamily.InterNetwork);
            try
            {
                if (exclusiveAddressUse)
                    m_client.ExclusiveAddressUse = true;

                // If binding fails, the half-built client is released before rethrowing, which
                // leaves the finder stopped.
                m_client.Client.Bind(localEP);
            }
            catch
            {
                Stop();
                throw;
            }
        }

        public void Stop()
        {
            m_client?.Close();
            m_client?.Dispose();
            m_client = null;
            receiveBuffers.Clear();
        }

        /// <summary>
        /// find a Box
        /// </summary>
        /// <returns></returns>
        public IPEndPoint Find()
        {
            IPEndPoint ip = new IPEndPoint(IPAddress.Any, 1);

            // Checking Available > 0 keeps Receive from blocking; with no client, the null
            // comparison is false.
            if (m_client?.Available > 0)
            {
                var received = m_client.Receive(ref ip);
                var data = Encoding.UTF8.GetString(received, 0, received.Length);
                string message;
                try
                {
                    message = ReadMessage(ip.Address, data, received.Length);
                }
                catch (FormatException)
                {
                    // A FormatException while reading discards this sender's partial buffer, so
                    // its next datagram starts fresh.
                    receiveBuffers.Remove(ip.Address);
                    return null;
                }

                while (!string.IsNullOrEmpty(message))
                {
                    if (message.StartsWith("{") && message.EndsWith("}"))
                    {
                        Log.Broadcast($"IP: {ip.Address}, Data: {message}");
                        var jsonData = JsonHelper.ConvertAndValidate<JsonData>(message, out var isValid);
                        if (isValid)
                        {
                            if (jsonData?.BoxInfo != null && jsonData.BoxInfo.Display > 0)
                            {
                                return ip;
                            }
                        }
                    }

                    // Asks the sender's buffer for another block without adding data; the loop
                    // ends once ReadMessage yields null or empty.
                    message = ReadMessage(ip.Address, string.Empty, 0);
                }
            }

            return null;
        }

        private string ReadMessage(IPAddress sender, string message, int bytes)
        {
            var msg = message.Trim();
            if (msg.StartsWith("{") && msg.EndsWith("}"))
            {
                receiveBuffers.Remove(sender);
                return msg;
            }

            // A new buffer starts when the sender has none or the total would pass 131072 bytes.
            // If 128 senders are already tracked, every buffer is dropped first.
            if (!receiveBuffers.TryGetValue(sender, out var buffer) || buffer.Item2 + bytes > 131072)
            {
                if (receiveBuffers.Count >= 128)
                {
                    receiveBuffers.Clear();
                }

                buffer = (new ReceiveBuffer(), 0);
            }

            var complete = buffer.Item1.Receive(message, out var block);
            receiveBuffers[sender] = (buffer.Item1, buffer.Item2 + bytes);
            if (complete)
            {
                try
                {
                    // A completed block is tried as Base64-wrapped UTF-8; if it is not Base64, it
                    // is returned as it is.
                    return Encoding.UTF8.GetString(Convert.FromBase64String(block));
                }
                catch (FormatException)
                {
                    return block;
                }
            }

            if (!string.IsNullOrEmpty(block))
            {
                return block;
            }

            return null;
        }
    }
}
