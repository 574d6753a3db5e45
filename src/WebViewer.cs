/*
 * Shows a small window that polls a shared status message every 500 ms while a worker thread
 * drives the web session. The worker starts the browser, signs in, then runs the upload, report
 * download or remittance download steps chosen by the transmit mode. It logs off and quits the
 * browser. Whether it finishes or fails, it closes the window through the UI thread.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace WebEcs
{
    public class WebViewer : Form
    {
        //*************************//
        // Private Class Variables //
        //*************************//
        private DravodexMain dravodexMain;
        private Label lblActivity;
        /// <summary>
        /// A WinForms timer raises Tick on the UI thread, so its handler may set the label's text
        /// directly.
        /// </summary>
        private System.Windows.Forms.Timer RefreshTimer;

        //**********************//
        // Public Class Methods //
        //**********************//
        public WebViewer(DravodexMain main)
        {
            dravodexMain = main;

            Text = "DRAVODEX WebEcs Agent";
            ClientSize = new Size(480, 60);
            lblActivity = new Label();
            lblActivity.Dock = DockStyle.Fill;
            lblActivity.TextAlign = ContentAlignment.MiddleCenter;
            Controls.Add(lblActivity);

            // Show the last activity message
            RefreshTimer = new System.Windows.Forms.Timer();
            RefreshTimer.Interval = 500;
            // Reads a static field that the worker thread updates, so the label lags the latest
            // message by at most one 500 ms tick.
            RefreshTimer.Tick += delegate { lblActivity.Text = WebEcsBase.sLastActivityMessage; };
            RefreshTimer.Start();

            // The agent's work starts once the window is shown
            Shown += delegate { new Thread(RunWebAgent).Start(); };
        }

        //***********************//
        // Private Class Methods //
        //***********************//

        /*************************************************************/
        // Runs the agent's steps, each after the one before it      //
        /*************************************************************/
        private void RunWebAgent()
        {
            DravodexMain main = dravodexMain;

            try
            {
                // The browser is started with the web script's download directory before IeDriver
                // wraps it, so downloaded files land in that directory.
                main.webDriver.StartBrowser(main.webScript.DownloadDirectory);
                main.ieDriver = new IeDriver(main.webDriver);

                // The && short-circuits, so login is tried only after navigation succeeds. If
                // either fails, all transfer steps and log off are skipped, but Quit still runs.
                if (main.NavigateToWebsite() && main.LoginToWebsite())
                {
                    // Mode "0" runs both the upload block and the report download block, "1" only
                    // uploads, "2" only downloads reports, and "4" only downloads remittances. Any
                    // other value transfers nothing but still logs off.
                    if (main.sTransmitMode.Equals("0") || main.sTransmitMode.Equals("1"))
                    {
                        if (main.GotoUploadSection())
                        {
                            main.UploadEcsClaimFiles();
                        }
                    }
                    if (main.sTransmitMode.Equals("0") || main.sTransmitMode.Equals("2"))
                    {
                        // Files are deleted from the website only when the download step returns
                        // true.
                        if (main.GotoDownloadSection() && main.DownloadEcsReportFiles())
                        {
                            main.DeleteFilesFromWebsite();
                        }
                    }
                    if (main.sTransmitMode.Equals("4"))
                    {
                        if (main.GotoDownloadSection() && main.DownloadRemittanceFiles())
                        {
                            main.DeleteFilesFromWebsite();
                        }
                    }
                    main.LogOffFromWebsite();
                }

                main.ieDriver.Quit();
            }
            catch (System.Exception ex)
            {
                // After logging, control falls through to the close below, so the window also
                // closes after a failure.
                WebEcsBase.WriteExceptionError("Web agent could not complete", ex);
            }

            // Closing the window ends Application.Run and the agent quits
            try
            {
                // This runs on the worker thread, so Close is queued onto the UI thread and not
                // waited for.
                BeginInvoke((MethodInvoker)Close);
            }
            catch (InvalidOperationException) when (IsDisposed)
            {
                // The user closed the window already and the agent is quitting
            }
        }
    }
}
