/*
 * Keeps one TCP connection to a push feed. Connect opens the socket, starts a "Receiver" thread
 * and then blocks in PushLogin until the login reply arrives or 30 seconds pass. The receiver
 * thread reassembles bytes into PushMessage objects, decrypts them with one of two cryptors, and
 * dispatches them. Login and time replies wake the waiting caller through a ManualResetEvent and
 * shared flags. Events go to PushEventIncoming, and slow-connection notices go to SlowConnection.
 * Outgoing messages pass through Send, which locks on the socket. Each service's last filter is
 * kept so Resubscribe can replay it after a reconnect.
 */
using System;
using System.Threading;
using System.Net;
using System.Collections.Generic;
using System.Globalization;
using System.Collections;
using System.Net.Sockets;
using System.Text;
using XRemoting.Push;
using XRemoting.Commons;

namespace XRemoting
{
    /// <summary>
    /// Represents a low level control to access datafeed.
    /// This class controls the protocol handshake parameters as FILTER,MODE,BOOKLEVEL,MINDEPTH
    /// This class is a thread-safe implementation
    /// </summary>
    public class PushLink
    {
        internal delegate void PushEventIncomingDelegate(PushMessage pushMessage);
        public event EventHandler SlowConnection;

        /// <summary>
        /// Size of each socket read. A message longer than this is assembled across several reads
        /// in ParseData.
        /// </summary>
        private const int RECEIVE_BUFFER_SIZE = 2048;
        /// <summary>
        /// Used as the wait limit for both the login reply and the time reply, in milliseconds.
        /// </summary>
        private const int LOGIN_TIMEOUT = 30000;

        private const string CONTENT_LOGIN_IDS_TAG = "IDS";

        private const string CONTENT_RESULT_PARAMETER = "RESULT";
        private const string CONTENT_SERVER_PARAMETER = "SERVER";
        private const string CONTENT_SESSIONID_PARAMETER = "SESSIONID";
        private const string CONTENT_FILTER_PARAMETER = "FILTER";
        private const string CONTENT_ACTIVATION_PARAMETER = "ACTIVATE";
        private const string CONTENT_MESSAGE_PARAMETER = "MESSAGE";
        
        private const string CONTENT_RESULT_ACK = "ACK";
        private const string CONTENT_RESULT_NACK = "NACK";

        private const string CONTENT_USER_UNAUTHORIZED = "REQUEST FORBIDDEN FOR UNAUTHORIZED USERS";
        private const string CONTENT_INVALID_REQUEST = "INVALID REQUEST";

        private const string TIME_FORMAT = "yyyyMMddHHmmss";
        
        //Members for socket management and attributes
        private PushLinkStatus status;
        private readonly IPEndPoint pushHost;
        private Socket sock;
                
        //Security members
        private RC4 idsCryptor;
        /// <summary>
        /// Both cryptors are created in PushLogin. ParseMessage picks one of them according to each
        /// incoming message's content mode.
        /// </summary>
        private RC4 glsCryptor;

        //Login members
        private ManualResetEvent loginSemaphore;
        /// <summary>
        /// Read before the wait in PushLogin, but nothing in this class sets it to true.
        /// </summary>
        private bool loginResponseArrived;

        //Time request members
        private ManualResetEvent timeSemaphore;
        private bool timeArrived;
        /// <summary>
        /// Written by the receiver thread in ParseTimeResponse and read by GetDateTime after the
        /// wait.
        /// </summary>
        private DateTime serverDateTime;

        //Receiving buffers
        private byte[] receivingDataBuffer;
        /// <summary>
        /// Bytes left over from earlier reads that did not yet form a whole message. ParseData puts
        /// them in front of the next read.
        /// </summary>
        private byte[] receivingNotCompleteBuffer;
        private int bytesRead;

        //Subscriptions states
        private readonly Dictionary<SupportedClientServices, string> filters;
        internal event PushEventIncomingDelegate PushEventIncoming; 

