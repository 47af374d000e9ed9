/*
 * Runs a one-topic MQTT subscriber whose whole session lives on the background thread the
 * constructor starts. Run fixes the order: CONNECT and its CONNACK, SUBSCRIBE and its SUBACK, then
 * a loop that reads packets until the stream fails. Send writes every outgoing packet, and Expect,
 * ReadPacket and ReadByte read incoming ones from the shared stream. Send is called both from that
 * thread and from the ping timer, so writes take writeLock, while reads stay on the one thread.
 * Any exception ends the session: it is logged, the timer is disposed and Disconnected fires, and
 * no reconnect follows here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ICMQTT
{
    /// <summary>
    /// MQTT 3.1.1 subscriber of one topic over TCP. The constructor sets it going on a background
    /// thread: CONNECT, SUBSCRIBE (QoS 0), then Connected once the broker has acknowledged the
    /// subscription; each PUBLISH raises MessageReceived with its UTF-8 payload. A ping is sent every
    /// half keep-alive period; Disconnected is raised when the connection fails or ends.
    /// </summary>
    public class ICClient
    {
        public delegate void AsyncCompleteEventHandler(string SubMsg);
        public delegate void DisconnectedEventHandler();

        public event AsyncCompleteEventHandler MessageReceived;
        public event DisconnectedEventHandler Connected;
        public event DisconnectedEventHandler Disconnected;

        /// <summary>
        /// Sent in CONNECT as seconds; the ping period is half of it, 60 * 500 = 30000 ms.
        /// </summary>
        private const ushort KeepAliveSeconds = 60;
        private readonly ClientOptions options;
        private readonly string topic;
        private readonly object writeLock = new object();
        /// <summary>
        /// Assigned in Run before any packet is sent or read; the ping timer is created only after
        /// that, so its Send always finds a stream.
        /// </summary>
        private NetworkStream stream;
        private Timer pingTimer;

        public ICClient(ClientOptions options, string topic)
        {
            this.options = options;
            this.topic = topic;
            // The handshake runs on its own background thread, so the constructor returns before
            // any connection exists, and the thread does not keep the process alive.
            new Thread(Run) { IsBackground = true, Name = "ICClient " + topic }.Start();
        }

        private void Run()
        {
            try
            {
                using (TcpClient tcp = new TcpClient(options.IP, options.port))
                {
                    stream = tcp.GetStream();
                    // 0x10 is CONNECT; the broker's first reply must be CONNACK (0x20), whose
                    // second body byte is the return code, 0 meaning accepted.
                    Send(0x10, ConnectBody());
                    byte[] connack = Expect(0x20);
                    if (connack[1] != 0)
                        throw new IOException("MQTT broker refused the connection, return code " + connack[1]);

                    // SUBSCRIBE body: packet identifier 1 in two bytes, the topic as a
                    // length-prefixed string, then requested QoS 0; the type byte 0x82 carries the
                    // flag bits 0010 that SUBSCRIBE requires.
                    List<byte> subscribe = new List<byte> { 0, 1 };
                    AddString(subscribe, topic);
                    subscribe.Add(0);
                    Send(0x82, subscribe);
                    // The SUBACK body is the packet id in two bytes, then one return code per
                    // topic; 0x80 in the third byte means the single topic was refused.
                    byte[] suback = Expect(0x90);
                    if (suback[2] == 0x80)
                        throw new IOException("MQTT broker refused the subscription to " + topic);

                    // A failed ping is left to the read loop, which sees the broken connection.
                    pingTimer = new Timer(state => { try { Send(0xC0, new List<byte>()); } catch (Exception) { } }, null, KeepAliveSeconds * 500, KeepAliveSeconds * 500);
                    // Connected and MessageReceived fire on this background thread, so handlers
                    // that touch the UI must move to its dispatcher themselves.
                    Connected?.Invoke();
                    while (true)
                    {
                        int type;
                        // Packets other than PUBLISH (0x30 in the high nibble), such as ping
                        // responses, are read and dropped.
                        byte[] body = ReadPacket(out type);
                        if ((type & 0xF0) == 0x30)
                        {
                            // The PUBLISH body is the big-endian topic length, the topic, a
                            // two-byte packet id only when the QoS bits (1 and 2 of the type byte)
                            // are above 0, then the payload. For topic "a/b" at QoS 0: start = 2 +
                            // 3 + 0 = 5.
                            int topicLength = (body[0] << 8) | body[1];
                            int start = 2 + topicLength + (((type >> 1) & 3) > 0 ? 2 : 0);
                            MessageReceived?.Invoke(Encoding.UTF8.GetString(body, start, body.Length - start));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A refused handshake and a closed stream both end up here; the finally block runs
                // either way.
                global::Common.Log.GetIns().WriteErrorLog(ex);
            }
            finally
            {
                // pingTimer is still null when the failure came before the subscription was
                // acknowledged.
                pingTimer?.Dispose();
                Disconnected?.Invoke();
            }
        }

        /// <summary>
        /// The CONNECT variable header is protocol name "MQTT", level 4, the flags, then the
        /// keep-alive; the payload follows in the order the flags announce. 0x02 asks for a clean
        /// session, 0x80 and 0x40 mark a user name and a password, so a uid alone gives 0x82.
        /// </summary>
        private List<byte> ConnectBody()
        {
            bool user = !string.IsNullOrEmpty(options.uid);
            bool password = !string.IsNullOrEmpty(options.pwd);
            List<byte> body = new List<byte>();
            AddString(body, "MQTT");
            body.Add(4);
            body.Add((byte)(0x02 | (user ? 0x80 : 0) | (password ? 0x40 : 0)));
            body.Add(KeepAliveSeconds >> 8);
            body.Add(KeepAliveSeconds & 0xFF);
            // The client id is always written; a null id goes out as an empty string.
            AddString(body, options.clientId ?? "");
            if (user)
                AddString(body, options.uid);
            if (password)
                AddString(body, options.pwd);
            return body;
        }

        /// <summary>
        /// Writes an MQTT string: the UTF-8 byte count as two big-endian bytes, then the bytes, so
        /// "MQTT" becomes 00 04 and then its four letters.
        /// </summary>
        private static void AddString(List<byte> packet, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            packet.Add((byte)(bytes.Length >> 8));
            packet.Add((byte)(bytes.Length & 0xFF));
            packet.AddRange(bytes);
        }

        /// <summary>
        /// Writes one packet: its type byte, the remaining length (7 bits a byte, high bit for
        /// "more"), then the body.
        /// </summary>
        private void Send(byte type, List<byte> body)
        {
            List<byte> packet = new List<byte> { type };
            int length = body.Count;
            do
            {
                // Encodes the remaining length: 200 gives 200 % 128 = 72 with the continuation bit
                // (0xC8), then 1, so the bytes are C8 01. A length of 0 still writes one 00 byte
                // because the loop runs at least once.
                byte digit = (byte)(length % 128);
                length /= 128;
                packet.Add(length > 0 ? (byte)(digit | 0x80) : digit);
            } while (length > 0);
            packet.AddRange(body);
            // Keeps a timer ping from interleaving its bytes with a packet the session thread is
            // writing.
            lock (writeLock)
            {
                stream.Write(packet.ToArray(), 0, packet.Count);
            }
        }

        private byte[] Expect(int expectedType)
        {
            int type;
            byte[] body = ReadPacket(out type);
            if (type != expectedType)
                throw new IOException(string.Format("MQTT packet 0x{0:X2} where 0x{1:X2} was expected", type, expectedType));
            return body;
        }

        private byte[] ReadPacket(out int type)
        {
            type = ReadByte();
            // Decodes the remaining length the way Send encodes it: C8 01 gives 72 + 1 * 128 =
            // 200.
            int length = 0, multiplier = 1, digit;
            do
            {
                digit = ReadByte();
                length += (digit & 0x7F) * multiplier;
                multiplier *= 128;
            } while ((digit & 0x80) != 0);
            byte[] body = new byte[length];
            // Read can return fewer bytes than asked, so the loop repeats until the body is full;
            // 0 means the peer closed.
            for (int read = 0; read < length;)
            {
                int n = stream.Read(body, read, length - read);
                if (n == 0)
                    throw new EndOfStreamException("MQTT connection closed");
                read += n;
            }
            return body;
        }

        private int ReadByte()
        {
            // -1 at end of stream becomes an exception, which ends the read loop in Run.
            int value = stream.ReadByte();
            if (value < 0)
                throw new EndOfStreamException("MQTT connection closed");
            return value;
        }
    }
}
