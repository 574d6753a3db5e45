/*
 * Each instance makes a unique temporary root with a data folder for the portal and a work folder
 * for the agent. It writes the accounts file, starts ClaimsPortal.exe under mono on a free
 * loopback port, and waits until that port accepts connections. Tests then place files and call
 * RunAgent, which writes the two XML inputs and runs Gartavex.exe in the work folder. Dispose
 * kills the portal and removes the root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Gartavex.Tests
{
    // One run of the agent, as its users start it, against a claims portal stand-in of its own
    public sealed class AgentRun : IDisposable
    {
        public readonly string sDataDirectory;
        public readonly string sWorkDirectory;
        public readonly string sPortalUrl;
        /// <summary>
        /// A new Guid per instance keeps concurrent runs from sharing folders.
        /// </summary>
        private readonly string sRoot;
        private readonly Process portal;

        public AgentRun(string sAccountLine)
        {
            sRoot = Path.Combine(Path.GetTempPath(), "gartavex-" + Guid.NewGuid().ToString("N"));
            sDataDirectory = Path.Combine(sRoot, "data");
            sWorkDirectory = Path.Combine(sRoot, "work");
            // ABC123 is the submitter id that Startup writes and the test account uses, so the
            // portal serves and stores this submitter's files here.
            Directory.CreateDirectory(Path.Combine(sDataDirectory, "ABC123"));
            Directory.CreateDirectory(Path.Combine(sWorkDirectory, "Upload"));
            File.WriteAllText(Path.Combine(sDataDirectory, "accounts.txt"), sAccountLine + "\n");

            int iPort = FreePort();
            sPortalUrl = "http://127.0.0.1:" + iPort + "/";
            // The port and the quoted data folder become args[0] and args[1] of the portal's Main.
            portal = Start("ClaimsPortal.exe", iPort + " \"" + sDataDirectory + "\"", sRoot);
            // Polls at most 100 times, 100 ms apart, so about 10 s. If the port never opens, the
            // constructor returns anyway and the agent run then fails.
            for (int i = 0; i < 100 && !Accepts(iPort); i++)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// The new password is fixed at secret2 and the submitter at ABC123. Values are inserted
        /// without XML escaping.
        /// </summary>
        public static string Startup(string sLogin, string sPassword, string sRunMode, string sTransmitMode)
        {
            return "<WebEcsStartup><Login>" + sLogin + "</Login><Password>" + sPassword + "</Password>" +
                   "<NewPassword>secret2</NewPassword><SubmitterId>ABC123</SubmitterId>" +
                   "<RunMode>" + sRunMode + "</RunMode><TransmitMode>" + sTransmitMode + "</TransmitMode></WebEcsStartup>";
        }

        public string Data(string sName) { return Path.Combine(sDataDirectory, "ABC123", sName); }

        public string Work(string sName) { return Path.Combine(sWorkDirectory, sName); }

        /// <summary>
        /// Returns "" for a missing file, so Contains and EndsWith checks fail as assertions
        /// instead of throwing.
        /// </summary>
        public string ReadWork(string sName) { return File.Exists(Work(sName)) ? File.ReadAllText(Work(sName)) : ""; }

        // Runs the agent with both URLs at the portal, or the testing one elsewhere, and waits for it
        public void RunAgent(string sStartup, string sTestingUrl = null)
        {
            File.WriteAllText(Work("WebEcsStartup.xml"), sStartup);
            // When no testing URL is given, both URLs point at the portal.
            File.WriteAllText(Work("WebScript.xml"), "<WebScript><ProductionUrl>" + sPortalUrl + "</ProductionUrl>" +
                              "<TestingUrl>" + (sTestingUrl ?? sPortalUrl) + "</TestingUrl></WebScript>");
            using (Process agent = Start("Gartavex.exe", "", sWorkDirectory))
            {
                // Waits 240000 ms, four minutes, then kills the agent and throws TimeoutException.
                if (!agent.WaitForExit(240000))
                {
                    agent.Kill();
                    throw new TimeoutException("The agent did not finish");
                }
            }
        }

        public void Dispose()
        {
            if (!portal.HasExited)
            {
                portal.Kill();
            }
            portal.WaitForExit(5000);
            portal.Dispose();
            // An IOException here is swallowed, so the root may be left in the temp folder.
            try { Directory.Delete(sRoot, true); } catch (IOException) { }
        }

        public static int FreePort()
        {
            // Port 0 lets the OS pick a free port. The listener is stopped before returning, so
            // another process could take the port in between.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int iPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return iPort;
        }

        private static Process Start(string sExe, string sArguments, string sDirectory)
        {
            // Both executables are looked up beside the test assembly and run through mono with
            // the given working directory.
            string sPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sExe);
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + sPath + "\" " + sArguments);
            info.WorkingDirectory = sDirectory;
            info.UseShellExecute = false;
            return Process.Start(info);
        }

        private static bool Accepts(int iPort)
        {
            try
            {
                // A successful connect means the portal is listening; the client is disposed at
                // once.
                using (TcpClient client = new TcpClient("127.0.0.1", iPort)) { return true; }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