        /// <summary>
        /// A single heartbeat message with empty content, built once and reused by every
        /// SendHeartbeat call.
        /// </summary>
        private readonly PushMessage heartbeat = new PushMessage(SupportedMessageTypes.Notify,
            SupportedMessagesContentModes.PlainText,SupportedMessagesContentTypes.Heartbeat,0xFF,new byte[0]);

        internal PushLink(IPEndPoint pushHostParam)
        {
            this.pushHost = pushHostParam;
            this.status = PushLinkStatus.Closed;

            this.filters = new Dictionary<SupportedClientServices, string>();
            // Adds an entry for every enum value so that lookups by service always find a key.
            foreach (SupportedClientServices service in Enum.GetValues(typeof(SupportedClientServices)))
            {
                filters.Add(service,string.Empty);
            }
        }

        public PushLinkStatus Status
        {
            get { return status; }
        }

        public IPEndPoint PushHost
        {
            get { return pushHost; }
        }

        /// <summary>
        /// Connect to the feed and login with push modules
        /// </summary>
        internal void Connect()
        {
            // Allows a new connect only from Closed or Disconnected, so two sockets cannot run at
            // once.
            if (this.status == PushLinkStatus.Connecting || this.status == PushLinkStatus.Opened)
            {
                throw new ApplicationException("PushLink is already established. Call disconnect() before");
            }

            status = PushLinkStatus.Connecting;
            
            try
            {
                this.sock = new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);
                this.sock.Connect(this.pushHost);
            }
            catch(Exception)
            {
                // Puts the state back to Closed so a later Connect is not refused because of a
                // failed attempt.
                this.status = PushLinkStatus.Closed;
                throw;
            }
            
            // The buffers must exist before the receiver thread starts, because Receive and
            // ParseData use them at once.
            this.receivingDataBuffer = new byte[RECEIVE_BUFFER_SIZE];
            this.receivingNotCompleteBuffer = new byte[0];
            Thread t = new Thread(Receive);
            t.Name = "Receiver";
            t.Start();

            // The receiver thread is already running here, so the login reply can be parsed while
            // this call blocks.
            PushLogin();
        }

        internal void PushLogin()
        {
            try
            {
                // The cryptors must exist before GetSecureLoginMessage, which uses both of them to
                // protect its content.
                glsCryptor = new RC4(Session.Gls);
                idsCryptor = new RC4(Session.Ids);
                
                PushMessage login = GetSecureLoginMessage();

                // The event and the flag are reset before sending, so a fast reply handled on the
                // receiver thread sets this new event and not an old one.
                loginSemaphore = new ManualResetEvent(false);
                loginResponseArrived = false;
                // Sends straight on the socket without the lock used by Send. A SocketException
                // here ends up wrapped as "Login failed."
                this.sock.Send(login.ToByteArray(), SocketFlags.None);

                bool fired= false;
                if(!loginResponseArrived)
                {
                    fired =loginSemaphore.WaitOne(LOGIN_TIMEOUT, true);
                }
                // If the event was not signalled within LOGIN_TIMEOUT, the login is treated as
                // timed out.
                if (!fired)
                {
                    throw new ApplicationException("Timeout in login message");
                }

                // ParseLoginResponse sets Opened only on an ACK, so a reply that is not an ACK
                // still wakes this call but fails here.
                if(status != PushLinkStatus.Opened)
                {
                    throw new ApplicationException("Login denied");
                }
            }
            catch (Exception ex)
            {
                // Timeouts, denials and socket errors all reach the caller as this single
                // exception, with the cause as its inner exception.
                throw new ApplicationException("Login failed.", ex);
            }
        }

