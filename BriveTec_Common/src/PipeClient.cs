using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace BriveTec
{
    /// <summary>
    /// A program's connection to the gateway's named pipe.
    /// </summary>
    public sealed class PipeClient : IDisposable
    {
        #region Declarations

        /// <summary>
        /// Handles a message read from the gateway.
        /// </summary>
        /// <param name="message">the message read</param>
        public delegate void MessageReceivedHandler(PipeMessage message);

        /// <summary>
        /// Raised on the reading thread for each message read.
        /// </summary>
        public event MessageReceivedHandler MessageReceived;

        /// <summary>
        /// Raised on the reading thread when the gateway closes the pipe.
        /// </summary>
        public event EventHandler PipeClosed;

        private NamedPipeClientStream pipe;
        private volatile bool closing;

        #endregion

        #region Implementation

        /// <summary>
        /// Connects to the gateway's pipe and starts reading from it.
        /// </summary>
        /// <returns>false when there is no gateway to connect to</returns>
        public bool Connect()
        {
            pipe = new NamedPipeClientStream(".", PipeServer.PipeName, PipeDirection.InOut);
            try
            {
                pipe.Connect(PipeServer.ConnectTimeout);
            }
            catch (Exception ex)
            {
                if (!(ex is TimeoutException || ex is IOException))
                {
                    throw;
                }
                pipe.Dispose();
                return false;
            }

            new Thread(Read) { IsBackground = true, Name = "PipeClient" }.Start();
            return true;
        }

        /// <summary>
        /// Writes the message to the gateway.
        /// </summary>
        /// <param name="message">the message to send</param>
        public void SendMessage(PipeMessage message)
        {
            lock (pipe)
            {
                PipeMessageConverter<PipeMessage>.SendBinary(message, pipe);
            }
        }

        /// <summary>
        /// Closes the pipe; PipeClosed is not raised for a close asked for here.
        /// </summary>
        public void Dispose()
        {
            closing = true;
            if (pipe != null)
            {
                pipe.Dispose();
            }
        }

        private void Read()
        {
            PipeServer.ReadUntilClosed(pipe, message =>
            {
                MessageReceivedHandler handler = MessageReceived;
                if (handler != null)
                {
                    handler(message);
                }
            });

            EventHandler closed = PipeClosed;
            if (!closing && closed != null)
            {
                closed(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
