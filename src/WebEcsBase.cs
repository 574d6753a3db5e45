using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;

namespace WebEcs
{
    /// <summary>
    /// Report files are named without a directory, so they are written in the current working
    /// directory.
    /// </summary>
    public class WebEcsBase
    {
        //************************//
        // Public Class Constants //
        //************************//
        public const string WEB_ECS_STARTUP_FILE = "WebEcsStartup.xml";
        public const string WEB_ECS_DEVELOPER_TEST_FILE = "WebEcsDeveloperTest.xml";
        public const string WEB_ECS_ACTIVITY_FILE = "WebEcsActivity.txt";
        public const string WEB_ECS_CAPTURE_FILE = "WebEcsCapture.xml";
        public const string WEB_ECS_ERROR_FILE = "WebEcsError.txt";
        public const string WEB_ECS_STATUS_FILE = "WebEcsStatus.txt";
        public const string WEB_ECS_DONE_FILE = "WebEcsDone.txt";
        public const string WEB_ECS_ABORT_FILE = "WebEcsAbort.txt";

        /// <summary>
        /// Written as the first tab-separated field of each error file line.
        /// </summary>
        public const int USER_LOGIN_ERROR = 1;
        public const int URL_ACCESS_ERROR = 2;
        public const int PAGE_LOAD_ERROR = 3;
        public const int USER_ABORT_ERROR = 4;
        public const int EXCEPTION_ERROR = 5;

        public const string WEB_ECS_PASSWORD_CHANGE = "PasswordChange";

        //************************//
        // Public Class Variables //
        //************************//
        public string sUsername = "";
        public string sPassword = "";
        public string sNewPassword = "";
        public string sSubmitterId = "";
        public string sRunMode = "";
        public string sTransmitMode = "";
        public int iIeVersion;

        // One agent runs in a process, its helpers report into the same files
        public static XmlTextWriter XmlCaptureWriter;
        /// <summary>
        /// Read by the viewer's timer on the UI thread.
        /// </summary>
        public static string sLastActivityMessage = "";

        //*************************//
        // Private Class Variables //
        //*************************//
        private static readonly object oReportLock = new object();

        //**********************//
        // Public Class Methods //
        //**********************//

        /*************************************************************/
        // Appends a time stamped line to the activity file          //
        /*************************************************************/
        public static void WriteActivityFile(string sMessage)
        {
            sLastActivityMessage = sMessage;
            // Local time in the current culture's format, then a tab, then the message.
            AppendReportLine(WEB_ECS_ACTIVITY_FILE, DateTime.Now.ToString() + "\t" + sMessage);
        }

        /*************************************************************/
        // Writes to the capture file: 1 creates, 0 adds, 2 closes   //
        /*************************************************************/
        public static void WriteCaptureFile(string sMessage, int iLevel)
        {
            if (iLevel == 1)
            {
                // Level 1 creates the file anew, so a capture file from a former run is
                // overwritten; its message becomes the first entry.
                XmlCaptureWriter = new XmlTextWriter(WEB_ECS_CAPTURE_FILE, System.Text.Encoding.UTF8);
                XmlCaptureWriter.Formatting = Formatting.Indented;
                XmlCaptureWriter.WriteStartDocument();
                XmlCaptureWriter.WriteStartElement("WebEcsCapture");
            }

            if (XmlCaptureWriter != null)
            {
                // Only level 2 closes the file; any other level just adds an entry.
                WriteCaptureEntry(XmlCaptureWriter, sMessage, iLevel == 2);
            }
        }