        /// <summary>
        /// Disconnect from the feed
        /// </summary>
        internal void Close()
        {
            // A logout message is sent only over an open, logged-in link. Other states just close
            // the socket.
            if (status == PushLinkStatus.Opened)
            {
                Logout();
            }

            try
            {
                // Errors from closing are ignored. Setting the status to Closed below also makes
                // the receive loop stop.
                this.sock.Close();
            }
            catch{}

            status = PushLinkStatus.Closed;
        }

        private void Logout()
        {
            PushMessage pushMessage = new PushMessage(SupportedMessageTypes.Notify
                , SupportedMessagesContentModes.CryptedIDS
                , SupportedMessagesContentTypes.Logout
                , 0xFF);
            // Send absorbs a SocketException by marking the link Disconnected, so a failed logout
            // does not stop the close.
            Send(pushMessage);
        }

        /// <summary>
        /// A blocking call to retrieve the datafeed time
        /// </summary>
        /// <returns>Datafeed server time</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        internal DateTime GetDateTime()
        {
            // Requires a logged-in link, because the reply is only processed while the receiver
            // thread is running.
            if(status!=PushLinkStatus.Opened)
            {
                throw new ApplicationException("Push link is down");
            }

            PushMessage timeRequest = new PushMessage(SupportedMessageTypes.Request,
                SupportedMessagesContentModes.PlainText,SupportedMessagesContentTypes.Time,0);
            
            // The Synchronized attribute lets only one request at a time use this shared event,
            // flag and serverDateTime.
            timeSemaphore = new ManualResetEvent(false);
            timeArrived = false;
            Send(timeRequest);

            bool timeout = timeArrived;
            if(!timeArrived)
            {
                timeout = timeSemaphore.WaitOne(LOGIN_TIMEOUT, true);
            }
            // The wait ended without the event being set.
            if (!timeout)
            {
                throw new ApplicationException("Timeout in time request message");
            }
            // The event was set but ParseTimeResponse saw no ACK, so no time was stored.
            if (!timeArrived)
            {
                throw new ApplicationException("Time request denied");
            }

            return serverDateTime;            
        }

        /// <summary>
        /// This method asynchronically modifies filters and book levels of 
        /// the current datafeed connection. The method simply sends the modified 
        /// parameter of connection and returns. There is no check of server response.
        /// All message for the parameter change arriving to the ondiy parser method.
        /// </summary>
        /// <param name="service">SupportedMessageService item enumerator</param>
        /// <param name="filter">Filter to apply</param>
        internal void ChangeSubscribe(SupportedClientServices service, string filter)
        {
            // The filter is stored before sending so Resubscribe can replay it even if this send
            // fails. An empty filter also marks the service as unsubscribed for Resubscribe.
            this.filters[service] = filter;

            PushMessage subscribeMessage = new PushMessage(SupportedMessageTypes.Notify,
                                                   SupportedMessagesContentModes.PlainText,
                                                   SupportedMessagesContentTypes.Subscribe,
                                                   (int)service);

            Hashtable content = new Hashtable();
            // The filter travels as the FILTER entry of a plain-text Subscribe message addressed
            // by the service's numeric value.
            content.Add(CONTENT_FILTER_PARAMETER, filter);
            subscribeMessage.SetContent(content);
            Send(subscribeMessage);
        }

        /// <summary>
        /// After a series of disconnect and remain up for a period for a series of client
        /// shuold be neccesary to resend the subscribe messages
        /// </summary>
        internal void Resubscribe()
        {
            // Sends one Subscribe message for each service whose stored filter is not empty, with
            // the same content ChangeSubscribe builds.
            foreach (SupportedClientServices service in filters.Keys)
            {
                if (!string.IsNullOrEmpty(filters[service]))
                {
                    PushMessage subscribeMessage = new PushMessage(SupportedMessageTypes.Notify,
                                                           SupportedMessagesContentModes.PlainText,
                                                           SupportedMessagesContentTypes.Subscribe,
                                                           (int)service);

                    Hashtable content = new Hashtable();
                    content.Add(CONTENT_FILTER_PARAMETER, filters[service]);
                    subscribeMessage.SetContent(content);
                    Send(subscribeMessage);
                }
            }
        }
        
