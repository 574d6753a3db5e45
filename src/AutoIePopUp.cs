using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Timers;

namespace WebEcs.AutoDialog
{
    /// <summary>
    /// Answers the known Internet Explorer dialogs by clicking their answer button, once when
    /// constructed and then every second from a timer.
    /// </summary>
    public class AutoIePopUp
    {
        //*************************//
        // Private Class Variables //
        //*************************//
        private System.Timers.Timer PopUpTimer;
        private string[] rgProcessNames;
        private OsControl osControl = new OsControl();
        private WebScript webScript = new WebScript();
        private Dictionary<string, string[]> htDialogAnswers = new Dictionary<string, string[]>();
        /// <summary>
        /// The delegates are kept in fields so they stay alive while native code calls back into
        /// them; a temporary delegate could be collected during enumeration.
        /// </summary>
        private NativeWin32.EnumThreadProc threadProc;
        private NativeWin32.WndEnumProc childProc;
        private readonly object oAnswerLock = new object();

        //**********************//
        // Public Class Methods //
        //**********************//
        public AutoIePopUp(Object oSource, ElapsedEventArgs argElapsedEvent, string sProcessName, string sDebugProcessName)
        {
            // Both names are searched; a null or unused name finds no process.
            rgProcessNames = new string[] { sProcessName, sDebugProcessName };
            threadProc = new NativeWin32.EnumThreadProc(EnumThreadWindowsProc);
            childProc = new NativeWin32.WndEnumProc(EnumThreadChildWindowsProc);

            // The buttons that answer each Internet Explorer dialog
            webScript.InitializeWebScript();
            // One array is shared by several titles; a dialog is answered by whichever of its
            // child windows has one of the listed captions.
            string[] rgOkYes = new string[] { webScript.OkButtonCaption, webScript.YesButtonCaption };
            string[] rgSave = new string[] { webScript.SaveButtonCaption };
            htDialogAnswers[webScript.AutoCompleteDialogTitle] = new string[] { webScript.NoButtonCaption };
            htDialogAnswers[webScript.DigitalCertDialogTitle] = new string[] { webScript.CancelButtonCaption };
            htDialogAnswers[webScript.MsIeWarningDialogTitle] = rgOkYes;
            htDialogAnswers[webScript.IeMessageDialogTitle] = rgOkYes;
            htDialogAnswers[webScript.WindowsIeDialogTitle] = rgOkYes;
            htDialogAnswers[webScript.MessageFromWebpageTitle] = rgOkYes;
            htDialogAnswers[webScript.SecurityAlertDialogTitle] = rgOkYes;
            htDialogAnswers[webScript.FileDownloadDialogTitle] = rgSave;
            htDialogAnswers[webScript.DownloadSecurityDialogTitle] = rgSave;
            htDialogAnswers[webScript.SaveFileAsDialogTitle] = rgSave;
            htDialogAnswers[webScript.DownloadCompleteDialogTitle] = new string[] { webScript.CloseButtonCaption };

            // The first pass runs at once, a second before the timer's first tick.
            OnTimerAnswerPopup(oSource, argElapsedEvent);

            PopUpTimer = new System.Timers.Timer(1000);
            // Elapsed fires on pool threads and ticks can overlap; the TryEnter makes an
            // overlapping tick skip its pass rather than queue behind the running one.
            PopUpTimer.Elapsed += OnTimerAnswerPopup;
            PopUpTimer.Start();
        }

        /***********************/
        // Pop up window monitor  //
        /***********************/
        public void OnTimerAnswerPopup(Object oSource, ElapsedEventArgs argElapsedEvent)
        {
            // Windows dialogs exist only on Windows
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || !Monitor.TryEnter(oAnswerLock))
            {
                // Returning here, outside the try, keeps Exit from running for a lock that was
                // never taken.
                return;
            }

            try
            {
                foreach (string sProcessName in rgProcessNames)
                {
                    // GetProcessesByName takes a name without extension, so "x.exe" becomes "x".
                    foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(sProcessName)))
                    {
                        foreach (ProcessThread threadEntry in process.Threads)
                        {
                            NativeWin32.EnumThreadWindows(threadEntry.Id, threadProc, IntPtr.Zero);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // A process can end while its threads are listed; the error is logged and the next
                // tick tries again.
                WebEcsBase.WriteExceptionError("Could not enumerate pop-up threads", ex);
            }
            finally
            {
                Monitor.Exit(oAnswerLock);
            }
        }

        //***********************//
        // Private Class Methods //
        //***********************//

        /*************************************************/
        // Look in the dialogs that have an answer       //
        /*************************************************/
        private bool EnumThreadWindowsProc(IntPtr hWnd, IntPtr lParam)
        {
            NativeWin32.STRINGBUFFER szCaption;
            // Titles longer than the 256-character buffer are cut and then match no key.
            NativeWin32.GetWindowText(hWnd, out szCaption, 256);

            // A window without text gives a null string; it is looked up as empty because a
            // dictionary throws on a null key.
            if (htDialogAnswers.ContainsKey(szCaption.szText ?? ""))
            {
                NativeWin32.EnumChildWindows(hWnd, childProc, IntPtr.Zero);
            }

            // Returning true continues through every top-level window of the thread.
            return true;
        }

        /*************************************************/
        // Click the button that answers the dialog      //
        /*************************************************/
        private bool EnumThreadChildWindowsProc(IntPtr hWnd, IntPtr lParam)
        {
            NativeWin32.STRINGBUFFER szCaption;
            NativeWin32.STRINGBUFFER szParentCaption;
            // The parent's title chooses the answer list, and the child's own text must be one of
            // those answers.
            NativeWin32.GetWindowText(NativeWin32.GetParent(hWnd), out szParentCaption, 256);
            NativeWin32.GetWindowText(hWnd, out szCaption, 256);

            string[] rgAnswers;
            if (htDialogAnswers.TryGetValue(szParentCaption.szText ?? "", out rgAnswers) &&
                Array.IndexOf(rgAnswers, szCaption.szText) >= 0)
            {
                WebEcsBase.WriteCaptureFile("Answering '" + szCaption.szText + "' to dialog '" + szParentCaption.szText + "'", 0);
                // The dialog is brought forward before its button gets the mouse messages.
                NativeWin32.SetForegroundWindow(NativeWin32.GetParent(hWnd));
                // Button down then up makes a click; SendMessage waits until the dialog has
                // handled each message.
                NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
                NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONUP, 0, 0);
            }

            return true;
        }
    }
}
