/*
 * Carries one message between processes: an option code naming the request or reply, optional
 * parameter text, a broadcast flag, and the sending and receiving process IDs. It is marked
 * serializable so it can be written to a stream with the binary formatter, and it has an XML root
 * for XML serialization. Setting the option also recomputes the broadcast flag.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace BriveTec
{
    [ComVisible(false), Serializable(), XmlRoot("PipeMessage", Namespace = "", IsNullable = false)]
    public sealed class PipeMessage
    {
        #region Private Fields
        private MessageOption option;
        private string parameters;
        private bool broadcast;
        private int fromProcessId;
        private int toProcessId;
        #endregion Private Fields

        public PipeMessage()
        {
            // Assigns the fields directly, so the broadcast flag is set by hand here. It matches
            // what the WhichOption setter would derive for an Agent_ option.
            option = MessageOption.Agent_Terminate;
            broadcast = true;
        }

        /// <summary>
        /// The members take consecutive integers from 0, and a serialized enum carries that number.
        /// Inserting or reordering members changes the meaning of messages unless both ends use the
        /// same build.
        /// </summary>
        public enum MessageOption
        {
            Gateway_StartAgent = 0,
            Gateway_ValidateLicense,
            Gateway_ChangeLicense,
            Gateway_StartUpdater,
            Gateway_CheckIfLatestInstalled,
            Gateway_GetCurrentLicense,
            Gateway_NewerVersionAvailable,
            Agent_Terminate,
            Agent_GatewayTerminating,
            Agent_LatestVersionInstalled,
            Agent_NewerVersionAvailable,
            Agent_ValidLicense,
            Agent_InvalidLicense,
            Agent_CurrentLicense,
            Agent_WebServiceUnavailable,
            StartAgent,
            ActivateForm,
            PCReady,
            CheckForUpdateFromWebAutomatically,
            CheckForUpdateFromWebAutomaticallyViaSchtasks,
            SaveLastCheckUpdateDate,
            CheckForUpdateFromWebManually,
            StartBackgroundIsLatestCheck,
            SkipCheckForUpdateFromWeb
        }

        public MessageOption WhichOption
        {
            get
            {
                return this.option;
            }
            set
            {
                this.option = value;
                // Derives the broadcast flag from the option's name, ignoring case.
                // Agent_Terminate gives true, while Gateway_StartAgent and StartAgent give false.
                // Set ShallBroadcast after WhichOption, because setting the option overwrites the
                // flag.
                this.broadcast = value.ToString().ToUpper().StartsWith("AGENT");
            }
        }

        public string WhatParameters
        {
            get
            {
                // Readers never get null; an unset value reads as an empty string.
                return (this.parameters == null) ? string.Empty : parameters;
            }
            set
            {
                if(value != null && value.Length == 0)
                {
                    this.parameters = null;
                }
                this.parameters = value;
            }
        }

        public bool ShallBroadcast
        {
            get
            {
                return this.broadcast;
            }
            set
            {
                this.broadcast = value;
            }
        }

        public int FromProcessId
        {
            get
            {
                return this.fromProcessId;
            }
            set
            {
                this.fromProcessId = value;
            }
        }

        public int ToProcessId
        {
            get
            {
                return this.toProcessId;
            }
            set
            {
                this.toProcessId = value;
            }
        }
    }
}
