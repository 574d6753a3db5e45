/*
 * xUnit tests that each build an AgentRun with one account line. Each test puts claim files in the
 * work Upload folder and report files in the submitter's data folder, and runs the agent with a
 * startup built by AgentRun.Startup. It then checks which files moved on each side and what the
 * agent wrote to its output files in the work folder.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Gartavex.Tests
{
    public class AgentTests
    {
        /// <summary>
        /// Tab-separated email, password and submitter id, the accounts.txt layout. A fourth
        /// "expired" field marks an expired password.
        /// </summary>
        private const string ACCOUNT = "user@example.com\tsecret1\tABC123";

        private static string[] Names(string sDirectory)
        {
            // A missing folder gives an empty array, so "nothing was created" and "folder is
            // empty" assert the same way.
            return Directory.Exists(sDirectory) ? Directory.GetFiles(sDirectory).Select(Path.GetFileName).OrderBy(s => s).ToArray() : new string[0];
        }

        /// <summary>
        /// Transmit mode "0" uploads every claim, then downloads the .997, .TA1 and .html files and
        /// deletes them from the site. notes.xyz stays.
        /// </summary>
        [Fact]
        public void UploadsClaimsThenDownloadsAndDeletesReports()
        {
            using (AgentRun run = new AgentRun(ACCOUNT))
            {
                File.WriteAllText(run.Work("Upload/c1.837"), "CLAIM ONE");
                File.WriteAllText(run.Work("Upload/c2.837"), "CLAIM TWO");
                File.WriteAllText(run.Data("A1.997"), "ISA 997 ACK");
                File.WriteAllText(run.Data("B2.TA1"), "ISA TA1 ACK");
                File.WriteAllText(run.Data("C3.html"), "<html><body><p>Claim report</p></body></html>");
                File.WriteAllText(run.Data("notes.xyz"), "not a report");

                run.RunAgent(AgentRun.Startup("user@example.com", "secret1", "0", "0"));

                Assert.Equal(new[] { "c1.837", "c2.837" }, Names(run.Data("Upload")));
                Assert.Equal("CLAIM ONE", File.ReadAllText(run.Data("Upload/c1.837")));
                Assert.Empty(Names(run.Work("Upload")));
                // Non-HTML downloads gain a ".txt" suffix, for example A1.997 becomes A1.997.txt,
                // while C3.html keeps its name.
                Assert.Equal(new[] { "A1.997.txt", "B2.TA1.txt", "C3.html" }, Names(run.Work("Download")));
                Assert.Contains("ISA 997 ACK", run.ReadWork("Download/A1.997.txt"));
                Assert.Contains("Claim report", run.ReadWork("Download/C3.html"));
                // GetFiles lists only files, so the Upload subfolder does not appear. Only the
                // file that was not downloaded remains.
                Assert.Equal(new[] { "notes.xyz" }, Names(run.Data("")));

                string sActivity = run.ReadWork("WebEcsActivity.txt");
                Assert.Contains("Logging off from Claims Portal Website", sActivity);
                Assert.EndsWith("DRAVODEX WebEcs Agent Finished", sActivity.TrimEnd());
                Assert.True(File.Exists(run.Work("WebEcsDone.txt")));
                Assert.False(File.Exists(run.Work("WebEcsError.txt")), run.ReadWork("WebEcsError.txt"));
                XDocument capture = XDocument.Load(run.Work("WebEcsCapture.xml"));
                Assert.Equal("WebEcsCapture", capture.Root.Name.LocalName);
                // The last Capture element of the capture XML must hold the same finish message
                // that ends the activity log.
                Assert.Equal("DRAVODEX WebEcs Agent Finished", capture.Root.Elements("Capture").Last().Value);
            }
        }

        [Fact]
        public void DownloadsRemittancesFromProductionOnly()
        {
            using (AgentRun run = new AgentRun(ACCOUNT))
            {
                File.WriteAllText(run.Work("Upload/c1.837"), "CLAIM ONE");
                File.WriteAllText(run.Data("R1.835"), "ISA 835 ONE");
                File.WriteAllText(run.Data("IH835_R2"), "ISA 835 TWO");
                File.WriteAllText(run.Data("X.997"), "ISA 997 ACK");

                // Mode "4" with a testing URL on a port no one listens on, so the remittances can
                // only have come from the production URL.
                run.RunAgent(AgentRun.Startup("user@example.com", "secret1", "0", "4"), "http://127.0.0.1:" + AgentRun.FreePort() + "/");

                // Both the .835 name and the IH835_ prefix count as remittances. The .997
                // acknowledgement is not downloaded or deleted.
                Assert.Equal(new[] { "IH835_R2.txt", "R1.835.txt" }, Names(run.Work("Download")));
                Assert.Contains("ISA 835 TWO", run.ReadWork("Download/IH835_R2.txt"));
                Assert.Equal(new[] { "X.997" }, Names(run.Data("")));
                Assert.Equal(new[] { "c1.837" }, Names(run.Work("Upload")));
                // Mode "4" has no upload step, so the claim stays and the portal never creates its
                // Upload folder.
                Assert.False(Directory.Exists(run.Data("Upload")));
            }
        }

        [Theory]
        [InlineData("", "secret1", "Cannot Login: Email not given")]
        [InlineData("user@example.com", "", "Cannot Login: Password not given")]
        [InlineData("user@example.com", "wrong", "Cannot Login: Invalid Email and/or Password")]
        public void ReportsLoginFailures(string sLogin, string sPassword, string sError)
        {
            using (AgentRun run = new AgentRun(ACCOUNT))
            {
                File.WriteAllText(run.Work("Upload/c1.837"), "CLAIM ONE");

                run.RunAgent(AgentRun.Startup(sLogin, sPassword, "0", "1"));

                // Each failure is written to the error file as code 1, a tab, then the message.
                Assert.Contains("1\t" + sError, run.ReadWork("WebEcsError.txt"));
                Assert.False(Directory.Exists(run.Data("Upload")));
                Assert.Equal(new[] { "c1.837" }, Names(run.Work("Upload")));
            }
        }

        /// <summary>
        /// The portal marks this account expired, so the agent must submit the new password,
        /// secret2, before uploading. The portal rewrites the account line without the expired
        /// field.
        /// </summary>
        [Fact]
        public void ChangesAnExpiredPasswordAndGoesOn()
        {
            using (AgentRun run = new AgentRun(ACCOUNT + "\texpired"))
            {
                File.WriteAllText(run.Work("Upload/c1.837"), "CLAIM ONE");

                run.RunAgent(AgentRun.Startup("user@example.com", "secret1", "0", "1"));

                Assert.Contains("PasswordChange\tsecret2", run.ReadWork("WebEcsStatus.txt"));
                Assert.Equal("user@example.com\tsecret2\tABC123", File.ReadAllText(Path.Combine(run.sDataDirectory, "accounts.txt")).Trim());
                Assert.Equal(new[] { "c1.837" }, Names(run.Data("Upload")));
            }
        }

        [Fact]
        public void ReportsANewPasswordThatTheSiteRejects()
        {
            using (AgentRun run = new AgentRun(ACCOUNT + "\texpired"))
            {
                // Removing "secret2" leaves NewPassword empty, which the portal refuses. The agent
                // reports code 1 and writes no status file.
                run.RunAgent(AgentRun.Startup("user@example.com", "secret1", "0", "1").Replace("secret2", ""));

                Assert.Contains("1\tCannot change password", run.ReadWork("WebEcsError.txt"));
                Assert.False(File.Exists(run.Work("WebEcsStatus.txt")), run.ReadWork("WebEcsStatus.txt"));
            }
        }

        [Fact]
        public void StopsWhenTheAbortFileIsPresent()
        {
            using (AgentRun run = new AgentRun(ACCOUNT))
            {
                File.WriteAllText(run.Work("Upload/c1.837"), "CLAIM ONE");
                // The abort file exists before the run starts. The agent reports code 4, still
                // writes its done file, and uploads nothing.
                File.WriteAllText(run.Work("WebEcsAbort.txt"), "");

                run.RunAgent(AgentRun.Startup("user@example.com", "secret1", "0", "1"));

                Assert.Contains("4\tWeb ECS aborted while", run.ReadWork("WebEcsError.txt"));
                Assert.True(File.Exists(run.Work("WebEcsDone.txt")));
                Assert.False(Directory.Exists(run.Data("Upload")));
            }
        }

        /// <summary>
        /// The portal refuses empty files, so in upload-only mode empty.837 stays in the work
        /// folder. No download happens and the portal's report is untouched.
        /// </summary>
        [Fact]
        public void UploadOnlyKeepsARefusedEmptyClaim()
        {
            using (AgentRun run = new AgentRun(ACCOUNT))
            {
                File.WriteAllText(run.Work("Upload/empty.837"), "");
                File.WriteAllText(run.Work("Upload/good.837"), "CLAIM GOOD");
                File.WriteAllText(run.Data("A1.997"), "ISA 997 ACK");

                run.RunAgent(AgentRun.Startup("user@example.com", "secret1", "0", "1"));

                Assert.Equal(new[] { "good.837" }, Names(run.Data("Upload")));
                Assert.Equal(new[] { "empty.837" }, Names(run.Work("Upload")));
                Assert.Empty(Names(run.Work("Download")));
                Assert.Equal(new[] { "A1.997" }, Names(run.Data("")));
            }
        }

        [Fact]
        public void DeveloperTestFileReplacesTheStartupValues()
        {
            using (AgentRun run = new AgentRun(ACCOUNT))
            {
                File.WriteAllText(run.Work("Upload/c1.837"), "CLAIM ONE");
                File.WriteAllText(run.Work("WebEcsDeveloperTest.xml"), AgentRun.Startup("user@example.com", "secret1", "0", "1"));

                // The startup carries a wrong password while the developer test file carries the
                // right one, so the upload succeeds only if the developer file's values are used.
                run.RunAgent(AgentRun.Startup("user@example.com", "wrong", "0", "1"));

                Assert.False(File.Exists(run.Work("WebEcsError.txt")), run.ReadWork("WebEcsError.txt"));
                Assert.Equal(new[] { "c1.837" }, Names(run.Data("Upload")));
            }
        }
    }
}