        private PushMessage GetLoginMessage()
        {
            PushMessage loginMessage = new PushMessage(SupportedMessageTypes.Request, SupportedMessagesContentModes.CryptedGLS,
                SupportedMessagesContentTypes.Login, 0xFF);

            Hashtable content = new Hashtable();

            content.Add(CONTENT_LOGIN_IDS_TAG, Session.Ids);
            loginMessage.SetContent(content);
            loginMessage.EncryptContent(glsCryptor);

            return loginMessage;
        }
        
        /// <summary>
        /// Builds the SLogin request. The content carries the public code, plus glsCryptor's key
        /// encrypted with idsCryptor and placed in the FILTER entry. The whole content is then
        /// encrypted with glsCryptor.
        /// </summary>
        private PushMessage GetSecureLoginMessage()
        {
            PushMessage loginMessage = new PushMessage(SupportedMessageTypes.Request, SupportedMessagesContentModes.CryptedGLS,
                SupportedMessagesContentTypes.SLogin, 0xFF);

            Hashtable content = new Hashtable();            
            content.Add("PUBLIC_CODE", Session.InternetCode);            
            byte[] idsProtected = idsCryptor.Encrypt(PushMessage.CONTENT_ENCODING.GetBytes(glsCryptor.Key));
            content.Add(CONTENT_FILTER_PARAMETER, PushMessage.CONTENT_ENCODING.GetString(idsProtected));
            loginMessage.SetContent(content);
            loginMessage.EncryptContent(glsCryptor);

            return loginMessage;
        }

        /// <summary>
        /// Runs on the receiver thread. It stops once the status leaves Connecting and Opened, or
        /// once the socket is no longer connected.
        /// </summary>
        private void Receive()
        {
            while ((status == PushLinkStatus.Connecting || status == PushLinkStatus.Opened)
                && this.sock.Connected)
            {
                try
                {
                    this.bytesRead = sock.Receive(receivingDataBuffer, receivingDataBuffer.Length, SocketFlags.None);
                    if (this.bytesRead > 0)
                    {
                        ParseData();
                    }
                    else
                    {
                        // A read of zero bytes means the peer closed the connection. Disconnected
                        // ends the loop.
                        status = PushLinkStatus.Disconnected;
                    }
                }
                catch (SocketException)
                {
                    this.status = PushLinkStatus.Disconnected;
                }
                catch (Exception)
                {
                    // Errors other than socket errors, such as ones raised while parsing, keep the
                    // loop going unless the socket has dropped.
                    if (!sock.Connected)
                    {
                        this.status = PushLinkStatus.Disconnected;
                    }
                }
            }
        }

        /// <summary>
        /// Joins the leftover bytes with the new read, takes out as many whole messages as it can,
        /// and saves the rest. For example, 10 leftover bytes plus 100 new bytes make 110. If the
        /// messages found use 95 of them, 15 are kept for the next read.
        /// </summary>
        private void ParseData()
        {
            byte[] data;

            //Concatenate data with end of previous packet
            if (receivingNotCompleteBuffer.Length > 0)
            {
                data = new byte[receivingNotCompleteBuffer.Length + bytesRead];
                Buffer.BlockCopy(receivingNotCompleteBuffer, 0,
                   data, 0, receivingNotCompleteBuffer.Length);

                Buffer.BlockCopy(receivingDataBuffer, 0,
                   data, receivingNotCompleteBuffer.Length, bytesRead);
            }
            else
            {
                data = new byte[bytesRead];
                Buffer.BlockCopy(receivingDataBuffer, 0,
                   data, 0, bytesRead);
            }

            int index = 0;

            // CreateFromBuffer moves index past each message it reads. The loop ends when it
            // returns null.
            PushMessage message = PushMessage.CreateFromBuffer(data, ref index);
            
            while (message != null)
            {
                ParseMessage(message);
                message = PushMessage.CreateFromBuffer(data, ref index);
            }

            if (index < data.Length)
            {
                receivingNotCompleteBuffer = new byte[data.Length - index];
                Buffer.BlockCopy(data, index, receivingNotCompleteBuffer, 0, receivingNotCompleteBuffer.Length);
            }
            else
            {
                receivingNotCompleteBuffer = new byte[0];
            }
        }

