/*
 * Drives the agent's window in this process, against a gateway run by the test, through the screen
 * changes that pipe messages cause. The screens change on the window's thread through BeginInvoke,
 * so each window test waits for a screen instead of checking at once. The last test checks
 * LicenceValidation's key rules directly, with no window.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Xunit;

namespace BriveTec
{
    /// <summary>
    /// The agent's window, run in this process against a gateway started here.
    /// </summary>
    public class AgentTests
    {
        [Fact]
        public void AgentShowsProgressThenTheInvalidLicenseScreenUntilTheGatewayGoes()
        {
            TestSupport.InOwnDomain(() =>
            {
                using (var gateway = new RunningGateway())
                using (var agent = new RunningAgent())
                {
                    var invalid = agent.WaitForScreen<InvalidLicenseForm>();
                    // ShowNewForm keeps the screen it replaces in previousForm, so the progress
                    // screen shown while the licence was checked is held there after the invalid
                    // licence screen replaces it.
                    Assert.IsType<ProgressForm>(agent.Window.previousForm);
                    Assert.Equal("http://localhost/login", agent.OnWindow(() => ((LinkLabel)invalid.Controls.Find("sm2Message", true)[0]).Links[0].LinkData));

                    // The gateway closes the agent's pipe from the other end, which the agent did
                    // not ask for, so PipeClosed is raised and the unavailable screen follows.
                    gateway.Dispose();
                    agent.WaitForScreen<GatewayUnavailableForm>();
                }
            });
        }

        [Fact]
        public void MessagesForThisAgentChooseTheScreen()
        {
            TestSupport.InOwnDomain(() =>
            {
                using (var gateway = new RunningGateway())
                using (var agent = new RunningAgent())
                using (var client = new PipeClient())
                {
                    agent.WaitForScreen<InvalidLicenseForm>();
                    Assert.True(client.Connect());

                    // The agent runs in this process, so this process id is the agent's. A
                    // ToProcessId one higher is neither zero nor the agent's id, and
                    // ProcessMessage drops this terminate message.
                    client.SendMessage(new PipeMessage { WhichOption = PipeMessage.MessageOption.Agent_Terminate, ToProcessId = Process.GetCurrentProcess().Id + 1 });
                    client.SendMessage(new PipeMessage { WhichOption = PipeMessage.MessageOption.Agent_ValidLicense });
                    var valid = agent.WaitForScreen<ValidLicenseForm>();
                    Assert.False(agent.Ended);

                    agent.Click(valid, "btnOK");
                    // The test expects OK on the valid licence screen to hide the window without
                    // ending the agent.
                    Assert.False(agent.OnWindow(() => agent.Window.Visible));

                    client.SendMessage(new PipeMessage { WhichOption = PipeMessage.MessageOption.Agent_Terminate });
                    TestSupport.WaitFor(() => agent.Ended, "the agent to end");
                }
            });
        }

        [Fact]
        public void ChangedKeyReachesTheGatewayAsPCReady()
        {
            TestSupport.InOwnDomain(() =>
            {
                int count = TestSupport.EntryCount();
                using (var gateway = new RunningGateway())
                using (var agent = new RunningAgent())
                {
                    agent.Click(agent.WaitForScreen<InvalidLicenseForm>(), "btnChangeLicense");
                    var change = agent.WaitForScreen<ChangeLicenseForm>();
                    // The '!' is not a letter, digit or hyphen, and the command line expected
                    // below carries AB12-CD34 without it.
                    agent.OnWindow(() => change.LicenseString = "AB12-CD34!");
                    agent.Click(change, "btnChangeLicense");

                    // ChangeLicense sends PCReady and shows the progress screen in the same call,
                    // so that screen is already current here.
                    Assert.IsType<ProgressForm>(agent.Screen());
                    TestSupport.WaitForLicenseChanger(count, "/C AB12-CD34");
                }
            });
        }

        [Fact]
        public void AboutShowsTheVersionAndOkGoesBackToTheScreenBefore()
        {
            TestSupport.InOwnDomain(() =>
            {
                using (var gateway = new RunningGateway())
                using (var agent = new RunningAgent())
                {
                    var invalid = agent.WaitForScreen<InvalidLicenseForm>();
                    agent.OnWindow(() =>
                    {
                        TestSupport.Field<ToolStripMenuItem>(agent.Window, "aboutMenuItem").PerformClick();
                        return true;
                    });

                    var about = agent.WaitForScreen<AboutForm>();
                    Version version = typeof(Agent).Assembly.GetName().Version;
                    Assert.Contains(string.Format("The current version is {0}.{1}.{2}", version.Major, version.Minor, version.Build), agent.OnWindow(() => about.Controls.Find("sm2Message", true)[0].Text));

                    agent.Click(about, "CloseBtn");
                    // ShowNewForm does not dispose previousForm when that form is the one being
                    // shown again, so the same invalid licence instance comes back.
                    Assert.Same(invalid, agent.Screen());
                }
            });
        }

        [Fact]
        public void WithoutGatewayTheUnavailableScreenEndsTheAgent()
        {
            TestSupport.InOwnDomain(() =>
            {
                // With no gateway started, Connect fails after its 2000 millisecond timeout and
                // the agent shows the unavailable screen.
                using (var agent = new RunningAgent())
                {
                    agent.Click(agent.WaitForScreen<GatewayUnavailableForm>(), "btnOK");
                    TestSupport.WaitFor(() => agent.Ended, "the agent to end");
                }
            });
        }

        [Fact]
        public void KeysFollowTheBasicRules()
        {
            using (var validation = new LicenceValidation())
            {
                // Spaces, the underscore and '!' are not letters, digits or hyphens, so " ab
                // 12-C_D34!" becomes ab12-CD34. Case is kept.
                Assert.Equal("ab12-CD34", validation.RemoveInvalidLicenseChars(" ab 12-C_D34!"));

                Assert.True(validation.PerformBasicKeyValidation("AB12-CD34-EF56"));
                // MaxKeyLength is 30, so 30 characters pass and 31 fail.
                Assert.True(validation.PerformBasicKeyValidation(new string('A', 30)));
                Assert.False(validation.PerformBasicKeyValidation(new string('A', 31)));
                Assert.False(validation.PerformBasicKeyValidation(""));
                // Splitting on '-' gives an empty group for a doubled, leading or trailing hyphen.
                // For example, "AB--CD" gives AB, an empty group and CD.
                Assert.False(validation.PerformBasicKeyValidation("AB--CD"));
                Assert.False(validation.PerformBasicKeyValidation("-AB"));
                Assert.False(validation.PerformBasicKeyValidation("AB-"));
                // Cleaning would remove the space, so the key differs from its cleaned form and
                // fails.
                Assert.False(validation.PerformBasicKeyValidation("AB CD"));
            }
        }
    }
}