        /*************************************************************/
        // Adds a capture entry, closing the capture file if asked   //
        /*************************************************************/
        public static void WriteCaptureEntry(XmlTextWriter xmlWriter, string sMessage, bool bClose)
        {
            // Several threads write through the same writer
            lock (xmlWriter)
            {
                // Nothing more is written once the capture file is closed
                if (xmlWriter.WriteState == WriteState.Closed)
                {
                    return;
                }

                xmlWriter.WriteStartElement("Capture");
                xmlWriter.WriteAttributeString("Time", DateTime.Now.ToString());
                xmlWriter.WriteString(sMessage);
                xmlWriter.WriteEndElement();

                if (bClose)
                {
                    // Ends the WebEcsCapture root element after the last entry has been written.
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndDocument();
                    xmlWriter.Close();
                }
                else
                {
                    // Flushed after each entry so the file holds everything written so far if the
                    // process ends before the closing level.
                    xmlWriter.Flush();
                }
            }
        }

        /*************************************************************/
        // Appends an error code and message to the error file       //
        /*************************************************************/
        public static void WriteErrorFile(string sMessage, int iErrorCode)
        {
            // The same error goes to the capture file and, with its code, to the error file.
            WriteCaptureFile("** Error " + iErrorCode + ": " + sMessage, 0);
            AppendReportLine(WEB_ECS_ERROR_FILE, iErrorCode + "\t" + sMessage);
        }

        /*************************************************************/
        // Reports an exception to the capture and error files       //
        /*************************************************************/
        public static void WriteExceptionError(string sMessage, Exception ex)
        {
            WriteCaptureFile("** Exception Error: " + sMessage + ": " + ex.Message, 0);
            AppendReportLine(WEB_ECS_ERROR_FILE, EXCEPTION_ERROR + "\t" + sMessage + ": " + ex.Message);
        }

        /*************************************************************/
        // Appends a status and its value to the status file         //
        /*************************************************************/
        public static void WriteStatusFile(string sStatus, string sValue)
        {
            AppendReportLine(WEB_ECS_STATUS_FILE, sStatus + "\t" + sValue);
        }

        /*************************************************************/
        // Writes the done file to signal the agent finished         //
        /*************************************************************/
        public static void WriteDoneFile()
        {
            lock (oReportLock)
            {
                // Overwrites rather than appends; the file's presence marks the end of the run.
                File.WriteAllText(WEB_ECS_DONE_FILE, DateTime.Now.ToString() + Environment.NewLine);
            }
        }

        /*************************************************************/
        // Loads the agent defaults from the startup script          //
        /*************************************************************/
        public void LoadStartupScript()
        {
            LoadStartupScript(WEB_ECS_STARTUP_FILE);
        }

        public void LoadStartupScript(string sFileName)
        {
            try
            {
                WriteCaptureFile("Loading startup script '" + sFileName + "'", 0);
                XmlDocument xmlStartup = new XmlDocument();
                // A missing or malformed file throws here and is logged; every field keeps its
                // earlier value.
                xmlStartup.Load(sFileName);

                sUsername = ReadStartupValue(xmlStartup, "Login");
                sPassword = ReadStartupValue(xmlStartup, "Password");
                sNewPassword = ReadStartupValue(xmlStartup, "NewPassword");
                sSubmitterId = ReadStartupValue(xmlStartup, "SubmitterId");
                sRunMode = ReadStartupValue(xmlStartup, "RunMode");
                sTransmitMode = ReadStartupValue(xmlStartup, "TransmitMode");
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Cannot load startup script '" + sFileName + "'", ex);
            }
        }

        /*************************************************************/
        // Loads the startup values from a developer test file       //
        /*************************************************************/
        public void CheckForWebEcsDeveloperTestFile()
        {
            if (File.Exists(WEB_ECS_DEVELOPER_TEST_FILE))
            {
                WriteActivityFile("Developer test file found");
                WriteCaptureFile("Developer test file '" + WEB_ECS_DEVELOPER_TEST_FILE + "' found, loading its startup values", 0);
                // Replaces every startup value; a tag missing from the test file sets its field to
                // an empty string.
                LoadStartupScript(WEB_ECS_DEVELOPER_TEST_FILE);
            }
        }

