/*
 * Tests the gateway service by starting and stopping it through its non-public OnStart and OnStop
 * methods, called by reflection, and talking to it over a pipe client. xUnit builds a new
 * GatewayTests for each test. The event-log count is taken first, then the gateway starts, then
 * the client connects. Effects are checked by polling the Application event log for entries
 * written since that count. Some tests also read or save the "LastUpdate" setting, or scan /proc
 * for agent processes.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Xunit;

namespace BriveTec
{
    /// <summary>
    /// Messages sent by a client to a gateway started as the service manager starts it.
    /// </summary>
    public class GatewayTests : IDisposable
    {
        /// <summary>
        /// Field initializers run in textual order, so this count is taken before the gateway
        /// starts, and entries from starting count as new.
        /// </summary>
        private readonly int count = TestSupport.EntryCount();
        private readonly RunningGateway gateway = new RunningGateway();
        private readonly PipeClient client = new PipeClient();

        public GatewayTests()
        {
            // A failed connect fails the test before any message is sent.
            Assert.True(client.Connect());
        }

        public void Dispose()
        {
            // The client closes first, the reverse of the set-up order.
            client.Dispose();
            gateway.Dispose();
        }

        /// <summary>
        /// fromProcessId stays 0 except where a test names the asking process.
        /// </summary>
        private void Send(PipeMessage.MessageOption option, string parameters = null, int fromProcessId = 0)
        {
            client.SendMessage(new PipeMessage { WhichOption = option, WhatParameters = parameters, FromProcessId = fromProcessId });
        }

        private static string LastUpdate()
        {
            return new BriveTecSettings()["LastUpdate"];
        }

        private static void SetLastUpdate(string value)
        {
            var settings = new BriveTecSettings();
            settings["LastUpdate"] = value;
            // Saved before the message is sent, so the stored date is in place when the gateway
            // acts on it.
            settings.Save();
        }

        [Fact]
        public void ActivateFormRunsLicenseChangerToValidate()
        {
            Send(PipeMessage.MessageOption.ActivateForm);
            TestSupport.WaitForLicenseChanger(count, "/V");
        }

        [Fact]
        public void PCReadyRunsLicenseChangerWithTheKeyAsOneArgument()
        {
            Send(PipeMessage.MessageOption.PCReady, "AB CD");
            // The expected switch is quoted, so a key with a space must reach LicenseChanger as a
            // single argument.
            TestSupport.WaitForLicenseChanger(count, "/C \"AB CD\"");
        }

        [Fact]
        public void UpdateChecksRunLicenseChangerAndSaveLastUpdate()
        {
            // A date thirty days back in short date format, so a change to today shows.
            SetLastUpdate(DateTime.Today.AddDays(-30).ToString("d"));
            Send(PipeMessage.MessageOption.CheckForUpdateFromWebAutomatically);
            TestSupport.WaitForLicenseChanger(count, "/U /SILENT");
            Assert.Equal(DateTime.Today.ToString("d"), LastUpdate());

            // A fresh count is needed because the first check's entry ends in the same switches
            // and would end the next wait at once.
            int since = TestSupport.EntryCount();
            Send(PipeMessage.MessageOption.CheckForUpdateFromWebAutomaticallyViaSchtasks);
            TestSupport.WaitForLicenseChanger(since, "/U /SILENT");

            Send(PipeMessage.MessageOption.CheckForUpdateFromWebManually);
            // Earlier entries end in "/U /SILENT", not "LicenseChanger.exe /U", so waiting from
            // the original count still needs the manual check's own entry.
            TestSupport.WaitForLicenseChanger(count, "/U");
        }

        [Fact]
        public void SaveLastCheckUpdateDateSavesToday()
        {
            SetLastUpdate(DateTime.Today.AddDays(-30).ToString("d"));
            Send(PipeMessage.MessageOption.SaveLastCheckUpdateDate);
            TestSupport.WaitFor(() => LastUpdate() == DateTime.Today.ToString("d"), "LastUpdate");
        }

        [Fact]
        public void BackgroundChecksNameTheAskingProcess()
        {
            Send(PipeMessage.MessageOption.StartBackgroundIsLatestCheck, null, 4242);
            // The id sent as FromProcessId must appear as the switch's argument.
            TestSupport.WaitForLicenseChanger(count, "/ISLATEST 4242");
            Send(PipeMessage.MessageOption.SkipCheckForUpdateFromWeb, null, 4343);
            TestSupport.WaitForLicenseChanger(count, "/R 4343");
        }

        [Fact]
        public void TimerChecksForUpdatesOnlyWhenLastUpdateIsAWeekOld()
        {
            // The expected switch names the test process, in which the service runs.
            string check = "/ISLATEST " + Process.GetCurrentProcess().Id;
            // At six days the first timer call must start no check; at seven days the second must.
            SetLastUpdate(DateTime.Today.AddDays(-6).ToString("d"));
            TestSupport.Call(gateway.Service, "OnTimedEvent", new object[] { null });
            SetLastUpdate(DateTime.Today.AddDays(-7).ToString("d"));
            TestSupport.Call(gateway.Service, "OnTimedEvent", new object[] { null });

            TestSupport.WaitForLicenseChanger(count, check);
            // The pause leaves time for a late entry, so Assert.Single fails if both timer calls
            // started a check.
            Thread.Sleep(2000);
            Assert.Single(TestSupport.EntriesSince(count, "LicenseChanger"), m => m.EndsWith(check));
        }

        [Fact]
        public void BroadcastMessageIsSentOnToEveryClient()
        {
            using (var other = new PipeClient())
            {
                PipeMessage atClient = null, atOther = null;
                // Handlers are attached before the other client connects, so neither can miss the
                // message.
                client.MessageReceived += message => atClient = message;
                other.MessageReceived += message => atOther = message;
                Assert.True(other.Connect());
                // The sender is also expected to receive its own message, with ShallBroadcast
                // false and ToProcessId 77 unchanged.
                other.SendMessage(new PipeMessage { WhichOption = PipeMessage.MessageOption.Agent_ValidLicense, ToProcessId = 77 });

                TestSupport.WaitFor(() => atClient != null && atOther != null, "the message at both clients");
                foreach (PipeMessage message in new[] { atClient, atOther })
                {
                    Assert.Equal(PipeMessage.MessageOption.Agent_ValidLicense, message.WhichOption);
                    Assert.False(message.ShallBroadcast);
                    Assert.Equal(77, message.ToProcessId);
                }
            }
        }

        [Fact]
        public void OtherOptionLeavesAnErrorEntry()
        {
            Send(PipeMessage.MessageOption.Gateway_ValidateLicense);
            // The gateway's error entry is matched by the exception type name and by the option's
            // name with its value.
            TestSupport.WaitFor(() => TestSupport.EntriesSince(count, "SM2 Gateway").Any(m => m.Contains("InvalidEnumArgumentException") && m.Contains("'Gateway_ValidateLicense' (1)")), "the error entry");
        }

        [Fact]
        public void StopClosesEveryClientsPipe()
        {
            bool closed = false;
            client.PipeClosed += (sender, e) => closed = true;
            // Dispose calls OnStop again after this test.
            TestSupport.Call(gateway.Service, "OnStop");
            TestSupport.WaitFor(() => closed, "PipeClosed");
            using (var late = new PipeClient())
            {
                // Once stopped, the gateway must refuse new clients.
                Assert.False(late.Connect());
            }
        }

        [Fact]
        public void StartAgentStartsTheAgentInTheActiveSession()
        {
            Send(PipeMessage.MessageOption.StartAgent);
            // Agent processes are found through /proc, so this test needs that filesystem.
            TestSupport.WaitFor(() => AgentProcessIds().Any(), "BriveTec_Agent.exe");

            // The agent asks for the licence state once connected; then it can be ended.
            TestSupport.WaitForLicenseChanger(count, "/V");
            Send(PipeMessage.MessageOption.Agent_Terminate);
            TestSupport.WaitFor(() => !AgentProcessIds().Any(), "the agent to end");
        }

        private static int[] AgentProcessIds()
        {
            // Each all-digit directory name in /proc is a process id. Its cmdline holds the
            // arguments separated by NUL bytes, and Contains searches across them.
            return Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(name => name.All(char.IsDigit))
                .Where(id => ReadCommandLine(id).Contains("BriveTec_Agent.exe")).Select(int.Parse).ToArray();
        }

        private static string ReadCommandLine(string processId)
        {
            try
            {
                return File.ReadAllText("/proc/" + processId + "/cmdline");
            }
            catch (IOException)
            {
                // A process that ends between listing and reading throws an IOException subtype
                // and is treated as having an empty command line, so it is left out.
                return string.Empty;
            }
        }
    }

    public class InstallerTests
    {
        [Fact]
        public void CommittedInstallCreatesEventSourcesAndTriesToStartTheService()
        {
            int count = TestSupport.EntryCount();
            // Reads the private serviceInstaller1 field of a new ProjectInstaller.
            var serviceInstaller = TestSupport.Field<ServiceInstaller>(new ProjectInstaller(), "serviceInstaller1");

            // Starting the service fails here. Reflection wraps that failure in
            // TargetInvocationException.
            var thrown = Assert.Throws<TargetInvocationException>(() => TestSupport.Call(serviceInstaller, "OnCommitted", new Hashtable()));

            foreach (string source in new[] { "InstallHelper", "SM2 Agent", "SM2 Gateway", "LicenseChanger" })
            {
                Assert.True(EventLog.SourceExists(source), source);
            }
            // The gateway source must have logged an entry that starts with the full type name of
            // the wrapped exception.
            Assert.Contains(TestSupport.EntriesSince(count, "SM2 Gateway"), m => m.StartsWith(thrown.InnerException.GetType().FullName));
        }
    }
}
