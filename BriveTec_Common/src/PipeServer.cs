using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace BriveTec
{
    /// <summary>
    /// The gateway's end of the named pipe: accepts any number of clients, reads each one on its
    /// own thread and sends messages to all of them.
    /// </summary>
    public sealed class PipeServer : IDisposable
    {
        #region Defines

        /// <summary>
        /// The name of the one pipe that the gateway serves and every client connects to.
        /// </summary>
        public const string PipeName = "SM2GatewayPipe";

        /// <summary>
        /// How long, in milliseconds, a client tries to connect and Stop waits for the listener.
        /// </summary>
        internal const int ConnectTimeout = 2000;

        #endregion

        #region Declarations

        /// <summary>
        /// Handles a message read from one of the clients.
        /// </summary>
        /// <param name="client">the client the message came from</param>
        /// <param name="message">the message read</param>
        public delegate void MessageReceivedHandler(Client client, PipeMessage message);

        /// <summary>
        /// Raised on the client's reading thread for each message read.
        /// </summary>
        public event MessageReceivedHandler ServerMessageReceived;

        private readonly List<Client> clients = new List<Client>();
        private Thread listenThread;
        private volatile bool running;

        #endregion

        #region Properties

        /// <summary>
        /// True from a successful Start until Stop; false when the pipe could not be created.
        /// </summary>
        public bool Running
        {
            get { return running; }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Creates the pipe and starts waiting for clients.
        /// </summary>
        public void Start()
        {
            NamedPipeServerStream pipe;
            try
            {
                pipe = CreatePipe();
            }
            catch (IOException)
            {
                return;
            }

            running = true;
            listenThread = new Thread(ListenForClients) { IsBackground = true, Name = "PipeServer" };
            listenThread.Start(pipe);
        }

        /// <summary>
        /// Sends the message to every connected client; a client whose write fails is dropped.
        /// </summary>
        /// <param name="message">the message to send</param>
        public void SendMessage(PipeMessage message)
        {
            foreach (Client client in ConnectedClients())
            {
                if (!client.Send(message))
                {
                    Drop(client);
                }
            }
        }

        /// <summary>
        /// Stops waiting for clients and closes every connection.
        /// </summary>
        public void Stop()
        {
            lock (clients)
            {
                running = false;
            }

            if (listenThread != null)
            {
                // The listener waits until a client comes, so one comes to end it.
                using (var wake = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
                {
                    try
                    {
                        wake.Connect(ConnectTimeout);
                    }
                    catch (TimeoutException)
                    {
                    }
                    catch (IOException)
                    {
                    }
                }
                listenThread.Join(ConnectTimeout);
                listenThread = null;
            }

            foreach (Client client in ConnectedClients())
            {
                Drop(client);
            }
        }

        /// <summary>
        /// Stops the server.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Reads messages from the pipe and hands each on, until the pipe closes.
        /// </summary>
        /// <param name="pipe">the pipe to read</param>
        /// <param name="handle">what is done with each message</param>
        internal static void ReadUntilClosed(Stream pipe, Action<PipeMessage> handle)
        {
            try
            {
                while (true)
                {
                    PipeMessage message = PipeMessageConverter<PipeMessage>.LoadFromBinary(pipe);
                    if (message != null)
                    {
                        handle(message);
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private static NamedPipeServerStream CreatePipe()
        {
            return new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
        }

        private void ListenForClients(object firstPipe)
        {
            var pipe = (NamedPipeServerStream)firstPipe;
            try
            {
                while (true)
                {
                    pipe.WaitForConnection();

                    // Under the lock, so that Stop either drops this client or is seen here.
                    lock (clients)
                    {
                        if (!running)
                        {
                            break;
                        }

                        var client = new Client(this, pipe);
                        clients.Add(client);
                        new Thread(client.Read) { IsBackground = true, Name = "PipeServer.Client" }.Start();
                        // The connected pipe is the client's now; a new one waits for the next.
                        pipe = null;
                        pipe = CreatePipe();
                    }
                }
            }
            catch (IOException)
            {
                // The pipe failed while waiting, or no further instance of it could be created.
            }

            if (pipe != null)
            {
                pipe.Dispose();
            }
        }

        private Client[] ConnectedClients()
        {
            lock (clients)
            {
                return clients.ToArray();
            }
        }

        private void Drop(Client client)
        {
            lock (clients)
            {
                clients.Remove(client);
            }
            client.Close();
        }

        private void OnMessageReceived(Client client, PipeMessage message)
        {
            MessageReceivedHandler handler = ServerMessageReceived;
            if (handler != null)
            {
                handler(client, message);
            }
        }

        #endregion

        #region Client

        /// <summary>
        /// One connected client of the server.
        /// </summary>
        public sealed class Client
        {
            private readonly PipeServer server;
            private readonly NamedPipeServerStream pipe;

            internal Client(PipeServer server, NamedPipeServerStream pipe)
            {
                this.server = server;
                this.pipe = pipe;
            }

            /// <summary>
            /// Reads messages until the pipe closes, then drops the client.
            /// </summary>
            internal void Read()
            {
                ReadUntilClosed(pipe, message => server.OnMessageReceived(this, message));
                server.Drop(this);
            }

            /// <summary>
            /// Writes the message to this client.
            /// </summary>
            /// <returns>false when the write failed</returns>
            internal bool Send(PipeMessage message)
            {
                try
                {
                    lock (pipe)
                    {
                        PipeMessageConverter<PipeMessage>.SendBinary(message, pipe);
                    }
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
                catch (ObjectDisposedException)
                {
                    return false;
                }
            }

            internal void Close()
            {
                pipe.Dispose();
            }
        }

        #endregion
    }
}