        /*************************************************************/
        // Registry settings for Internet Explorer                   //
        /*************************************************************/
        public void CheckAttachmentExecuteRegistry()
        {
            // An int value is stored as a DWORD, a string as a string value.
            SetCurrentUserRegistryValue("Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\Attachments", "SaveZoneInformation", 1, "Cannot set attachment execution setting in Windows registry");
        }

        public void SetDownloadDirectoryInRegistry(string sDirectory)
        {
            SetCurrentUserRegistryValue("Software\\Microsoft\\Internet Explorer", "Download Directory", sDirectory, "Cannot set download directory in Windows registry");
        }

        public void SetSyncMode5InRegistry()
        {
            SetCurrentUserRegistryValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "SyncMode5", 3, "Cannot set sync mode in Windows registry");
        }

        public void DisableIePopupBlocker()
        {
            SetCurrentUserRegistryValue("Software\\Microsoft\\Internet Explorer\\New Windows", "PopupMgr", 0, "Cannot disable the pop-up blocker in Windows registry");
        }

        /*************************************************************/
        // Reads the Internet Explorer version from the registry     //
        /*************************************************************/
        public void InitializeOsSpecifics()
        {
            RegistryKey iekey = null;

            try
            {
                // Internet Explorer and its registry are on Windows only
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    iekey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Internet Explorer");
                }
                // svcVersion is read first, then Version; a value stored as a non-string makes the
                // cast throw, which is logged.
                string sVersion = iekey == null ? null : (string)(iekey.GetValue("svcVersion") ?? iekey.GetValue("Version"));
                if (sVersion == null)
                {
                    // No Internet Explorer: the web driver runs its stand-in browser
                    iIeVersion = 8;
                }
                else
                {
                    // The major version before the first dot: "11.0.9600" gives 11.
                    iIeVersion = int.Parse(sVersion.Split('.')[0]);
                }
                WriteCaptureFile("Internet Explorer version " + iIeVersion, 0);
            }
            catch (System.Exception ex)
            {
                // On failure iIeVersion keeps its earlier value, 0 if never set.
                WriteExceptionError("Cannot read Internet Explorer version from Windows registry", ex);
            }
            finally
            {
                if (iekey != null)
                {
                    iekey.Close();
                }
            }
        }

        /*************************************************************/
        // Ends the agent                                            //
        /*************************************************************/
        public void QuitWebAgent(string sAgentName)
        {
            WriteActivityFile(sAgentName + " WebEcs Agent Finished");
            // Level 2 writes the last entry and closes the capture file.
            WriteCaptureFile(sAgentName + " WebEcs Agent Finished", 2);
            // The done file is written after the others, so it appears only once they are
            // complete.
            WriteDoneFile();
            // Ends the process with all its threads; nothing after this call runs.
            Environment.Exit(0);
        }

        //***********************//
        // Private Class Methods //
        //***********************//
        private static void AppendReportLine(string sFileName, string sLine)
        {
            lock (oReportLock)
            {
                // Creates the file if it does not exist.
                File.AppendAllText(sFileName, sLine + Environment.NewLine);
            }
        }

        private static string ReadStartupValue(XmlDocument xmlStartup, string sTag)
        {
            // The tag is used as XPath; "//" finds the first element with that name at any depth.
            XmlNode node = xmlStartup.DocumentElement.SelectSingleNode("//" + sTag);
            return node == null ? "" : node.InnerText.Trim();
        }

        private void SetCurrentUserRegistryValue(string sKey, string sName, object oValue, string sErrorMessage)
        {
            RegistryKey regkey = null;

            try
            {
                WriteCaptureFile("Setting '" + sName + "' in the Windows registry", 0);
                // Opens the key writable, creating it if missing.
                regkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(sKey);
                regkey.SetValue(sName, oValue);
            }
            catch (System.Exception ex)
            {
                WriteExceptionError(sErrorMessage, ex);
            }
            finally
            {
                if (regkey != null)
                {
                    regkey.Close();
                }
            }
        }
    }
}
