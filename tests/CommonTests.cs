/*
 * Tests the shared pipe and logging code on its own, with no agent. A PipeServer and PipeClients
 * in this process exchange messages with every field intact, and the server's broadcast still
 * reaches the remaining clients after one has gone. The tests also check that LoadFromBinary
 * refuses a stream holding another type, that WhichOption sets ShallBroadcast, and that
 * EventLogger writes its entries in order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Xunit;

namespace BriveTec
{
    public class CommonTests
    {
        [Fact]
        public void MessageSentByClientReachesServerWhole()
        {
            using (var server = new PipeServer())
            {
                PipeMessage received = null;
                server.ServerMessageReceived += (client, message) => received = message;
                server.Start();
                // Running is set only after the pipe was created, so a failure to create it shows
                // here and not as a timeout in Connect.
                Assert.True(server.Running);

                using (var client = new PipeClient())
                {
                    Assert.True(client.Connect());
                    var sent = new PipeMessage { WhichOption = PipeMessage.MessageOption.PCReady, WhatParameters = "AB CD", FromProcessId = 12, ToProcessId = 34 };
                    // This is set after WhichOption, because the WhichOption setter makes
                    // ShallBroadcast false for PCReady. A true value here checks that the flag
                    // crosses the pipe as it was set.
                    sent.ShallBroadcast = true;
                    client.SendMessage(sent);
                    // The handler runs on the server's reading thread for this client, so the test
                    // polls until received is set.
                    TestSupport.WaitFor(() => received != null, "the message");
                }

                Assert.Equal(PipeMessage.MessageOption.PCReady, received.WhichOption);
                Assert.Equal("AB CD", received.WhatParameters);
                Assert.True(received.ShallBroadcast);
                Assert.Equal(12, received.FromProcessId);
                Assert.Equal(34, received.ToProcessId);
            }
        }

        [Fact]
        public void SendMessageReachesEveryConnectedClient()
        {
            using (var server = new PipeServer())
            {
                int heard = 0;
                server.ServerMessageReceived += (client, message) => Interlocked.Increment(ref heard);
                server.Start();
                var clients = new[] { new PipeClient(), new PipeClient(), new PipeClient() };
                var received = new PipeMessage[clients.Length];
                for (int i = 0; i < clients.Length; i++)
                {
                    // Each pass gets its own copy because the handlers run later. A lambda
                    // capturing i would see it at 3 and write past the array.
                    int index = i;
                    clients[i].MessageReceived += message => received[index] = message;
                    Assert.True(clients[i].Connect());
                    // The server raises ServerMessageReceived only after adding the client to its
                    // list. One message from each client, counted to three, therefore proves that
                    // all three are connected before the broadcast.
                    clients[i].SendMessage(new PipeMessage());
                }
                TestSupport.WaitFor(() => heard == clients.Length, "every client to be connected");

                // A client that has gone is dropped; the others still get the message.
                clients[2].Dispose();
                server.SendMessage(new PipeMessage { WhichOption = PipeMessage.MessageOption.Agent_ValidLicense, ToProcessId = 5 });

                TestSupport.WaitFor(() => received[0] != null && received[1] != null, "the message at both clients");
                Assert.All(received.Take(2), message => Assert.Equal(5, message.ToProcessId));
                clients[0].Dispose();
                clients[1].Dispose();
            }
        }

        [Fact]
        public void StreamHoldingAnotherTypeIsRefused()
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, new SemaphoreFailedException());
            stream.Position = 0;

            // ReadUntilClosed catches ThreadInterruptedException, so a reader given such a stream
            // stops the same way it does when the pipe closes.
            Assert.Throws<ThreadInterruptedException>(() => PipeMessageConverter<PipeMessage>.LoadFromBinary(stream));
        }

        [Fact]
        public void SemaphoreFailedExceptionIsReadBackByTheBinaryFormatter()
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, new SemaphoreFailedException());
            stream.Position = 0;

            // The same bytes read back with a plain BinaryFormatter, so the refusal above comes
            // from LoadFromBinary and not from a broken stream.
            Assert.IsType<SemaphoreFailedException>(new BinaryFormatter().Deserialize(stream));
        }

        [Fact]
        public void WhichOptionSetsBroadcastByPrefix()
        {
            var message = new PipeMessage { WhichOption = PipeMessage.MessageOption.Agent_ValidLicense };
            // An Agent_ option sets ShallBroadcast true. The next two assignments show it set back
            // to false for options without that prefix.
            Assert.True(message.ShallBroadcast);

            message.WhichOption = PipeMessage.MessageOption.PCReady;
            Assert.False(message.ShallBroadcast);

            message.WhichOption = PipeMessage.MessageOption.Gateway_StartAgent;
            Assert.False(message.ShallBroadcast);
        }

        [Fact]
        public void EventLoggerWritesEntriesAndExceptions()
        {
            // The count is taken first so that only the three entries written below are read back,
            // oldest first.
            int count = TestSupport.EntryCount();
            EventLogger.WriteEntry("SM2 Agent", "plain entry");
            EventLogger.WriteException("SM2 Agent", new InvalidOperationException("first"));
            EventLogger.WriteException("SM2 Agent", "context", new InvalidOperationException("second"));

            EventLogEntry[] entries = TestSupport.EntriesSince(count);
            Assert.Equal(3, entries.Length);
            Assert.Equal(EventLogEntryType.Information, entries[0].EntryType);
            Assert.Equal("plain entry", entries[0].Message);
            Assert.Equal(EventLogEntryType.Error, entries[1].EntryType);
            Assert.StartsWith("System.InvalidOperationException: first", entries[1].Message);
            Assert.Equal(EventLogEntryType.Error, entries[2].EntryType);
            // With a context string, the message is the context, then a blank line, then the
            // exception's text.
            Assert.StartsWith("context" + Environment.NewLine + Environment.NewLine + "System.InvalidOperationException: second", entries[2].Message);
        }
    }
}