        private void ParseMessage(PushMessage message)
        {
            // Content is decrypted before the content-type checks, using the cryptor that matches
            // the mode. Plain-text messages are left as they are.
            if (message.ContentMode == SupportedMessagesContentModes.CryptedGLS)
            {
                message.DecryptContent(glsCryptor);
            }
            else if(message.ContentMode == SupportedMessagesContentModes.CryptedIDS)
            {
                message.DecryptContent(idsCryptor);
            }

            // Both the plain and the secure login reply go to the same handler. Content types not
            // listed in this chain are dropped.
            if(message.ContentType == SupportedMessagesContentTypes.Login
                || message.ContentType == SupportedMessagesContentTypes.SLogin)
            {
                ParseLoginResponse(message);
            }
            else if(message.ContentType == SupportedMessagesContentTypes.Time)
            {
                ParseTimeResponse(message);
            }
            else if(message.ContentType == SupportedMessagesContentTypes.SlowConnection)
            {
                if (this.SlowConnection != null)
                {
                    this.SlowConnection(this, new EventArgs());
                }
            }
            else if(message.ContentType == SupportedMessagesContentTypes.Event)
            {
                if(PushEventIncoming!=null)
                {
                    // Exceptions thrown by subscribers are swallowed so that a handler error does
                    // not disturb the receive loop.
                    try
                    {
                        PushEventIncoming(message);
                    }
                    catch(Exception){}
                }
            }
        }        

        private void ParseTimeResponse(PushMessage message)
        {
            Hashtable content = message.GetContent();
            // An ACK carries the time in MESSAGE as 14 digits matching TIME_FORMAT.
            if (content[CONTENT_RESULT_PARAMETER].Equals(CONTENT_RESULT_ACK))
            {
                serverDateTime = DateTime.ParseExact(
                    content[CONTENT_MESSAGE_PARAMETER].ToString(), TIME_FORMAT, CultureInfo.InvariantCulture);                
                timeArrived = true;
            }

            // Set on any reply, including a denial, so GetDateTime wakes without waiting for the
            // timeout and then checks timeArrived.
            timeSemaphore.Set();
        }

        private void ParseLoginResponse(PushMessage message)
        {
            Hashtable content = message.GetContent();            
            if (content[CONTENT_RESULT_PARAMETER].ToString().Equals(CONTENT_RESULT_ACK))
            {
                // The status is set before the event, so PushLogin sees Opened as soon as it
                // wakes.
                status = PushLinkStatus.Opened;
            }

            loginSemaphore.Set();
        }

        /// <summary>
        /// Its (object) signature fits a timer callback. It sends nothing unless the link is
        /// Opened, and it ignores every error.
        /// </summary>
        public void SendHeartbeat(object state)
        {
            try
            {
                if (this.status == PushLinkStatus.Opened)
                {
                    this.Send(this.heartbeat);
                }
            }
            catch { }
        }

        private void Send(PushMessage msg)
        {
            try
            {
                // Locking on the socket keeps messages from heartbeats, subscriptions and requests
                // from interleaving on the stream.
                lock (this.sock)
                {   
                    this.sock.Send(msg.ToByteArray());
                }
            }
            catch (SocketException)
            {
                // Only socket errors are caught here. Other exceptions from building or sending
                // the message reach the caller.
                this.status = PushLinkStatus.Disconnected;
            }
        }
    }
}
