// Stand-in for the XRemoting server: the push TCP feed (secure login, time, heartbeat, subscribe, events).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using XRemoting.Commons;
using XRemoting.Push;

namespace XRemotingServer
{
    public class PushClient
    {
        public Socket Socket;
        public LoginSession Session;
        public readonly Dictionary<int, HashSet<string>> Filters = new Dictionary<int, HashSet<string>>();
    }

    public partial class Server
    {
        private TcpListener pushListener;
        private readonly List<PushClient> pushClients = new List<PushClient>();

        private void StartPush(int pushPort)
        {
            pushListener = new TcpListener(IPAddress.Loopback, pushPort);
            pushListener.Start();
            new Thread(AcceptPush) { IsBackground = true, Name = "Push" }.Start();
        }

        private void StopPush()
        {
            pushListener.Stop();
            lock (pushClients)
                foreach (PushClient client in pushClients) client.Socket.Close();
        }

        private void AcceptPush()
        {
            while (true)
            {
                Socket socket;
                try { socket = pushListener.AcceptSocket(); }
                catch (Exception) { return; }
                PushClient client = new PushClient { Socket = socket };
                new Thread(delegate () { ReceivePush(client); }) { IsBackground = true }.Start();
            }
        }

        private void ReceivePush(PushClient client)
        {
            byte[] pending = new byte[0];
            byte[] buffer = new byte[2048];
            try
            {
                int read;
                while ((read = client.Socket.Receive(buffer)) > 0)
                {
                    byte[] data = new byte[pending.Length + read];
                    Buffer.BlockCopy(pending, 0, data, 0, pending.Length);
                    Buffer.BlockCopy(buffer, 0, data, pending.Length, read);
                    int index = 0;
                    PushMessage message;
                    while ((message = PushMessage.CreateFromBuffer(data, ref index)) != null)
                        if (!HandlePush(client, message)) return;
                    pending = new byte[data.Length - index];
                    Buffer.BlockCopy(data, index, pending, 0, pending.Length);
                }
            }
            catch (Exception) { }
            finally
            {
                lock (pushClients) pushClients.Remove(client);
                client.Socket.Close();
            }
        }

        private bool HandlePush(PushClient client, PushMessage message)
        {
            switch (message.ContentType)
            {
                case SupportedMessagesContentTypes.SLogin:
                    client.Session = CheckPushLogin(message.Content);
                    SendPush(client, SupportedMessageTypes.Response, SupportedMessagesContentTypes.SLogin, 0xFF,
                        "RESULT", client.Session != null ? "ACK" : "NACK");
                    if (client.Session == null) return false;
                    lock (pushClients) pushClients.Add(client);
                    return true;
                case SupportedMessagesContentTypes.Time:
                    SendPush(client, SupportedMessageTypes.Response, SupportedMessagesContentTypes.Time, 0,
                        "RESULT", "ACK", "MESSAGE", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    return true;
                case SupportedMessagesContentTypes.Subscribe:
                    string filter = (string)message.GetContent()["FILTER"] ?? string.Empty;
                    lock (client.Filters)
                        client.Filters[message.ServiceID] = new HashSet<string>(filter.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries));
                    return true;
                case SupportedMessagesContentTypes.Logout:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// The secure login is crypted with the GLS key of a session and holds its internet code
        /// and, as FILTER, the GLS key crypted with the IDS key.
        /// </summary>
        private LoginSession CheckPushLogin(byte[] content)
        {
            List<LoginSession> candidates;
            lock (sessions) candidates = new List<LoginSession>(sessions.Values);
            foreach (LoginSession session in candidates)
            {
                byte[] plain = new RC4(session.Gls).Decrypt(content);
                byte[] filter = new RC4(session.Ids).Encrypt(Encoding.ASCII.GetBytes(session.Gls));
                byte[] expected = Encoding.ASCII.GetBytes("FILTER=").Concat(filter).ToArray();
                if (Contains(plain, Encoding.ASCII.GetBytes("PUBLIC_CODE=" + session.User.InternetCode)) && Contains(plain, expected))
                    return session;
            }
            return null;
        }

        private static bool Contains(byte[] data, byte[] part)
        {
            for (int start = 0; start + part.Length <= data.Length; start++)
            {
                int n = 0;
                while (n < part.Length && data[start + n] == part[n]) n++;
                if (n == part.Length) return true;
            }
            return false;
        }

        private static void SendPush(PushClient client, SupportedMessageTypes type, SupportedMessagesContentTypes contentType, int service, params string[] content)
        {
            PushMessage message = new PushMessage(type, SupportedMessagesContentModes.PlainText, contentType, service);
            Hashtable table = new Hashtable();
            for (int i = 0; i + 1 < content.Length; i += 2) table[content[i]] = content[i + 1];
            message.SetContent(table);
            lock (client.Socket) client.Socket.Send(message.ToByteArray());
        }

        /// <summary>
        /// Sends the instrument's new values to the clients subscribed to its push code, for each service.
        /// </summary>
        private void Publish(Instrument instrument)
        {
            List<PushClient> clients;
            lock (pushClients) clients = new List<PushClient>(pushClients);
            foreach (PushClient client in clients)
                foreach (KeyValuePair<int, string[]> service in new Dictionary<int, string[]> {
                    { (int)SupportedClientServices.PriceInfo, PricePushFields },
                    { (int)SupportedClientServices.Book, BookFields(5) },
                    { (int)SupportedClientServices.BookExtended, BookFields(10) } })
                {
                    HashSet<string> filter;
                    lock (client.Filters)
                        if (!client.Filters.TryGetValue(service.Key, out filter) || !filter.Contains(instrument.PushCode)) continue;
                    List<string> content = new List<string> { PushMessage.KEY_FIELD_VALUE_COLLECTION, instrument.PushCode };
                    foreach (string field in service.Value)
                    {
                        content.Add(field);
                        content.Add(FieldValue(instrument, field));
                    }
                    try { SendPush(client, SupportedMessageTypes.Notify, SupportedMessagesContentTypes.Event, service.Key, content.ToArray()); }
                    catch (SocketException) { }
                }
        }
    }
}
