using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace BriveTec
{
    /// <summary>
    /// The agent's one window. Each screen is a borderless form shown inside it; the gateway's
    /// messages decide which screen that is.
    /// </summary>
    class Agent : Form
    {
        #region Private variables

        private System.ComponentModel.IContainer components = null;
        private NotifyIcon trayIcon;
        private ContextMenuStrip trayMenu;
        private ToolStripMenuItem aboutMenuItem;

        private readonly int processId = Process.GetCurrentProcess().Id;
        private PipeClient pipeClient;
        private Form currentForm;

        #endregion

        #region Variables

        /// <summary>
        /// The screen shown before the current one.
        /// </summary>
        internal Form previousForm;

        #endregion

        #region Class functions

        public Agent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Connects to the gateway and asks it for the licence state.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            pipeClient = new PipeClient();
            pipeClient.MessageReceived += pipeClient_MessageReceived;
            pipeClient.PipeClosed += pipeClient_PipeClosed;

            if (pipeClient.Connect())
            {
                ShowNewForm(new ProgressForm(), "Checking your license...");
                pipeClient.SendMessage(new PipeMessage { WhichOption = PipeMessage.MessageOption.ActivateForm, FromProcessId = processId });
            }
            else
            {
                ShowNewForm(new GatewayUnavailableForm(), null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Member functions

        /// <summary>
        /// Shows the form as the window's screen and shows the window; the screen it replaces
        /// becomes previousForm. Nothing is shown for a null form.
        /// </summary>
        /// <param name="form">the screen to show</param>
        /// <param name="message">the text of a ProgressForm</param>
        public void ShowNewForm(Form form, string message)
        {
            if (form == null)
            {
                return;
            }

            ProgressForm progressForm = form as ProgressForm;
            if (progressForm != null)
            {
                progressForm.DisplayMessage = message;
            }

            if (form != currentForm)
            {
                if (previousForm != null && previousForm != form)
                {
                    previousForm.Dispose();
                }
                previousForm = currentForm;
                if (currentForm != null)
                {
                    Controls.Remove(currentForm);
                }

                currentForm = form;
                form.TopLevel = false;
                form.Dock = DockStyle.Fill;
                ClientSize = form.Size;
                Controls.Add(form);
                form.Show();
            }

            Show();
        }

        public void HideWindow()
        {
            Hide();
        }

        /// <summary>
        /// Opens the address in the browser; a failure goes to the event log.
        /// </summary>
        public void LaunchURL(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                EventLogger.WriteException("SM2 Agent", ex);
            }
        }

        /// <summary>
        /// Closes the pipe and the tray icon and ends the agent.
        /// </summary>
        public void TerminateApplication()
        {
            if (pipeClient != null)
            {
                pipeClient.Dispose();
            }
            trayIcon.Visible = false;
            trayIcon.Dispose();
            Application.Exit();
        }

        public void ShowChangeLicense()
        {
            ShowNewForm(new ChangeLicenseForm(), null);
        }

        /// <summary>
        /// Hands the key to the gateway and waits for its answer.
        /// </summary>
        /// <param name="key">the new licence key</param>
        public void ChangeLicense(string key)
        {
            pipeClient.SendMessage(new PipeMessage { WhichOption = PipeMessage.MessageOption.PCReady, WhatParameters = key, FromProcessId = processId });
            ShowNewForm(new ProgressForm(), "Changing your license...");
        }

        /// <summary>
        /// Shows the screen that the gateway's message calls for, unless it is meant for another
        /// process.
        /// </summary>
        private void ProcessMessage(PipeMessage message)
        {
            if (message.ToProcessId != 0 && message.ToProcessId != processId)
            {
                return;
            }

            switch (message.WhichOption)
            {
                case PipeMessage.MessageOption.Agent_ValidLicense:
                    ShowNewForm(new ValidLicenseForm(), null);
                    break;

                case PipeMessage.MessageOption.Agent_InvalidLicense:
                    ShowNewForm(new InvalidLicenseForm(), null);
                    break;

                case PipeMessage.MessageOption.Agent_Terminate:
                    TerminateApplication();
                    break;
            }
        }

        #endregion

        #region Events

        private void pipeClient_MessageReceived(PipeMessage message)
        {
            BeginInvoke(new Action<PipeMessage>(ProcessMessage), message);
        }

        private void pipeClient_PipeClosed(object sender, EventArgs e)
        {
            BeginInvoke(new Action(() => ShowNewForm(new GatewayUnavailableForm(), null)));
        }

        private void aboutMenuItem_Click(object sender, EventArgs e)
        {
            ShowNewForm(new AboutForm(), null);
        }

        #endregion

        #region Component Designer

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.trayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.trayMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.aboutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.trayMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // trayIcon
            // 
            this.trayIcon.ContextMenuStrip = this.trayMenu;
            this.trayIcon.Icon = System.Drawing.SystemIcons.Application;
            this.trayIcon.Text = "SM2 Agent";
            this.trayIcon.Visible = true;
            // 
            // trayMenu
            // 
            this.trayMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutMenuItem});
            this.trayMenu.Name = "trayMenu";
            // 
            // aboutMenuItem
            // 
            this.aboutMenuItem.Name = "aboutMenuItem";
            this.aboutMenuItem.Text = "&About";
            this.aboutMenuItem.Click += new System.EventHandler(this.aboutMenuItem_Click);
            // 
            // Agent
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(372, 273);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "Agent";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SM2 Agent";
            this.trayMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
