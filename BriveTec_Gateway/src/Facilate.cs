using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Threading;

namespace BriveTec
{
    /// <summary>
    /// Facilate class
    /// </summary>
    internal class Facilate : ServiceBase
    {
        #region Defines

        private const string AgentAppName = "BriveTec_Agent.exe";
        private const string LicenseChangerAppName = "LicenseChanger.exe";
        private const string UpdateDownloadAppName = "SM2Upd.exe";
        internal const string AppFolderName = "BriveTec";

        #endregion

        #region Declarations

        private bool canReadSendMessage;
        private PipeServer pipeServer;

        private readonly System.TimeSpan delayTime = new System.TimeSpan(0, 2, 0);
        private readonly System.TimeSpan intervalTime = new System.TimeSpan(1, 0, 0, 0, 0);
        private readonly System.TimeSpan disableTime = Timeout.InfiniteTimeSpan;

        private int processID;
        private Timer oTimer;
        private AutoResetEvent autoEvent;
        private IContainer components;
        #endregion

        #region Construction

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        internal Facilate()
        {
            InitializeComponent();
        }


        #endregion

        #region Implementation

        /// <summary>
        /// The event that is raised when the service is started.
        /// </summary>
        /// <param name="args">the event arguments</param>
        protected override void OnStart(string[] args)
        {
            canReadSendMessage = false;

            autoEvent = new AutoResetEvent(false);
         
            processID = Process.GetCurrentProcess().Id;

            pipeServer = new PipeServer();
            pipeServer.Start();

            if (pipeServer.Running)
            {
                pipeServer.ServerMessageReceived += pipeServer_ServerMessageReceived;

                canReadSendMessage = true;

                oTimer = new Timer(OnTimedEvent, null, delayTime, intervalTime);
            }
            else
            {
                EventLogger.WriteEntry(ServiceName, "Named Pipe server already running", EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// The event that is raised when the service is stopped.
        /// </summary>
        protected override void OnStop()
        {
            canReadSendMessage = false;

            if (pipeServer != null)
            {
                pipeServer.ServerMessageReceived -= pipeServer_ServerMessageReceived;
                pipeServer.Stop();
            }

            if (autoEvent != null)
            {
                autoEvent.Close();
            }

            if (oTimer != null)
            {
                oTimer.Dispose();
            }
        }

        /// <summary>
        /// The event that is raised when the server process receives message from the pipe
        /// </summary>
        /// <param name="client">the client</param>
        /// <param name="message">the message received from the pipe</param>
        private void pipeServer_ServerMessageReceived(PipeServer.Client client, PipeMessage message)
        {
            if (canReadSendMessage)
            {
                //if the message is sent to this process id, or if independent of the process, the message should be processed
                if (((message.ToProcessId == processID)) || (!message.ShallBroadcast))
                {
                    ProcessMessage(message);
                }
                else
                {
                    RebroadcastMessage(message);
                }
            }
        }

        /// <summary>
        /// Resend the broadcast message after setting the ShallBroadcast to false
        /// </summary>
        /// <param name="message">the bradcast message with ShallBroadcast set to true</param>
        private void RebroadcastMessage(PipeMessage message)
        {
            //indicate the message is no longer a broadcast message
            message.ShallBroadcast = false;

            ProcessMessageSend(message);
        }

        /// <summary>
        /// Write message to the pipe server
        /// </summary>
        /// <param name="message">the message to be written to the pipe server</param>
        private void ProcessMessageSend(PipeMessage message)
        {
            if (canReadSendMessage)
            {
                pipeServer.SendMessage(message);
            }
        }

        /// <summary>
        /// Logic to process a message received through the named pipe
        /// </summary>
        /// <param name="message">the message received</param>
        private void ProcessMessage(PipeMessage message)
        {
            string basePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (canReadSendMessage)
            {
                try
                {
                    switch (message.WhichOption)
                    {
                        case PipeMessage.MessageOption.StartAgent:
                            StartAgentForAllUsers(basePath);
                            break;

                        case PipeMessage.MessageOption.ActivateForm:
                            {
                                string param = "/V";

                                ProcessStartManager.StartAppAsCurrentUser(basePath, LicenseChangerAppName, param);
                            }
                            break;
                      
                        case PipeMessage.MessageOption.PCReady:
                            {
                                string param = string.Format("/C {0}", QuoteArgument(Convert.ToString(message.WhatParameters)));

                                ProcessStartManager.StartAppAsCurrentUser(basePath, LicenseChangerAppName, param);
                            }
                            break;

                        case PipeMessage.MessageOption.CheckForUpdateFromWebAutomatically:
                        case PipeMessage.MessageOption.CheckForUpdateFromWebAutomaticallyViaSchtasks:
                            oTimer.Change(disableTime, intervalTime);
                            StartUpdater(basePath, true);
                            break;

                        case PipeMessage.MessageOption.SaveLastCheckUpdateDate:
                            SaveLastUpdatedDate();
                            break;
                        case PipeMessage.MessageOption.CheckForUpdateFromWebManually:
                            oTimer.Change(disableTime, intervalTime);
                            StartUpdater(basePath, false);
                            break;

                        case PipeMessage.MessageOption.StartBackgroundIsLatestCheck:
                            {
                                string param = string.Format("/ISLATEST {0}", message.FromProcessId);

                                ProcessStartManager.StartAppAsCurrentUser(basePath, LicenseChangerAppName, param);
                            }
                            break;

                        case PipeMessage.MessageOption.SkipCheckForUpdateFromWeb:
                            {
                                string param = string.Format("/R {0}", message.FromProcessId);

                                ProcessStartManager.StartAppAsCurrentUser(basePath, LicenseChangerAppName, param);
                            }
                            break;

                        default:
                            throw new InvalidEnumArgumentException(message.WhichOption.ToString(), (int)message.WhichOption, typeof (PipeMessage.MessageOption));
                    }
                }
                catch (System.Exception e)
                {
                    EventLogger.WriteException(ServiceName, e);
                }
            }
        }

        /// <summary>
        /// Quotes a value so that the started program reads it as exactly one command line argument.
        /// </summary>
        /// <param name="value">the argument value</param>
        /// <returns>the value, quoted and escaped where needed</returns>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value) || value.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
            {
                return value;
            }

            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (c == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }

                sb.Append(c);
                backslashes = 0;
            }

            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Starts the agent in every active user session.
        /// </summary>
        /// <param name="basePath">the directory base path for executable</param>
        private void StartAgentForAllUsers(string basePath)
        {
            ProcessStartManager.StartAppAsActiveUser(basePath, AgentAppName, null);
            oTimer.Change(intervalTime, intervalTime);
        }

        /// <summary>
        /// Starts the updater
        /// </summary>
        private static void StartUpdater(string basePath, bool silent)
        {
            string param = "/U";

            if (silent)
            {
                param += " /SILENT";
            }
    
            ProcessStartManager.StartAppAsCurrentUser(basePath, LicenseChangerAppName, param);
            SaveLastUpdatedDate();
        }

        /// <summary>
        /// Saves the last updated in the registry
        /// </summary>
        private static void SaveLastUpdatedDate()
        {
            var settings = new BriveTecSettings();
            settings["LastUpdate"] = System.DateTime.Today.ToString("d");
            settings.Save();
        }

        /// <summary>
        /// Returns the last update date stored in registry.
        /// If none registered, returns a date equal to the minimum value of date.
        /// </summary>
        private System.DateTime RecordedLastUpdateDate()
        {
            var settings = new BriveTecSettings();

            if (settings["LastUpdate"] == null)
            {
                settings["LastUpdate"] = System.DateTime.MinValue.ToString("d");
                settings.Save();
            }

            return System.Convert.ToDateTime(settings["LastUpdate"]);
        }

        /// <summary>
        /// Called when the timer has elapsed to periodially check if the updates are available or not.
        /// </summary>
        /// <param name="state">the state</param>
        private void OnTimedEvent(object state)
        {
            if (RecordedLastUpdateDate() <= System.DateTime.Today.AddDays(-7))
            {

                var message = new PipeMessage
                              {
                                  WhichOption = PipeMessage.MessageOption.StartBackgroundIsLatestCheck,
                                  ShallBroadcast = false,
                                  FromProcessId = Process.GetCurrentProcess().Id
                              };

                ProcessMessage(message );
            }
        }

        /// <summary>
        /// Clean up any used
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }

                if (pipeServer != null)
                {
                    pipeServer.Dispose();
                }
            }
            catch
            {
            }
            finally
            {
                base.Dispose(disposing);
            }
        }


        /// <summary>
        /// To initialize the components.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ServiceName = "SM2 Gateway";
        }

        #endregion
    }
}
