/*
 * Watches for the abort file and, when it appears, records the abort in the capture, error and
 * done files and then ends the process. The constructor runs the check once right away, then a
 * timer repeats it every second until the process exits.
 */
using System;
using System.IO;
using System.Timers;

namespace WebEcs
{
    public class CheckForUserAbort
    {
        //*************************//
        // Private Class Variables //
        //*************************//
        private Timer AbortTimer;

        //**********************//
        // Public Class Methods //
        //**********************//
        public CheckForUserAbort(Object oSource, ElapsedEventArgs argElapsedEvent)
        {
            // Checking before the timer starts catches an abort file that already exists without
            // waiting the first second.
            OnTimerCheckForAbort(oSource, argElapsedEvent);

            // AutoReset keeps its default of true, so the handler fires every 1000 ms on a thread
            // pool thread.
            AbortTimer = new Timer(1000);
            AbortTimer.Elapsed += OnTimerCheckForAbort;
            AbortTimer.Start();
        }

        /***********************/
        // See if user has      //
        // aborted process      //
        /***********************/
        public void OnTimerCheckForAbort(Object oSource, ElapsedEventArgs argElapsedEvent)
        {
            try
            {
                if (File.Exists(WebEcsBase.WEB_ECS_ABORT_FILE) == true)
                {
                    WebEcsBase.WriteCaptureFile("Aborting Web ECS Agent!", 2);
                    WebEcsBase.WriteErrorFile("Web ECS aborted while " + WebEcsBase.sLastActivityMessage + "!", WebEcsBase.USER_ABORT_ERROR);
                    WebEcsBase.WriteDoneFile();

                    Environment.Exit(0);
                }
            }
            catch (System.Exception ex)
            {
                WebEcsBase.WriteExceptionError("Attempting to abort Web ECS", ex);
            }
        }
    }
}
