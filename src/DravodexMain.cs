/*
 * Drives one unattended session against a claims web portal through Internet Explorer. The
 * constructor loads settings, writes registry values and creates the local upload and download
 * folders. On IE 8 or later it then runs a viewer form's message loop until the form closes, after
 * which QuitWebAgent is called. The public step methods (navigate, log in, replace an expired
 * password, upload every waiting file, download listed files by one of several strategies, delete
 * downloaded files from the site, log off) each return a success flag and write to the base
 * class's activity, capture and error logs. A polling callback scans IE threads for known dialog
 * titles and answers them by messaging their child controls, setting flags that
 * WaitForFileDownload reads. Shared fields link these paths: sCurrentUploadFile feeds the file
 * chooser, iFilesDownloaded is both a counter and the expected folder file count, and
 * sDownloadTypeList filters which listed files are fetched.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Timers;
using System.IO;
using Microsoft.Win32;

namespace WebEcs
{
    /// <summary>
    /// Takes logging, the settings fields (sRunMode, sTransmitMode, sSubmitterId and the
    /// credentials) and the error codes from WebEcsBase. Every page step goes through the ieDriver
    /// field, so ieDriver has to be assigned before any of those methods runs. webScript supplies
    /// every control name, URL, folder and dialog title they use.
    /// </summary>
    public class DravodexMain : WebEcsBase
    {
        //*************************//
        // Private Class Variables //
        //*************************//
        private Timer AnswerTimer;
        /// <summary>
        /// Polling period in milliseconds for AnswerTimer, the unit System.Timers.Timer uses for
        /// Interval. The AnswerInterval property keeps this field and the timer's own Interval in
        /// step.
        /// </summary>
        private int iAnswerTimerInterval = 1000;

        private const string DRAVODEX_LOGIN_NAME_XML_TAG = "Login";
        private const string DRAVODEX_PASSWORD_XML_TAG = "Password";
        private const string DRAVODEX_NEW_PASSWORD_XML_TAG = "NewPassword";
        private const string DRAVODEX_SUBMITTER_ID_XML_TAG = "SubmitterId";
        private const string DRAVODEX_RUN_MODE_XML_TAG = "RunMode";
        private const string DRAVODEX_TRANSMIT_MODE_XML_TAG = "TransmitMode";

        //************************//
        // Public Class Variables //
        //************************//
        public bool bProcessClassDisabled;
        /// <summary>
        /// iFilesUploaded is reset at the start of each upload pass and counts only uploads the
        /// site confirmed. iFileTypeCount records how many leading slots of sDownloadTypeList the
        /// constructor filled: 10 for transmit modes 0 and 2, 5 for mode 4.
        /// </summary>
        public int iFilesUploaded;
        public int iFileTypeCount;
        public int iFilesDownloaded;
        /// <summary>
        /// EnumThreadChildWindowsProc1 sets these when it presses the matching dialog's button.
        /// WaitForFileDownload reads and clears them, restarting its poll count for each one it
        /// sees. The dialog-based download loops clear all three before each file, so a flag left
        /// over from an earlier file cannot stretch the next wait.
        /// </summary>
        public bool bFileDownloadDialog;
        public bool bSaveFileAsDialog;
        public bool bDownloadCompleteDialog;
        public int iViewerFilesUploaded;
        public int iViewerFilesDownloaded;
        public OsControl osControl;
        public IeDriver ieDriver;
        public WebDriver webDriver;
        public WebViewer webViewer;
        public WebScript webScript;
        /// <summary>
        /// Full path of the file being uploaded. EnumThreadChildWindowsProc1 copies it into the
        /// file chooser's edit control with WM_SETTEXT, so it has to be set before the upload edit
        /// box is clicked.
        /// </summary>
        public string sCurrentUploadFile = "";
        /// <summary>
        /// Suffixes and name fragments handed to the ieDriver listing calls to choose which site
        /// files are fetched. The constructor fills only the first iFileTypeCount of the 100 slots;
        /// the rest stay null.
        /// </summary>
        public string[] sDownloadTypeList = new string[100];
        /// <summary>
        /// When this is false, DeleteFileFromWebsite and DeleteFilesFromWebsite return true at once
        /// without touching the site.
        /// </summary>
        public bool bRemoveDownloadedFiles = true;
        public System.Collections.Hashtable htViewerFileList = new System.Collections.Hashtable();
        public string sViewerFileName = "";
        public string sViewerFileLink = "";

        //**********************//
        // Public Class Methods //
        //**********************//

        //**********************//
        //     Start Action     //
        //**********************//
        [STAThread]
        static void Main(string[] args)
        {
            // The constructor runs the entire session, so Main has nothing else to do. STAThread
            // gives the thread the single-threaded apartment that Windows Forms and COM browser
            // automation need.
            new DravodexMain();
        }

        //**********************//
        //      Main Action     //
        //**********************//
        public DravodexMain()
        {

            //
            // Performs the following main actions
            //
            // * Initialize agent
            // * Set launch location of files for upload from XML file
            // * Launch IE to ECS website
            // * Log into website as a provider
            // * Upload all the files found in upload directory as directed and clear directory
            // * Return and select provider's work from website and download files as directed
            // * Return to main menu
            // * Delete downloaded files as directed
            // * Logoff from ECS website as a provider
            // * Close IE to ECS website
            // =====================================================
            // 

            // Activity Messages
            WriteActivityFile("DRAVODEX WebEcs Agent Started");

            // Capture Logging
            WriteCaptureFile("DRAVODEX WebEcs Agent Started", 1);

            // Get agent defaults
            LoadStartupScript();

            // Initialize All OS specific variables for Controls
            osControl = new OsControl();

            // Initialize web site landmarks
            WriteCaptureFile("Initializing Web Script", 0);
            // WebScript holds the URLs, folder paths, control names and dialog titles. It is
            // initialized before the directory checks and registry writes below, which read its
            // folders.
            webScript = new WebScript();
            webScript.InitializeWebScript();

            // Set download types
            if (sTransmitMode.Equals("0") || sTransmitMode.Equals("2"))
            {
                // Transmit modes 0 and 2 get the ten default suffixes only while no type count has
                // been set, so a list already counted before this point is kept. Modes other than
                // 0, 2 and 4 leave the list and count as they are.
                if (iFileTypeCount == 0)
                {
                    sDownloadTypeList[0] = ".997";
                    sDownloadTypeList[1] = ".TA1";
                    sDownloadTypeList[2] = ".LVL";
                    sDownloadTypeList[3] = ".ACK";
                    sDownloadTypeList[4] = ".ERR";
                    sDownloadTypeList[5] = ".html";
                    sDownloadTypeList[6] = ".txt";
                    sDownloadTypeList[7] = ".999";
                    sDownloadTypeList[8] = ".277";
                    sDownloadTypeList[9] = ".824";
                    iFileTypeCount = 10;
                }
            }

            // Set download types for Remittance
            if( sTransmitMode.Equals( "4" ) )
            {
                // Remittance mode overwrites the first five slots whatever they held. The first
                // entry is built from the submitter ID: an ID of 12345 gives "12345r".
                sDownloadTypeList[0] = sSubmitterId + "r";
                sDownloadTypeList[1] = ".835";
                sDownloadTypeList[2] = "OUT835";
                sDownloadTypeList[3] = ".rem";
                sDownloadTypeList[4] = "IH835_";
                iFileTypeCount = 5;
            }

            // Check registry for attachment execution setting and zone
            CheckAttachmentExecuteRegistry();

            // Check Upload and Download Directories exist
            if (System.IO.Directory.Exists(webScript.UploadDirectory) == false)
            {
                // Creating the folders here lets the upload and download methods enumerate them
                // without a missing-directory exception. CreateDirectory also creates any missing
                // parent folders on the path.
                System.IO.Directory.CreateDirectory(webScript.UploadDirectory);
            }
            if (System.IO.Directory.Exists(webScript.DownloadDirectory) == false)
            {
                System.IO.Directory.CreateDirectory(webScript.DownloadDirectory);
            }

            // Initialize OS Specific Values
            InitializeOsSpecifics();

            // Set download location registry for IE7
            SetDownloadDirectoryInRegistry(webScript.DownloadDirectory);

            // Set domain as a trusted site
            SetDomainAsTrustedSiteInRegistry();

            // Set Sync Mode 5 to prevent deadlock
            SetSyncMode5InRegistry();

            // Disable IE Popup Blocker
            DisableIePopupBlocker();

            // Check for developer test startup file
            CheckForWebEcsDeveloperTestFile();

            // Run Web Driver process for versions not supported by automation
            if (iIeVersion >= 8)
            {
                // Only a browser version of 8 or higher gets the driver, pop-up handler, abort
                // checker and viewer form. For lower versions the constructor goes straight on to
                // QuitWebAgent and does no site work here.
                WriteCaptureFile("Initializing Web Driver", 0);

                // Create new web driver
                webDriver = new WebDriver();

                // Setup driver capture file
                webDriver.InitializeCaptureLog( XmlCaptureWriter );

                //**********************//
                //    Pop Up Timer      //
                //**********************//
                WebEcs.AutoDialog.AutoIePopUp TimerHandler;
                TimerHandler = new AutoDialog.AutoIePopUp(null, null, "Gartavex.exe", "Gartavex.vshost.exe");

                //**********************//
                //   Check for Abort    //
                //**********************//
                CheckForUserAbort CheckAbort;
                CheckAbort = new CheckForUserAbort(null, null);

                //**********************//
                //   Web Viewer Form    //
                //**********************//
                webViewer = new WebViewer( this );
                // Application.Run blocks on the viewer form's message loop until the form closes.
                // The viewer is given this instance, and QuitWebAgent runs only after that loop
                // ends.
                System.Windows.Forms.Application.Run(webViewer);
            }

            // Quit once the WebViewer thread ends
            QuitWebAgent("DRAVODEX");
        }

        /*************************************************************/
        // Sets domain as a trusted site in the Microsoft Windows Registry //
        /*************************************************************/
        public void SetDomainAsTrustedSiteInRegistry()
        {
            // Set domain as a trusted site in the Windows registry so that the IE
            // browser does not block any portion of the processing

            RegistryKey domainroot = null;
            RegistryKey productionsetting = null;
            RegistryKey testsetting = null;

            // Each key is opened writable or created when missing, then the https value is set on
            // both host keys. The finally block closes any key still held, including when an
            // exception stops the sequence part way.
            try
            {
                // Open and create root key
                WriteCaptureFile("Setting web site as a trusted site for the zone map in the Windows registry", 0);
                // The parent domain key is only made to exist. When it has to be created it is
                // closed at once, because no value is written to it.
                domainroot = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains\\claimsportal.example", true);
                if (domainroot == null)
                {
                    domainroot = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains\\claimsportal.example");
                    domainroot.Close();
                }

                // Open and set trusted value for the production domain
                productionsetting = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains\\claimsportal.example\\transactionassistant", true);
                if (productionsetting == null)
                {
                    productionsetting = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains\\claimsportal.example\\transactionassistant");
                }
                if (productionsetting != null)
                {
                    // SetValue with a boxed int stores a DWORD. The value name is the URL scheme,
                    // so the mapping covers https requests to this host.
                    productionsetting.SetValue("https", 2);
                    productionsetting.Close();
                }

                // Open and set trusted value for the test domain
                testsetting = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains\\claimsportal.example\\tiwebtest", true);
                if (testsetting == null)
                {
                    testsetting = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains\\claimsportal.example\\tiwebtest");
                }
                if (testsetting != null)
                {
                    testsetting.SetValue("https", 2);
                    testsetting.Close();
                }
            }
            catch (System.Exception ex)
            {
                // A failure is only logged. The method returns nothing, so the constructor carries
                // on whether or not the zone map was written.
                WriteExceptionError("Cannot set domain as a trusted site in Windows registry", ex);
            }
            finally
            {
                if (domainroot != null)
                {
                    domainroot.Close();
                }
                if (productionsetting != null)
                {
                    productionsetting.Close();
                }
                if (testsetting != null)
                {
                    testsetting.Close();
                }
            }
        }

        /*************************************************************/
        // Navigates IE to the ECS website and confirms successful   //
        /*************************************************************/
        public bool NavigateToWebsite()
        {
            // Setup local variables
            string sWebsiteName = "";

            // Run mode "0" selects the production URL and any other value selects the testing URL.
            // sWebsiteName keeps the chosen URL for the error message. A navigation exception
            // returns false before the page check is attempted.
            try
            {
                // Check whether to access product or testing website and log to Activity file
                if (sRunMode.Equals("0"))
                {
                    WriteCaptureFile("Running in Production Mode", 0);
                    WriteActivityFile("Navigating to URL " + webScript.ProductionUrl);
                    WriteCaptureFile("Navigating to URL " + webScript.ProductionUrl, 0);
                    ieDriver.NavigateToUrl(webScript.ProductionUrl, true);
                    sWebsiteName = webScript.ProductionUrl;
                    System.Threading.Thread.Sleep(1000);
                }
                else
                {
                    WriteCaptureFile("Running in Testing Mode", 0);
                    WriteActivityFile("Navigating to URL " + webScript.TestingUrl);
                    WriteCaptureFile("Navigating to URL " + webScript.TestingUrl, 0);
                    ieDriver.NavigateToUrl(webScript.TestingUrl, true);
                    sWebsiteName = webScript.TestingUrl;
                    System.Threading.Thread.Sleep(1000);
                }
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Cannot navigate to website", ex);

                return false;
            }

            // The page is searched for the "could not be retrieved" text. Finding it returns false
            // and writes URL_ACCESS_ERROR; otherwise the method returns true, so a page that
            // failed in some other way still counts as success.
            try
            {
                // Check for webpage retrieval
                if (ieDriver.CheckPageForError("The requested URL could not be retrieved" ))
                {
                    WriteActivityFile("The URL could not be retrieved!");
                    WriteCaptureFile("The URL could not be retrieved, Cannot connect to ECS Website", 0);
                    WriteErrorFile("Cannot access '" + sWebsiteName + "' !", URL_ACCESS_ERROR);
                    System.Threading.Thread.Sleep(1000);

                    return false;
                }
                else
                {
                    WriteActivityFile("The URL was retrieved");
                    WriteCaptureFile("The URL was retrieved", 0);
                    System.Threading.Thread.Sleep(1000);

                    return true;
                }
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Cannot check for website retrieval", ex);

                return false;
            }
        }

        /*************************************************************/
        // Logs agent in to ECS website and confirms successful      //
        /*************************************************************/
        public bool LoginToWebsite()
        {
            // Fills user name and password into the production controls (run mode "0") or the
            // testing ones, submits, then checks the result in a fixed order: blank email, blank
            // password, rejected credentials, and last the expiry prompt. Each of the first three
            // writes USER_LOGIN_ERROR and returns false. Only when none of them matches is the
            // expiry handled, and reaching the end returns true.
            try
            {
                // Setup webpage for processing
                WriteActivityFile("Logging in to DRAVODEX website");
                
                // Enter email and password and login
                if (sRunMode.Equals("0")) {

                    // Set Production login email
                    WriteCaptureFile("Setting the login edit box '" + webScript.EmailEditBox + "' with user name '" + sUsername + "'", 0);
                    // The capture log masks the password, while the real value goes straight into
                    // the edit box.
                    ieDriver.EditboxSet(webScript.EmailEditBox, sUsername);

                    // Set password
                    WriteCaptureFile("Setting the password edit box '" + webScript.PasswordEditBox + "' with password '********'", 0);
                    ieDriver.EditboxSet(webScript.PasswordEditBox, sPassword);

                    // Click sign in button
                    WriteCaptureFile("Clicking the sign in button '" + webScript.SignInButton + "' to submit email and password", 0);
                    ieDriver.ClickButton(webScript.SignInButton, true);
                }
                else
                {

                    // Set Testing login email
                    WriteCaptureFile("Setting the login edit box '" + webScript.TestingEmailEditBox + "' with user name '" + sUsername + "'", 0);
                    ieDriver.EditboxSet(webScript.TestingEmailEditBox, sUsername);

                    // Set password
                    WriteCaptureFile("Setting the password edit box '" + webScript.TestingPasswordEditBox + "' with password '********'", 0);
                    ieDriver.EditboxSet(webScript.TestingPasswordEditBox, sPassword);

                    // Click sign in button
                    WriteCaptureFile("Clicking the sign in button '" + webScript.TestingSignInButton + "' to submit email and password", 0);
                    ieDriver.ClickButton(webScript.TestingSignInButton, true);
                }
                
                // Pause for page completion
                System.Threading.Thread.Sleep(1000);

                // Check for login process error
                if (ieDriver.CheckPageForError(webScript.EmailBlankMessage))
                {
                    WriteActivityFile("Login was unsuccessful, email not given!");
                    WriteCaptureFile("Login was unsuccessful, email not given", 0);
                    WriteErrorFile("Cannot Login: Email not given", USER_LOGIN_ERROR);
                    System.Threading.Thread.Sleep(1000);

                    return false;
                }

                // Check for login process error
                if (ieDriver.CheckPageForError(webScript.PasswordBlankMessage))
                {
                    WriteActivityFile("Login was unsuccessful, password not given!");
                    WriteCaptureFile("Login was unsuccessful, password not given", 0);
                    WriteErrorFile("Cannot Login: Password not given", USER_LOGIN_ERROR);
                    System.Threading.Thread.Sleep(1000);

                    return false;
                }

                // Check for login process error
                if (ieDriver.CheckPageForError(webScript.LoginFailedMessage))
                {
                    WriteActivityFile("Login was unsuccessful, invalid user name or password!");
                    WriteCaptureFile("Login was unsuccessful, invalid user name or password", 0);
                    WriteErrorFile("Cannot Login: Invalid Email and/or Password", USER_LOGIN_ERROR);
                    System.Threading.Thread.Sleep(1000);

                    return false;
                }
                
                // Check for login process error
                if (ieDriver.CheckPageForMessage(webScript.PasswordExpiredMessage)) {
                    
                    // An expired password is replaced from sNewPassword. The login counts as
                    // successful only if SetNewPassword confirms that the site stopped asking.
                    WriteCaptureFile("Password expired, setting new password", 0);

                    // Set the new password
                    if (SetNewPassword() == false) {
                        // sNewPassword is cleared before the error is written, so after a failed
                        // change the field no longer holds the rejected value.
                        sNewPassword = "";
                        WriteActivityFile("Password change was unsuccessful!");
                        WriteCaptureFile("Password change was unsuccessful", 0);
                        WriteErrorFile("Cannot change password", USER_LOGIN_ERROR);
                        System.Threading.Thread.Sleep(1000);

                        return false;
                    }
                    
                    WriteActivityFile("Password change was successful!");
                    WriteCaptureFile("Password change was successful", 0);
                    // The new password is handed to WriteStatusFile with the
                    // WEB_ECS_PASSWORD_CHANGE code. sPassword itself is not updated here.
                    WriteStatusFile(WEB_ECS_PASSWORD_CHANGE, sNewPassword);
                    System.Threading.Thread.Sleep(1000);

                }
                
                WriteActivityFile("Login was successful!");
                WriteCaptureFile("Login was successful", 0);
                System.Threading.Thread.Sleep(1000);

                return true;

            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Cannot login to website", ex);

                return false;
            }
        }

        /*************************************************************/
        // Sets a new password when the current one has expired      //
        /*************************************************************/
        public bool SetNewPassword()
        {
            // Enters the old password, then the new one twice, into the testing controls when run
            // mode is "1" and into the production controls otherwise. It then submits and waits a
            // second. The result is true when the expiry message is no longer on the page, and
            // false when the site shows it again or an exception occurs.
            try
            {
                // Setup webpage for processing
                WriteActivityFile("Setting new password");
               
                // Enter new password and save
                if (sRunMode.Equals("1")) {
                    
                    // Set the current password edit box as needed
                    WriteCaptureFile("Setting the old password edit box '" + webScript.TestingOldPasswordEditBox + "' with old password '********'", 0);
                    ieDriver.EditboxSet(webScript.TestingOldPasswordEditBox, sPassword);

                    // Set the new password edit box as needed
                    WriteCaptureFile("Setting the new password edit box '" + webScript.TestingNewPasswordEditBox + "' with new password '********'", 0);
                    ieDriver.EditboxSet(webScript.TestingNewPasswordEditBox, sNewPassword);

                    // Set the confirm password edit box as needed
                    WriteCaptureFile("Setting the confirm password edit box '" + webScript.TestingConfirmPasswordEditBox + "' with new password '********'", 0);
                    ieDriver.EditboxSet(webScript.TestingConfirmPasswordEditBox, sNewPassword);

                    // Click the save button to accept the new password
                    WriteCaptureFile("Clicking the sign in button '" + webScript.TestingSignInNewButton + "' to submit email and new password", 0);
                    ieDriver.ClickButton(webScript.TestingSignInNewButton, true);

                }
                else {

                    // Set the current password edit box as needed
                    WriteCaptureFile("Setting the old password edit box '" + webScript.OldPasswordEditBox + "' with old password '********'", 0);
                    ieDriver.EditboxSet(webScript.OldPasswordEditBox, sPassword);

                    // Set the new password edit box as needed
                    WriteCaptureFile("Setting the new password edit box '" + webScript.NewPasswordEditBox + "' with new password '********'", 0);
                    ieDriver.EditboxSet(webScript.NewPasswordEditBox, sNewPassword);

                    // Set the confirm password edit box as needed
                    WriteCaptureFile("Setting the confirm password edit box '" + webScript.ConfirmPasswordEditBox + "' with new password '********'", 0);
                    ieDriver.EditboxSet(webScript.ConfirmPasswordEditBox, sNewPassword);

                    // Click the save button to accept the new password
                    WriteCaptureFile("Clicking the sign in button '" + webScript.SignInNewButton + "' to submit email and new password", 0);
                    ieDriver.ClickButton(webScript.SignInNewButton, true);

                }
                
                // Pause for page completion
                System.Threading.Thread.Sleep(1000);
                
                // The site asks again for a new password where it rejected this one
                return !ieDriver.CheckPageForMessage(webScript.PasswordExpiredMessage);

            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Cannot set new password", ex);

                return false;
            }
        }

        /*************************************************************/
        // Goes to the Upload section and confirms successful  //
        /*************************************************************/
        public bool GotoUploadSection()
        {
            // Clicks the upload link named in webScript. A false result from ClickLink is logged
            // and written with PAGE_LOAD_ERROR; an exception is only logged through
            // WriteExceptionError, with no error code.
            try
            {
                // Setup webpage for processing
                WriteActivityFile("Navigating to upload page");

                // Click on the Upload Files link
                WriteCaptureFile("Clicking on the link '" + webScript.UploadLink + "' to go to upload page", 0);
                if (ieDriver.ClickLink(webScript.UploadLink, true))
                {
                    WriteCaptureFile("Upload link clicked", 0);
                    System.Threading.Thread.Sleep(1000);

                    return true;
                }
                else
                {
                    WriteCaptureFile("Upload link could not be found, cannot go to upload page", 0);
                    WriteErrorFile("Cannot go to upload page", PAGE_LOAD_ERROR);

                    return false;
                }
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Cannot go to upload page", ex);

                return false;
            }
        }
        
        /*************************************************************/
        // Uploads all the files found in Upload directory and clears   //
        // directory and confirms successful upload                  //
        /*************************************************************/
        public bool UploadEcsClaimFiles()
        {
            // Enumerate all files in the upload directory
            DirectoryInfo di = new DirectoryInfo(webScript.UploadDirectory);
            // The file list is read once before the loop, so files added during the pass wait for
            // the next call. GetFiles lists files only, not subfolders.
            FileInfo[] rgFiles = di.GetFiles("*");
            // Restarts at zero on every call and rises only for uploads the site acknowledged.
            iFilesUploaded = 0;

            // Upload submitter ID
            string sSubmitterUpload = sSubmitterId + " Upload";
            
            // Log activity message
            WriteActivityFile("Uploading claim(s) file");
            // The folder drop-down is matched against the submitter ID plus " Upload", so ID 12345
            // selects the option "12345 Upload".
            WriteCaptureFile("Entering claim file upload process", 0);

            // Loop through the enumerate list of files in the upload directory
            foreach (FileInfo fi in rgFiles)
            {
                // The try sits inside the loop, but its catch returns false. An exception on one
                // file therefore abandons the remaining files and also skips the return to the
                // previous page below.
                try
                {
                    // Initialize
                    sCurrentUploadFile = fi.FullName;
                    WriteActivityFile("Attempting to upload claims file '" + sCurrentUploadFile + "'");
                    WriteCaptureFile("Attempting to upload claims file '" + sCurrentUploadFile + "'", 0);

                    // Click the file box and the set the upload file with path
                    WriteCaptureFile("Clicking edit box '" + webScript.UploadEditBox + "' to set upload file name", 0);
                    // Run mode "1" uses the testing edit box and upload button, any other mode the
                    // production ones. sCurrentUploadFile was set just before, because
                    // EnumThreadChildWindowsProc1 copies it into any Choose File dialog that
                    // appears.
                    if (sRunMode.Equals("1")) {
                        ieDriver.EditboxClickAndSet(webScript.TestingUploadEditBox, sCurrentUploadFile);
                    }
                    else {
                        ieDriver.EditboxClickAndSet(webScript.UploadEditBox, sCurrentUploadFile);
                    }
                    
                    // Set the drop down selection to correct folder
                    WriteCaptureFile("Setting folder drop down option '" + webScript.UploadFolderDropDown + "' to '" + sSubmitterUpload + "'", 0);
                    ieDriver.SetDropBoxSelectedValue(webScript.UploadFolderDropDown, sSubmitterUpload, true );
                    System.Threading.Thread.Sleep(1000);

                    // Click the upload button to get the upload process started
                    WriteCaptureFile("Clinking upload button '" + webScript.UploadButton + "' to upload file", 0);
                    if (sRunMode.Equals("1")) {
                        ieDriver.ClickButton(webScript.TestingUploadButton, true);
                    }
                    else {
                        ieDriver.ClickButton(webScript.UploadButton, true);
                    }
                    System.Threading.Thread.Sleep(1000);

                    // Check for upload sucessful
                    WriteCaptureFile("Checking for file upload success...", 0);
                    // Success is decided only by the confirmation text on the page. Without it,
                    // the file stays in the folder, the next call enumerates it again, and the
                    // loop moves on.
                    if (ieDriver.CheckPageForMessage(webScript.UploadSuccessMessage))
                    {
                        WriteActivityFile("Claims file " + sCurrentUploadFile + " successfully uploaded");
                        WriteCaptureFile("File upload was successful", 0);

                        iFilesUploaded++;
                        WriteCaptureFile(iFilesUploaded + " Files have been uploaded", 0);

                        // Delete the file on the local drive to signify file was uploaded
                        WriteCaptureFile("Deleting " + sCurrentUploadFile + " from Norrimex upload folder", 0);
                        // Deleting the local copy is how a confirmed upload is recorded, so later
                        // passes no longer see it.
                        fi.Delete();
                    }
                    else
                    {
                        WriteCaptureFile("Upload may not have been successful", 0);
                    }
                }
                catch (System.Exception ex)
                {
                    WriteExceptionError("Could not upload file", ex);
                    return false;
                }
            }

            // Log activity message
            WriteActivityFile("Claim(s) file uploaded process complete");
            WriteCaptureFile("Claim file upload process completed, " + iFilesUploaded + " files have been uploaded", 0);
            System.Threading.Thread.Sleep(1000);

            try
            {
                // Return to main menu
                WriteActivityFile("Returning back to main page");
                WriteCaptureFile("Returning back to main page", 0);
                // GoBack leaves the upload page for the previous one. A failure here returns false
                // even though the uploads already finished and their files were deleted.
                ieDriver.GoBack(true);
                System.Threading.Thread.Sleep(1000);
            }
            catch ( System.Exception ex )
            {
                WriteExceptionError("Could not return to main page", ex);
                return false;
            }

            return true;
        }

        /*************************************************************/
        // Goes to the Download section and confirms successful      //
        /*************************************************************/
        public bool GotoDownloadSection()
        {
            // Uses ClickExactLink rather than the ClickLink used for uploads, and pauses a second
            // before clicking. Failure is reported the same way as for the upload link, with
            // PAGE_LOAD_ERROR.
            try
            {
                // Setup webpage for processing
                WriteActivityFile("Navigating to download page");

                // Click on the download Files link
                WriteCaptureFile("Clicking on the link '" + webScript.DownloadLink + "' to go to download page", 0);
                System.Threading.Thread.Sleep(1000);
                if (ieDriver.ClickExactLink(webScript.DownloadLink, true))
                {
                    WriteCaptureFile("Download link '" + webScript.DownloadLink + "' clicked", 0);
                    System.Threading.Thread.Sleep(1000);
                    return true;
                }
                else
                {
                    WriteCaptureFile("Download link could not be found, cannot go to download page", 0);
                    WriteErrorFile("Cannot go to download page", PAGE_LOAD_ERROR);
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Cannot go to download page", ex);
                return false;
            }
        }

        /*************************************************************/
        // Downloads all the files found and confirms successful     //
        // Uses post back link and HTTP retrieval method             //
        /*************************************************************/
        public bool DownloadFilesViaWebClient()
        {
            // Local Variables
            int i = 0;
            string sPath;
            string sDownloadSubmitterId;
            string sFilePath, sLinkUrl;
            // Names and link markup are kept in two parallel 500-slot arrays filled by the
            // ieDriver listing call. Slot k of each describes the same site file, and unused slots
            // stay null.
            string[] rgDownloadFile = new string[500];
            string[] rgDownloadLink = new string[500];

            // Enumerate all files in the download directory
            DirectoryInfo di = new DirectoryInfo(webScript.DownloadDirectory);
            // The folder is listed before anything is fetched, so only files present when the
            // method starts are deleted below. iFilesDownloaded restarts at zero.
            FileInfo[] rgFiles = di.GetFiles("*");
            iFilesDownloaded = 0;

            try
            {
                WriteActivityFile("Searching for files available for downloading");
                WriteCaptureFile("Searching for files available for downloading", 0);

                // Select the submitter name entry from the drop down box
                sDownloadSubmitterId = sSubmitterId;
                WriteCaptureFile("Setting folder drop down option '" + webScript.DownloadFolderDropDown + "' to '" + sDownloadSubmitterId + "'", 0);
                // The post-back script runs only when the submitter's folder was found and
                // selected. Otherwise the list is read from whatever folder the page already
                // shows.
                if (ieDriver.SetDropBoxSelectedValue(webScript.DownloadFolderDropDown, sDownloadSubmitterId, true))
                {
                    System.Threading.Thread.Sleep(1000);

                    // Execute javascript to post back the selected folder
                    WriteCaptureFile("Executing JavaScript call '" + webScript.PostBackJavaScriptCall + "' to post available files", 0);
                    ieDriver.ExecuteJavaScript(webScript.PostBackJavaScriptCall, true);
                    System.Threading.Thread.Sleep(1000);
                }
                
                WriteCaptureFile("Creating a list of files names to download", 0);
                // Entries are filtered by sDownloadTypeList. SkipNonPlainFileNames then nulls the
                // link of any entry whose name cannot serve as a local file name, so the download
                // loop passes over it.
                ieDriver.GetFileNamesAndLinks(rgDownloadFile, rgDownloadLink, sDownloadTypeList);
                SkipNonPlainFileNames(rgDownloadFile, rgDownloadLink);
                System.Threading.Thread.Sleep(1000);
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Could not search for available files", ex);
                return false;
            }

            try
            {
                // Clear out previously downloaded files
                WriteCaptureFile("Emptying download directory of old files", 0);
                // Old files are removed only after the listing succeeded, so a failed search
                // leaves the previous downloads in place. A failed delete stops the method before
                // any new download starts.
                foreach (FileInfo fi in rgFiles)
                {
                    fi.Delete();
                }
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Could not delete previously downloaded files", ex);
                return false;
            }

            try
            {
                WriteCaptureFile("Begin looping through file name links for downloading", 0);
                // The loop walks all 500 link slots. i advances for every slot, null or empty ones
                // included, so rgDownloadFile[i] stays the name belonging to sval.
                foreach (string sval in rgDownloadLink)
                {
                    if (sval != null)
                    {
                        if (sval.Length > 0)
                        {
                            // Log activity
                            WriteActivityFile("Attempting to download file '" + rgDownloadFile.GetValue(i) + "'");
                            WriteCaptureFile("Attempting to download file '" + rgDownloadFile.GetValue(i) + "'", 0);

                            // Obtain file path
                            WriteCaptureFile("Trying to determine file path from link", 0);

                            // Remove prefix
                            WriteCaptureFile("Remove prefix from '" + sval + "'", 0);
                            // The URL is the text between the first two double quotes of the link
                            // markup. For example, open("f/a.997") becomes f/a.997") after the
                            // first cut and f/a.997 after the second. With no quote at all, the
                            // second cut gets a length of -1 and throws, which ends the whole
                            // method with false.
                            sLinkUrl = sval.Remove(0, sval.IndexOf("\"") + 1);

                            // Remove suffix
                            WriteCaptureFile("Remove suffix from '" + sLinkUrl + "'", 0);
                            sLinkUrl = sLinkUrl.Substring(0, sLinkUrl.IndexOf("\""));
                            WriteCaptureFile("File Path is '" + sLinkUrl + "'", 0);

                            // Define download from server path
                            if (sRunMode.Equals("0"))
                            {
                                // Joins the run-mode base URL, the site's download path and the
                                // extracted link with no separators added: base B, path P and link
                                // f/a.997 give BPf/a.997.
                                sPath = webScript.ProductionUrl + webScript.DownloadServerFilePath + sLinkUrl;
                            }
                            else
                            {
                                sPath = webScript.TestingUrl + webScript.DownloadServerFilePath + sLinkUrl;
                            }

                            // Define download to server path
                            sFilePath = webScript.DownloadDirectory + rgDownloadFile.GetValue(i);

                            // Download file
                            WriteCaptureFile("Download from '" + sPath + "'", 0);
                            // The local target is DownloadDirectory followed directly by the
                            // listed name, so the directory string has to end with a separator for
                            // the file to land inside it.
                            WriteCaptureFile("Download to '" + sFilePath + "'", 0);
                            ieDriver.DownloadFile(sPath, sFilePath);

                            // A file is counted only when some file in the folder starts with the
                            // listed name afterwards; CheckIfFileDownloaded holds the prefix rule.
                            if (CheckIfFileDownloaded(rgDownloadFile.GetValue(i).ToString()))
                            {
                                // Log success
                                WriteActivityFile("File '" + rgDownloadFile.GetValue(i) + "' downloaded");
                                iFilesDownloaded++;
                                System.Threading.Thread.Sleep(1000);
                            }
                            WriteCaptureFile(iFilesDownloaded + " Files have now been downloaded", 0);
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    i++;
                }
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Could not download file", ex);
                return false;
            }

            // Log no files downloaded
            if (iFilesDownloaded == 0)
            {
                // No downloads is reported as an activity but still returns true; false is kept
                // for exceptions.
                WriteActivityFile("No files matching criteria available for download");
                System.Threading.Thread.Sleep(2000);
            }
            WriteCaptureFile("File download process completed, " + iFilesDownloaded + " files have been downloaded", 0);

            return true;
        }

        /*************************************************************/
        // Downloads all the files found and confirms successful     //
        // Uses post back link and automation method                 //
        /*************************************************************/
        public bool DownloadFilesViaAutomation()
        {
            // Local Variables
            int i = 0;
            string sPath;
            string sDownloadSubmitterId;
            string sLinkUrl;
            string[] rgDownloadFile = new string[500];
            string[] rgDownloadLink = new string[500];

            // Enumerate all files in the download directory
            DirectoryInfo di = new DirectoryInfo(webScript.DownloadDirectory);
            // Setup, listing, filtering and clean-up follow the same order as
            // DownloadFilesViaWebClient, so only files present at the start are deleted and
            // iFilesDownloaded restarts at zero.
            FileInfo[] rgFiles = di.GetFiles("*");
            iFilesDownloaded = 0;

            try
            {
                WriteActivityFile("Searching for files available for downloading");
                WriteCaptureFile("Searching for files available for downloading", 0);

                // Select the submitter name entry from the drop down box
                sDownloadSubmitterId = sSubmitterId;
                WriteCaptureFile("Setting folder drop down option '" + webScript.DownloadFolderDropDown + "' to '" + sDownloadSubmitterId + "'", 0);
                if (ieDriver.SetDropBoxSelectedValue(webScript.DownloadFolderDropDown, sDownloadSubmitterId, true))
                {
                    System.Threading.Thread.Sleep(1000);

                    // Execute javascript to post back the selected folder
                    WriteCaptureFile("Executing JavaScript call '" + webScript.PostBackJavaScriptCall + "' to post available files", 0);
                    ieDriver.ExecuteJavaScript(webScript.PostBackJavaScriptCall, true);
                    System.Threading.Thread.Sleep(1000);
                }

                WriteCaptureFile("Creating a list of files names to download", 0);
                // Transmit mode 4 uses GetFileNamesAndLinksWithoutFilter with the extra argument
                // "btnDelete"; every other mode uses the filtered listing.
                if (sTransmitMode.Equals("4"))
                {
                    ieDriver.GetFileNamesAndLinksWithoutFilter(rgDownloadFile, rgDownloadLink, sDownloadTypeList, "btnDelete");
                }
                else
                {
                    ieDriver.GetFileNamesAndLinks(rgDownloadFile, rgDownloadLink, sDownloadTypeList);
                }
                SkipNonPlainFileNames(rgDownloadFile, rgDownloadLink);
                System.Threading.Thread.Sleep(1000);
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Could not search for available files", ex);
                return false;
            }
            
            try
            {
                // Clear out previously downloaded files
                WriteCaptureFile("Emptying download directory of old files", 0);
                foreach (FileInfo fi in rgFiles)
                {
                    fi.Delete();
                }
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Could not delete previously downloaded files", ex);
                return false;
            }
            
            try
            {
                WriteCaptureFile("Begin looping through file name links for downloading", 0);
                foreach (string sval in rgDownloadLink)
                {
                    if (sval != null)
                    {
                        if (sval.Length > 0)
                        {
                            // Reset
                            bFileDownloadDialog = false;
                            // Flags left from a previous file are cleared, so WaitForFileDownload
                            // reacts only to dialogs raised for this one.
                            bSaveFileAsDialog = false;
                            bDownloadCompleteDialog = false;
                            
                            // Obtain file path
                            WriteCaptureFile("Trying to determine file path from link", 0);

                            // Remove prefix
                            WriteCaptureFile("Remove prefix from '" + sval + "'", 0);
                            sLinkUrl = sval.Remove(0, sval.IndexOf("\"") + 1);

                            // Remove suffix
                            WriteCaptureFile("Remove suffix from '" + sLinkUrl + "'", 0);
                            sLinkUrl = sLinkUrl.Substring(0, sLinkUrl.IndexOf("\""));
                            WriteCaptureFile("File Path is '" + sLinkUrl + "'", 0);
	                        
                            // Log activity
                            WriteActivityFile("Attempting to download file '" + rgDownloadFile.GetValue(i) + "'");
                            WriteCaptureFile("Need to access new URL to obtain file '" + rgDownloadFile.GetValue(i) + "'", 0);
                            
                            // Define download from server path
                            if (sRunMode.Equals("0"))
                            {
                                sPath = webScript.ProductionUrl + webScript.DownloadServerFilePath + sLinkUrl;
                            }
                            else
                            {
                                sPath = webScript.TestingUrl + webScript.DownloadServerFilePath + sLinkUrl;
                            }

                            // Find existing location
                            string sOldUrl = ieDriver.GetLocationUrl();
                            // URL and title before navigation are the baseline for choosing which
                            // of the three handling paths applies after the link is opened.
                            string sOldTitle = ieDriver.GetLocationName();
                            WriteCaptureFile("Original URL before file download navigation is '" + sOldUrl + "'", 0);
                            WriteCaptureFile("Original title before file download navigation is '" + sOldTitle + "'", 0);

                            // Attempt to go to the file path
                            WriteCaptureFile("Attempting to go to '" + sPath + "'", 0);
                            // This overload is called without the wait flag, and
                            // CheckAndWaitForPageRefresh is then given 5 as its limit before the
                            // new location is read.
                            ieDriver.NavigateToUrl(sPath);
                            System.Threading.Thread.Sleep(1000);

                            // Wait for possible refresh or move
                            ieDriver.CheckAndWaitForPageRefresh(5);
                            System.Threading.Thread.Sleep(1000);
                            
                            // Find new location
                            string sNewUrl = ieDriver.GetLocationUrl();
                            string sNewTitle = ieDriver.GetLocationName();
                            WriteCaptureFile("Current URL after file download navigation is '" + sNewUrl + "'", 0);
                            WriteCaptureFile("Current title after file download navigation is '" + sNewTitle + "'", 0);

                            // Try snoozing 5 more seconds in case we downloaded a file right-away
                            if (sNewTitle.Equals(sNewUrl))
                            {
                                // When the title equals the URL, the page has shown no document
                                // title of its own. Five more seconds are allowed and both values
                                // are read again before a path is chosen.
                                System.Threading.Thread.Sleep(5000);

                                sNewUrl = ieDriver.GetLocationUrl();
                                sNewTitle = ieDriver.GetLocationName();
                                WriteCaptureFile("Current URL after file download navigation is '" + sNewUrl + "'", 0);
                                WriteCaptureFile("Current title after file download navigation is '" + sNewTitle + "'", 0);
                            }
                            
                            // Check if automation type dialog was produced
                            if (sNewTitle.Equals(sOldTitle))
                            {
                                // An unchanged title means the browser stayed on the listing page,
                                // so the file is expected through the save dialogs.
                                // WaitForFileDownload both waits and raises iFilesDownloaded from
                                // the folder's file count, which is why this branch does not
                                // increment it.
                                WriteCaptureFile("Attempting download by dialog automation process", 0);

                                // Wait for the download to complete with alert box automation
                                WaitForFileDownload();

                                if (CheckIfFileDownloaded(rgDownloadFile.GetValue(i).ToString()))
                                {
                                    // Log success
                                    WriteActivityFile("File '" + rgDownloadFile.GetValue(i) + "' downloaded");
                                    System.Threading.Thread.Sleep(1000);
                                }
                            }
                            else if (sLinkUrl.EndsWith(".html") || sLinkUrl.EndsWith(".HTML"))
                            {
                                // An .html or .HTML link is saved from the displayed document
                                // under the listed name, then the browser goes back to the
                                // listing. This branch counts the file whether or not
                                // CheckIfFileDownloaded found it.
                                WriteCaptureFile("Attempting download by create file from HTML document", 0);

                                string sWriteFile = webScript.DownloadDirectory + rgDownloadFile.GetValue(i);
                                ieDriver.CreateHtmlFileFromDocument(sWriteFile);
                                System.Threading.Thread.Sleep(1000);

                                if (CheckIfFileDownloaded(rgDownloadFile.GetValue(i).ToString()))
                                {
                                    // Log success
                                    WriteActivityFile("File '" + rgDownloadFile.GetValue(i) + "' downloaded");
                                }

                                // Return to previous page
                                ieDriver.GoBack(true);
                                System.Threading.Thread.Sleep(1000);

                                iFilesDownloaded++;
                            }
                            else if ( sNewTitle.EndsWith( sLinkUrl ) )
                            {
                                // A title ending with the link path marks a plain document shown
                                // in the browser. Its text is saved with .txt appended unless the
                                // name already ends in .txt, so a.997 is written as a.997.txt,
                                // which CheckIfFileDownloaded still matches by prefix.
                                WriteCaptureFile("Attempting download by create file from Text document", 0);

                                string sWriteFile = webScript.DownloadDirectory + rgDownloadFile.GetValue(i);
                                if (sWriteFile.EndsWith(".txt") == false)
                                {
                                    sWriteFile = sWriteFile + ".txt";
                                }

                                ieDriver.CreateTextFileFromDocument(sWriteFile);
                                System.Threading.Thread.Sleep(1000);

                                if (CheckIfFileDownloaded(rgDownloadFile.GetValue(i).ToString()))
                                {
                                    // Log success
                                    WriteActivityFile("File '" + rgDownloadFile.GetValue(i) + "' downloaded");
                                }

                                // Return to previous page
                                ieDriver.GoBack(true);
                                System.Threading.Thread.Sleep(1000);

                                iFilesDownloaded++;
                            }

                            // When none of the three conditions holds, nothing is saved or counted
                            // and the browser is not sent back, so the next link is opened from
                            // the current page.
                            WriteCaptureFile(iFilesDownloaded + " Files have now been downloaded", 0);
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    i++;
                }
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Could not download file", ex);
                return false;
            }

            // Log no files downloaded
            if (iFilesDownloaded == 0)
            {
                WriteActivityFile("No files available for download");
                System.Threading.Thread.Sleep(2000);
            }
            WriteCaptureFile("File download process completed, " + iFilesDownloaded + " files have been downloaded", 0);

            return true;
        }

        /*************************************************************/
        // Downloads ECS Report Files and confirms successful        //
        /*************************************************************/
        public bool DownloadEcsReportFiles()
        {
            // Local Variables
            int i = 0;
            string sPath;
            string sDownloadSubmitterId;
            string sLinkUrl;
            string[] rgDownloadFile = new string[500];
            string[] rgDownloadLink = new string[500];

            // Enumerate all files in the download directory
            DirectoryInfo di = new DirectoryInfo(webScript.DownloadDirectory);
            // Setup, listing, filtering and clean-up match DownloadFilesViaAutomation, except that
            // the filtered listing is always used here.
            FileInfo[] rgFiles = di.GetFiles("*");
            iFilesDownloaded = 0;

            try
            {
                WriteActivityFile("Searching for report files available for downloading");
                WriteCaptureFile("Searching for report files available for downloading", 0);

                // Select the submitter name entry from the drop down box
                sDownloadSubmitterId = sSubmitterId;
                WriteCaptureFile("Setting folder drop down option '" + webScript.DownloadFolderDropDown + "' to '" + sDownloadSubmitterId + "'", 0);
                if (ieDriver.SetDropBoxSelectedValue(webScript.DownloadFolderDropDown, sDownloadSubmitterId, true))
                {
                    System.Threading.Thread.Sleep(1000);

                    // Execute javascript to post back the selected folder
                    WriteCaptureFile("Executing JavaScript call '" + webScript.PostBackJavaScriptCall + "' to post available files", 0);
                    ieDriver.ExecuteJavaScript(webScript.PostBackJavaScriptCall, true);
                    System.Threading.Thread.Sleep(1000);
                }

                WriteCaptureFile("Creating a list of files names to download", 0);
                ieDriver.GetFileNamesAndLinks(rgDownloadFile, rgDownloadLink, sDownloadTypeList);
                SkipNonPlainFileNames(rgDownloadFile, rgDownloadLink);
                System.Threading.Thread.Sleep(1000);
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Could not search for available report files", ex);
                return false;
            }

            try
            {
                // Clear out previously downloaded files
                WriteCaptureFile("Emptying download directory of old files", 0);
                foreach (FileInfo fi in rgFiles)
                {
                    fi.Delete();
                }
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Could not delete previously downloaded files", ex);
                return false;
            }

            try
            {
                WriteCaptureFile("Begin looping through file name links for downloading", 0);
                foreach (string sval in rgDownloadLink)
                {
                    if (sval != null)
                    {
                        if (sval.Length > 0)
                        {
                            // Reset
                            bFileDownloadDialog = false;
                            // Cleared per file so that dialog flags from the previous file cannot
                            // extend WaitForFileDownload's wait for this one.
                            bSaveFileAsDialog = false;
                            bDownloadCompleteDialog = false;

                            // Obtain file path
                            WriteCaptureFile("Trying to determine file path from link", 0);

                            // Remove prefix
                            WriteCaptureFile("Remove prefix from '" + sval + "'", 0);
                            sLinkUrl = sval.Remove(0, sval.IndexOf("\"") + 1);

                            // Remove suffix
                            WriteCaptureFile("Remove suffix from '" + sLinkUrl + "'", 0);
                            sLinkUrl = sLinkUrl.Substring(0, sLinkUrl.IndexOf("\""));
                            WriteCaptureFile("File Path is '" + sLinkUrl + "'", 0);

                            // Log activity
                            WriteActivityFile("Attempting to download file '" + rgDownloadFile.GetValue(i) + "'");
                            WriteCaptureFile("Need to access new URL to obtain report '" + rgDownloadFile.GetValue(i) + "'", 0);

                            // Define download from server path
                            if (sRunMode.Equals("0"))
                            {
                                sPath = webScript.ProductionUrl + webScript.DownloadServerFilePath + sLinkUrl;
                            }
                            else
                            {
                                sPath = webScript.TestingUrl + webScript.DownloadServerFilePath + sLinkUrl;
                            }
                            
                            // Only reliable way to get the txt files is by automation of the dialog
                            if (osControl.bOsIsXp == true &&
                                (sLinkUrl.EndsWith(".997") || sLinkUrl.EndsWith(".TA1") ||
                                 sLinkUrl.EndsWith(".LVL") || sLinkUrl.EndsWith(".ACK") || sLinkUrl.EndsWith(".ERR")))
                            {
                                // Attempt to go to the file path
                                WriteCaptureFile("Attempting to go to '" + sPath + "'", 0);
                                // On XP, links ending in one of the five listed suffixes are
                                // opened without the wait flag and handed to WaitForFileDownload
                                // for the save dialogs. EndsWith is case-sensitive here, so a
                                // lower-case .ack takes the text path instead.
                                ieDriver.NavigateToUrl(sPath, false);
                                System.Threading.Thread.Sleep(1000);

                                WriteCaptureFile("Attempting download by dialog automation process", 0);

                                // Wait for the download to complete with alert box automation
                                WaitForFileDownload();

                                if (CheckIfFileDownloaded(rgDownloadFile.GetValue(i).ToString()))
                                {
                                    // Log success
                                    WriteActivityFile("File '" + rgDownloadFile.GetValue(i) + "' downloaded");
                                    System.Threading.Thread.Sleep(1000);
                                }
                            }
                            else if (sLinkUrl.EndsWith(".html") || sLinkUrl.EndsWith(".HTML"))
                            {
                                // Attempt to go to the file path
                                WriteCaptureFile("Attempting to go to '" + sPath + "'", 0);
                                // HTML reports are opened with the page-load wait before the
                                // document is written out, then the browser returns to the
                                // listing.
                                ieDriver.NavigateToUrl(sPath, true);
                                System.Threading.Thread.Sleep(1000);

                                WriteCaptureFile("Attempting download by create file from HTML document", 0);

                                string sWriteFile = webScript.DownloadDirectory + rgDownloadFile.GetValue(i);
                                ieDriver.CreateHtmlFileFromDocument(sWriteFile);
                                System.Threading.Thread.Sleep(1000);

                                if (CheckIfFileDownloaded(rgDownloadFile.GetValue(i).ToString()))
                                {
                                    // Log success
                                    WriteActivityFile("File '" + rgDownloadFile.GetValue(i) + "' downloaded");
                                }

                                // Return to previous page
                                ieDriver.GoBack(true);
                                System.Threading.Thread.Sleep(1000);

                                iFilesDownloaded++;
                            }
                            else
                            {
                                // Attempt to go to the file path
                                WriteCaptureFile("Attempting to go to '" + sPath + "'", 0);
                                // Every other link, including the five suffixes on systems other
                                // than XP, is opened as a page and saved as text, with .txt added
                                // when missing.
                                ieDriver.NavigateToUrl(sPath, true);
                                System.Threading.Thread.Sleep(1000);

                                WriteCaptureFile("Attempting download by create file from Text document", 0);

                                string sWriteFile = webScript.DownloadDirectory + rgDownloadFile.GetValue(i);
                                if (sWriteFile.EndsWith(".txt") == false)
                                {
                                    sWriteFile = sWriteFile + ".txt";
                                }

                                ieDriver.CreateTextFileFromDocument(sWriteFile);
                                System.Threading.Thread.Sleep(1000);

                                if (CheckIfFileDownloaded(rgDownloadFile.GetValue(i).ToString()))
                                {
                                    // Log success
                                    WriteActivityFile("File '" + rgDownloadFile.GetValue(i) + "' downloaded");
                                }

                                // Return to previous page
                                ieDriver.GoBack(true);
                                System.Threading.Thread.Sleep(1000);

                                // Both page-saving branches count the file without checking the
                                // result; the dialog branch leaves counting to
                                // WaitForFileDownload.
                                iFilesDownloaded++;
                            }

                            WriteCaptureFile(iFilesDownloaded + " Files have now been downloaded", 0);
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    i++;
                }
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Could not download file", ex);
                return false;
            }

            // Log no files downloaded
            if (iFilesDownloaded == 0)
            {
                WriteActivityFile("No report files available for download");
                System.Threading.Thread.Sleep(2000);
            }
            WriteCaptureFile("Report file download process completed, " + iFilesDownloaded + " files have been downloaded", 0);

            return true;
        }

        /*************************************************************/
        // Downloads Remittance files and confirms successful        //
        /*************************************************************/
        public bool DownloadRemittanceFiles()
        {
            // Local Variables
            int i = 0;
            string sPath;
            string sDownloadSubmitterId;
            string sLinkUrl;
            string[] rgDownloadFile = new string[500];
            string[] rgDownloadLink = new string[500];

            // Enumerate all files in the download directory
            DirectoryInfo di = new DirectoryInfo(webScript.DownloadDirectory);
            FileInfo[] rgFiles = di.GetFiles("*");
            iFilesDownloaded = 0;

            try
            {
                WriteActivityFile("Searching for remittance files available for downloading");
                WriteCaptureFile("Searching for remittance files available for downloading", 0);

                // Select the submitter name entry from the drop down box
                sDownloadSubmitterId = sSubmitterId;
                WriteCaptureFile("Setting folder drop down option '" + webScript.DownloadFolderDropDown + "' to '" + sDownloadSubmitterId + "'", 0);
                if (ieDriver.SetDropBoxSelectedValue(webScript.DownloadFolderDropDown, sDownloadSubmitterId, true))
                {
                    System.Threading.Thread.Sleep(1000);

                    // Execute javascript to post back the selected folder
                    WriteCaptureFile("Executing JavaScript call '" + webScript.PostBackJavaScriptCall + "' to post available files", 0);
                    ieDriver.ExecuteJavaScript(webScript.PostBackJavaScriptCall, true);
                    System.Threading.Thread.Sleep(1000);
                }

                WriteCaptureFile("Creating a list of files names to download", 0);
                // Always uses the filtered listing; under transmit mode 4 the filter holds the
                // five remittance entries set by the constructor.
                ieDriver.GetFileNamesAndLinks(rgDownloadFile, rgDownloadLink, sDownloadTypeList );
                SkipNonPlainFileNames(rgDownloadFile, rgDownloadLink);
                System.Threading.Thread.Sleep(1000);
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Could not search for available remittance files", ex);
                return false;
            }

            try
            {
                // Clear out previously downloaded files
                WriteCaptureFile("Emptying download directory of old files", 0);
                foreach (FileInfo fi in rgFiles)
                {
                    fi.Delete();
                }
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Could not delete previously downloaded files", ex);
                return false;
            }

            try
            {
                WriteCaptureFile("Begin looping through file name links for downloading", 0);
                foreach (string sval in rgDownloadLink)
                {
                    if (sval != null)
                    {
                        if (sval.Length > 0)
                        {
                            // Reset
                            bFileDownloadDialog = false;
                            bSaveFileAsDialog = false;
                            bDownloadCompleteDialog = false;

                            // Obtain file path
                            WriteCaptureFile("Trying to determine file path from link", 0);

                            // Remove prefix
                            WriteCaptureFile("Remove prefix from '" + sval + "'", 0);
                            sLinkUrl = sval.Remove(0, sval.IndexOf("\"") + 1);

                            // Remove suffix
                            WriteCaptureFile("Remove suffix from '" + sLinkUrl + "'", 0);
                            sLinkUrl = sLinkUrl.Substring(0, sLinkUrl.IndexOf("\""));
                            WriteCaptureFile("File Path is '" + sLinkUrl + "'", 0);
                
                            // Log activity
                            WriteActivityFile("Attempting to download file '" + rgDownloadFile.GetValue(i) + "'");
                            WriteCaptureFile("Need to access new URL to obtain report '" + rgDownloadFile.GetValue(i) + "'", 0);
                            
                            // Define download from server path
                            if (sRunMode.Equals("0"))
                            {
                                sPath = webScript.ProductionUrl + webScript.DownloadServerFilePath + sLinkUrl;
                            }
                            else
                            {
                                sPath = webScript.TestingUrl + webScript.DownloadServerFilePath + sLinkUrl;
                            }

                            // Only reliable way to get the txt files is by automation of the dialog
                            if (osControl.bOsIsXp == true &&
                                (sLinkUrl.IndexOf(".835") > 0 ||
                                 sLinkUrl.IndexOf(".rem") > 0))
                            {
                                // Attempt to go to the file path
                                WriteCaptureFile("Attempting to go to '" + sPath + "'", 0);
                                // On XP, a link containing .835 or .rem after its first character
                                // goes through the dialog path. IndexOf > 0 rejects a match at
                                // position 0, and unlike the report method the text may appear
                                // anywhere in the link, not only at its end.
                                ieDriver.NavigateToUrl(sPath, false);
                                System.Threading.Thread.Sleep(1000);

                                WriteCaptureFile("Attempting download by dialog automation process", 0);

                                // Wait for the download to complete with alert box automation
                                WaitForFileDownload();

                                if (CheckIfFileDownloaded(rgDownloadFile.GetValue(i).ToString()))
                                {
                                    // Log success
                                    WriteActivityFile("File '" + rgDownloadFile.GetValue(i) + "' downloaded");
                                    System.Threading.Thread.Sleep(1000);
                                }
                            }
                            else
                            {
                                // Attempt to go to the file path
                                WriteCaptureFile("Attempting to go to '" + sPath + "'", 0);
                                ieDriver.NavigateToUrl(sPath, true);
                                System.Threading.Thread.Sleep(1000);

                                WriteCaptureFile("Attempting download by create file from HTML document", 0);
                                // .txt is always appended here, even to names already ending in
                                // .txt: ABC.835 becomes ABC.835.txt and r.txt becomes r.txt.txt.
                                string sWriteFile = webScript.DownloadDirectory + rgDownloadFile.GetValue(i) + ".txt";
                                ieDriver.CreateTextFileFromDocument(sWriteFile);
                                System.Threading.Thread.Sleep(1000);

                                if (CheckIfFileDownloaded(rgDownloadFile.GetValue(i).ToString()))
                                {
                                    // Log success
                                    WriteActivityFile("File '" + rgDownloadFile.GetValue(i) + "' downloaded");
                                }

                                // Return to previous page
                                ieDriver.GoBack(true);
                                System.Threading.Thread.Sleep(1000);

                                // The text branch counts the file whether or not the check above
                                // found it.
                                iFilesDownloaded++;
                            }

                            WriteCaptureFile(iFilesDownloaded + " Files have now been downloaded", 0);
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    i++;
                }
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Could not download file", ex);
                return false;
            }

            // Log no files downloaded
            if (iFilesDownloaded == 0)
            {
                WriteActivityFile("No remittance files available for download");
                System.Threading.Thread.Sleep(2000);
            }

            WriteCaptureFile("Remittance file download process completed, " + iFilesDownloaded + " files have been downloaded", 0);

            return true;
        }

        /*************************************************************/
        // Downloads all the files found and confirms successful     //
        // Uses post back link and dialog automation method          //
        /*************************************************************/
        public bool DownloadReportFilesAlternate()
        {
            // Local Variables
            int i = 0;
            // Builds no URL: each listed link value is passed to ClickLink as the link to click,
            // and the browser's download dialogs are left to the pop-up callback. It does not call
            // SkipNonPlainFileNames, so every non-empty link is tried.
            string sDownloadSubmitterId;
            string[] rgDownloadFile = new string[500];
            string[] rgDownloadLink = new string[500];

            // Enumerate all files in the download directory
            DirectoryInfo di = new DirectoryInfo(webScript.DownloadDirectory);
            FileInfo[] rgFiles = di.GetFiles("*");
            iFilesDownloaded = 0;

            try
            {
                WriteActivityFile("Searching for report files available for downloading");
                WriteCaptureFile("Searching for report files available for downloading", 0);

                // Select the submitter name entry from the drop down box
                sDownloadSubmitterId = sSubmitterId;
                WriteCaptureFile("Setting folder drop down option '" + webScript.DownloadFolderDropDown + "' to '" + sDownloadSubmitterId + "'", 0);
                if (ieDriver.SetDropBoxSelectedValue(webScript.DownloadFolderDropDown, sDownloadSubmitterId, true))
                {
                    System.Threading.Thread.Sleep(1000);

                    // Execute javascript to post back the selected folder
                    WriteCaptureFile("Executing JavaScript call '" + webScript.PostBackJavaScriptCall + "' to post available files", 0);
                    ieDriver.ExecuteJavaScript(webScript.PostBackJavaScriptCall, true);
                    System.Threading.Thread.Sleep(1000);
                }

                WriteCaptureFile("Creating a list of files names to download", 0);
                ieDriver.GetFileNamesAndLinks(rgDownloadFile, rgDownloadLink, sDownloadTypeList);
                System.Threading.Thread.Sleep(1000);
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Could not search for available report files", ex);
                return false;
            }

            try
            {
                // Clear out previously downloaded files
                WriteCaptureFile("Emptying download directory of previously downloaded files", 0);
                foreach (FileInfo fi in rgFiles)
                {
                    fi.Delete();
                }
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Could not delete old report files", ex);
                return false;
            }

            try
            {
                WriteCaptureFile("Begin looping through file name links for downloading", 0);
                foreach (string sval in rgDownloadLink)
                {
                    if (sval != null)
                    {
                        if (sval.Length > 0)
                        {
                            // Reset
                            bFileDownloadDialog = false;
                            // Cleared per file so WaitForFileDownload responds only to dialogs
                            // raised by this click.
                            bSaveFileAsDialog = false;
                            bDownloadCompleteDialog = false;
                            
                            // Log activity
                            WriteActivityFile("Attempting to download file '" + rgDownloadFile.GetValue(i) + "'");
                            WriteCaptureFile("Clicking link '" + sval + "' to download file", 0);

                            // Click the link
                            if (ieDriver.ClickLink(sval, true))
                            {
                                // Wait for the download to complete with alert box automation
                                WaitForFileDownload();

                                // Log success
                                WriteCaptureFile(iFilesDownloaded + " Files have now been downloaded", 0);
                                // The activity log reports the file as downloaded after any
                                // successful click, whether WaitForFileDownload saw the file
                                // appear or timed out. iFilesDownloaded changes only inside
                                // WaitForFileDownload.
                                WriteActivityFile("File '" + rgDownloadFile.GetValue(i) + "' downloaded");
                                System.Threading.Thread.Sleep(1000);
                            }
                            else
                            {
                                // A link that cannot be clicked is logged and skipped; i still
                                // advances, so later names stay aligned with their links.
                                WriteCaptureFile("Could not click link for download file '" + rgDownloadFile.GetValue(i) + "'", 0);
                            }
                        }
                    }
                    i++;
                }
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Could not download file", ex);
                return false;
            }

            // Wait for any possible left over dialogs
            System.Threading.Thread.Sleep(2000);
            
            // Log no files downloaded
            if (iFilesDownloaded == 0)
            {
                WriteActivityFile("No report files available for download");
                System.Threading.Thread.Sleep(2000);
            }
            WriteCaptureFile("Report file download process completed, " + iFilesDownloaded + " files have been downloaded", 0);
            
            return true;
        }

        /*************************************************************/
        // Downloads Remittance files and confirms successful        //
        // Uses exact file names and creates text files from pages   //
        /*************************************************************/
        public bool DownloadRemittanceFilesAlternate()
        {
            // Local Variables
            string sPath;
            // Works from exact file names only. Each name is appended to the submitter's server
            // folder, opened, and its displayed text saved as the name plus .txt; then the browser
            // goes back.
            string sDownloadSubmitterId;
            string[] rgDownloadFile = new string[500];

            // Enumerate all files in the download directory
            DirectoryInfo di = new DirectoryInfo(webScript.DownloadDirectory);
            FileInfo[] rgFiles = di.GetFiles("*");
            iFilesDownloaded = 0;

            try
            {
                WriteActivityFile("Searching for remittance files available for downloading");
                WriteCaptureFile("Entering remittance files download process", 0);

                // Select the submitter name entry from the drop down box
                sDownloadSubmitterId = sSubmitterId;
                WriteCaptureFile("Setting folder drop down option '" + webScript.DownloadFolderDropDown + "' to '" + sDownloadSubmitterId + "'", 0);
                if (ieDriver.SetDropBoxSelectedValue(webScript.DownloadFolderDropDown, sDownloadSubmitterId, true))
                {
                    System.Threading.Thread.Sleep(1000);

                    // Execute javascript to post back the selected folder
                    WriteCaptureFile("Executing JavaScript call '" + webScript.PostBackJavaScriptCall + "' to post available files", 0);
                    ieDriver.ExecuteJavaScript(webScript.PostBackJavaScriptCall, true);
                    System.Threading.Thread.Sleep(1000);
                }

                WriteCaptureFile("Creating a list of files names to download", 0);
                ieDriver.GetExactFileNames(rgDownloadFile, sDownloadTypeList);
                // The name array is passed as both arguments, so an unusable name nulls its own
                // slot and the loop below skips it. The name is read before the slot is cleared,
                // so the test still sees it.
                SkipNonPlainFileNames(rgDownloadFile, rgDownloadFile);
                System.Threading.Thread.Sleep(1000);
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Could not search for available remittance files", ex);
                return false;
            }

            try
            {
                // Clear out previously downloaded files
                WriteCaptureFile("Emptying download directory of old files", 0);
                foreach (FileInfo fi in rgFiles)
                {
                    fi.Delete();
                }
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Could not delete old report files", ex);
                return false;
            }

            foreach (string sval in rgDownloadFile)
            {
                // This log line is inside the loop and is written once for each of the 500 slots,
                // empty ones included.
                WriteCaptureFile("Begin looping through file name links for downloading", 0);
                if (sval != null)
                {
                    if (sval.Length > 0)
                    {
                        // Each file has its own try, but the catch returns false, so one failure
                        // abandons the rest of the list.
                        try
                        {
                            // Log activity
                            WriteActivityFile("Attempting to download file '" + sval + "'");
                            WriteCaptureFile("Need to access new URL to obtain report '" + sval + "'", 0);
                            
                            // Define download from server path
                            if (sRunMode.Equals("0"))
                            {
                                // The path joins the submitter ID and the name with a backslash,
                                // for example base plus download path plus 12345\ABC.835.
                                sPath = webScript.ProductionUrl + webScript.DownloadServerFilePath + sDownloadSubmitterId + "\\" + sval;
                            }
                            else
                            {
                                sPath = webScript.TestingUrl + webScript.DownloadServerFilePath + sDownloadSubmitterId + "\\" + sval;
                            }

                            // Attempt to go to the file path
                            WriteCaptureFile("Attempting to go to '" + sPath + "'", 0);
                            // Opened without the page-load wait; only a one-second pause comes
                            // before the document text is saved.
                            ieDriver.NavigateToUrl(sPath, false);
                            System.Threading.Thread.Sleep(1000);

                            ieDriver.CreateTextFileFromDocument(webScript.DownloadDirectory + sval + ".txt");
                            
                            // Return to previous page
                            ieDriver.GoBack(true);
                            
                            // The count rises after every pass that throws no exception, without
                            // checking the saved file.
                            iFilesDownloaded++;
                            WriteActivityFile("File '" + sval + "' downloaded");
                            WriteCaptureFile(iFilesDownloaded + " Files have now been downloaded", 0);
                        }
                        catch (System.Exception ex)
                        {
                            WriteExceptionError("Could not download file", ex);
                            return false;
                        }
                    }
                }
            }

            // Wait for any possible left over dialogs
            System.Threading.Thread.Sleep(2000);

            // Log no files downloaded
            if (iFilesDownloaded == 0)
            {
                WriteActivityFile("No remittance files available for download");
                System.Threading.Thread.Sleep(2000);
            }
            WriteCaptureFile("Report file download process completed, " + iFilesDownloaded + " files have been downloaded", 0);

            return true;
        }

        /*************************************************************/
        // Loop until file is downloaded                             //
        /*************************************************************/
        public bool WaitForFileDownload()
        {
            // Polls the download folder once a second for up to 20 polls, waiting for its file
            // count to reach iFilesDownloaded + 1. This depends on the calling download method
            // having emptied the folder first, so that each finished download adds one file to the
            // count.
            int i = 0;
            
            WriteCaptureFile("Waiting for file download of file #" + (iFilesDownloaded + 1), 0);
            WriteCaptureFile("Waiting for file download dialog", 0);
            DirectoryInfo di = new DirectoryInfo(webScript.DownloadDirectory);
            // This first listing is only logged; the loop reads the folder again on every poll.
            FileInfo[] rgFiles = di.GetFiles("*");
            WriteCaptureFile("Files in download directory: " + rgFiles.Length , 0);
            
            for (i = 0; i < 20; i++ )
            {
                System.Threading.Thread.Sleep(1000);
                di = new DirectoryInfo(webScript.DownloadDirectory);
                rgFiles = di.GetFiles("*");
                // Each dialog flag seen resets the poll counter to 0 and is cleared, so every
                // stage of the save sequence restarts the count. If the File Download dialog is
                // seen at poll 15, about 19 further polls follow before a timeout.
                if (bFileDownloadDialog == true)
                {
                    i = 0;
                    WriteCaptureFile("File Download dialog seen, waiting for Save As dialog", 0);
                    bFileDownloadDialog = false;
                }
                if (bSaveFileAsDialog == true)
                {
                    i = 0;
                    WriteCaptureFile("Save As dialog seen, waiting for Download Complete dialog", 0);
                    bSaveFileAsDialog = false;
                }
                if (bDownloadCompleteDialog == true)
                {
                    i = 0;
                    WriteCaptureFile("Download Complete dialog seen, waiting for new file", 0);
                    bDownloadCompleteDialog = false;
                }

                // Reaching the expected count stores the folder count and returns. After two
                // earlier downloads the loop waits for a third file and then records 3.
                if (rgFiles.Length == iFilesDownloaded + 1)
                {
                    iFilesDownloaded = rgFiles.Length;
                    WriteCaptureFile("File #" + iFilesDownloaded + " downloaded", 0);
                    return true;
                }
                else if (rgFiles.Length > iFilesDownloaded + 1)
                {
                    // More files than expected also ends the wait, and the counter jumps to the
                    // folder count: with 2 recorded and 4 files present, it becomes 4.
                    WriteCaptureFile("File count overrun, download count: " + iFilesDownloaded + ", Files in directory: " + rgFiles.Length + "", 0);
                    iFilesDownloaded = rgFiles.Length;
                    return true;
                }
            }

            // A timeout leaves iFilesDownloaded unchanged and still returns true, so the return
            // value is true on every path; the callers rely on the counter or
            // CheckIfFileDownloaded instead.
            WriteCaptureFile("Time out waiting for download process", 0);
            return true;
        }
        /*************************************************************/
        // Check Download file                                       //
        /*************************************************************/
        public bool CheckIfFileDownloaded(string sFileName)
        {
            // Matches by prefix against every file in the download folder: a.997 is found as a.997
            // or a.997.txt, and also as any other file whose name merely begins with those
            // characters. StartsWith here is case-sensitive and uses the current culture.
            DirectoryInfo di = new DirectoryInfo(webScript.DownloadDirectory);
            foreach (FileInfo fi in di.GetFiles("*"))
            {
                if (fi.Name.StartsWith(sFileName))
                {
                    return true;
                }
            }

            return false;
        }

        /*************************************************************/
        // Drop listed entries whose name is not a plain file name   //
        /*************************************************************/
        private void SkipNonPlainFileNames(string[] rgDownloadFile, string[] rgEntries)
        {
            // Walks the shorter of the two arrays. For each slot whose entry is not null, it nulls
            // the entry when the name contains a character from Path.GetInvalidFileNameChars or is
            // exactly . or .., so names such as ..\x.997 or a/b.997 never become local paths. A
            // null name is treated as empty and its entry is kept.
            for (int k = 0; k < rgDownloadFile.Length && k < rgEntries.Length; k++)
            {
                string sName = rgDownloadFile[k] ?? "";
                if (rgEntries[k] != null &&
                    (sName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || sName == "." || sName == ".."))
                {
                    WriteCaptureFile("Skipping file '" + sName + "', name is not a plain file name", 0);
                    rgEntries[k] = null;
                }
            }
        }

        /*************************************************************/
        // Delete Downloaded file from website                       //
        /*************************************************************/
        public bool DeleteFileFromWebsite(string sFileName)
        {
            DirectoryInfo di = new DirectoryInfo(webScript.DownloadDirectory);
            FileInfo[] rgFiles = di.GetFiles("*");

            // Check delete flag
            if (bRemoveDownloadedFiles == false)
            {
                // When deletion is switched off the method reports success without logging
                // anything.
                return true;
            }

            string sDeleteFile = sFileName;

            try
            {
                // Remove square brackets and numbers an earlier version of double check file names
                if (sDeleteFile.IndexOf("[") > 0 &&
                    sDeleteFile.IndexOf("]") > 0)
                {
                    WriteCaptureFile("Removing [#] from '" + sDeleteFile + "'", 0);
                    // A bracketed marker after the first character is cut by removing three
                    // characters from the '[': ABC[1].997 becomes ABC.997.
                    sDeleteFile = sDeleteFile.Remove(sDeleteFile.IndexOf("["), 3);
                }

                // Log activity
                WriteActivityFile("Deleting file '" + sDeleteFile + "' from website");
                WriteCaptureFile("Deleting file '" + sDeleteFile + "' from website", 0);
                System.Threading.Thread.Sleep(1000);

                // Delete specific file
                WriteCaptureFile("Clicking icon link to delete file '" + sDeleteFile + "'", 0);
                // Clicks the site's delete icon next to the named file without waiting for the
                // page. The return value reports whether ieDriver found and clicked it.
                if (ieDriver.ClickIconButtonLink(sDeleteFile, webScript.FileDeleteIconName, false))
                {
                    WriteCaptureFile("File has been deleted", 0);
                    System.Threading.Thread.Sleep(1000);

                    return true;
                }
                else
                {
                    WriteCaptureFile("File was not deleted", 0);

                    return false;
                }
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("Attempting to delete file '" + sDeleteFile + "'", ex);
                return false;
            }
        }

        /*************************************************************/
        // Prevent Re-download of downloaded file                    //
        /*************************************************************/
        public bool DeleteFilesFromWebsite()
        {
            // Check to see if should even delete items
            DirectoryInfo di = new DirectoryInfo(webScript.DownloadDirectory);
            // Works from the local download folder rather than the site listing: each local file's
            // name is used to find the matching delete icon on the site.
            FileInfo[] rgFiles = di.GetFiles("*");
            string sDeleteFile;

            // Check delete flag
            if (bRemoveDownloadedFiles == false)
            {
                return true;
            }

            // Check if any files have been downloaded
            if (iFilesDownloaded == 0)
            {
                // iFilesDownloaded from the last download pass is the gate, so a pass that counted
                // nothing skips deletion even when files remain in the folder.
                return true;
            }

            // Log activity
            WriteActivityFile("Deleting downloaded files from website");
            WriteCaptureFile("Entering website file deletion process", 0);

            try
            {
                // Loop while there are file
                foreach (FileInfo fi in rgFiles)
                {
                    bool bDeleted = false;

                    // Check to see if should even delete items
                    sDeleteFile = fi.Name;
                    System.Threading.Thread.Sleep(1000);

                    // Delete specific file
                    WriteCaptureFile("Clicking icon link to delete file '" + sDeleteFile + "'", 0);

                    if (ieDriver.ClickIconButtonLink(sDeleteFile, webScript.FileDeleteIconName, false))
                    {
                        System.Threading.Thread.Sleep(1000);
                        WriteCaptureFile("File has been deleted", 0);
                        bDeleted = true;
                    }

                    // Again without the .txt
                    else if (fi.Name.IndexOf(".txt") > 0)
                    {
                        // The second attempt strips the first .txt from the name, undoing the
                        // suffix the text-saving paths add, so ABC.835.txt becomes ABC.835. The
                        // IndexOf > 0 test skips a name that starts with .txt.
                        sDeleteFile = fi.Name.Remove(sDeleteFile.IndexOf(".txt"), 4);
                        System.Threading.Thread.Sleep(1000);

                        // Delete specific file
                        WriteCaptureFile("Second attempt: Clicking delete link after removing .txt '" + sDeleteFile + "'", 0);

                        if (ieDriver.ClickIconButtonLink(sDeleteFile, webScript.FileDeleteIconName, false))
                        {
                            System.Threading.Thread.Sleep(1000);
                            WriteCaptureFile("File has been deleted", 0);
                            bDeleted = true;
                        }

                    }

                    // A file that neither attempt removes is logged and the loop continues; only
                    // an exception stops the pass with false.
                    if (bDeleted == false)
                    {
                        WriteCaptureFile("File was not deleted", 0);
                    }
                }
            }
            catch (System.Exception ex)
            {
                WriteExceptionError("File deletion could not be completed", ex);
                return false;
            }

            // Pause a second to allow screen to settle
            System.Threading.Thread.Sleep(2000);
            
            WriteCaptureFile("File deletion process completed", 0);

            return true;
        }

        /*************************************************************/
        // Logs out of website                                //
        /*************************************************************/
        public void LogOffFromWebsite()
        {
            // Clicks a link found by the literal text logoff without waiting, with a pause before
            // and after. Failures are only logged, and the method returns nothing for the caller
            // to check.
            try
            {
                WriteActivityFile("Logging off from Claims Portal Website");
                WriteCaptureFile("Logging off from Claims Portal Website", 0);
                
                // Pause for screen to settle
                System.Threading.Thread.Sleep(1000);
                
                // Click on the logoff link
                ieDriver.ClickLink("logoff", false);

                // Pause for screen to settle
                System.Threading.Thread.Sleep(1000);
            }
            catch ( System.Exception ex )
            {
                WriteExceptionError("Could not click logoff link", ex);
            }
            
        }
        
        /*************************************************************/
        // Activity Polling Interval                                 //
        /*************************************************************/
        public int AnswerInterval
        {
            // Reading returns the stored field only. Setting also writes through to
            // AnswerTimer.Interval, so AnswerTimer has to exist before the setter is used.
            get 
            { 
                return iAnswerTimerInterval; 
            }
            set
            {
                iAnswerTimerInterval = value;
                AnswerTimer.Interval = iAnswerTimerInterval;
            }
        }
        
        /***********************/
        // Pop up window monitor  //
        /***********************/
        public void OnTimerAnswerPopup(Object oSource, ElapsedEventArgs argElapsedEvent)
        {
            // Disables the timer for the whole scan so no further Elapsed events are raised while
            // it runs, and enables it again at the end. On XP the Process-based scan is used until
            // bProcessClassDisabled is set; after that XP falls back to the snapshot scan that
            // other systems always use.
            DisableAnswerTimer();
            if (osControl.bOsIsXp == true && bProcessClassDisabled == true)
            {
                SearchForIeProcessOnVista();
            }
            else if (osControl.bOsIsXp == true && bProcessClassDisabled == false)
            {
                SearchForIeProcessOnXp();
            }
            else
            {
                SearchForIeProcessOnVista();
            }

            // The abort file is checked on every tick. When it exists, CheckForUserAbortOld ends
            // the process, so EnableAnswerTimer is reached only when no abort happened.
            CheckForUserAbortOld();
            EnableAnswerTimer();
        }

        /***********************/
        // Enable Answer Timer //
        /***********************/
        protected void EnableAnswerTimer()
        {
            // Setting Enabled starts or stops the raising of Elapsed events for AnswerTimer.
            AnswerTimer.Enabled = true;
        }

        /***********************/
        // Disable Answer Timer //
        /***********************/
        protected void DisableAnswerTimer()
        {
            AnswerTimer.Enabled = false;
        }
        /***********************/
        // Search For Iexplorer processes //
        /***********************/
        public void SearchForIeProcessOnVista()
        {
            // Takes one Toolhelp snapshot and, for each process entry named iexplore.exe (compared
            // case-insensitively), scans thread windows from that snapshot. The handle is closed
            // in finally on every path, including the early return when the first process entry
            // cannot be read.
            IntPtr hSnapshot = IntPtr.Zero;

            try
            {
                // Snapshot of the processes and their threads
                hSnapshot = NativeWin32.CreateToolhelp32Snapshot(6, 0);
                NativeWin32.PROCESSENTRY32 procEntry = new NativeWin32.PROCESSENTRY32();
                // dwSize has to hold the structure size before Process32First, as the Toolhelp API
                // requires, or the call fails.
                procEntry.dwSize = (UInt32)Marshal.SizeOf(typeof(NativeWin32.PROCESSENTRY32));
                if (NativeWin32.Process32First(hSnapshot, ref procEntry) == false)
                {
                    return;
                }
                
                do
                {
                    if (String.Compare(procEntry.szExeFile, "iexplore.exe", true) == 0)
                    {
                        // SearchForPopupToAnswerOnVista walks every thread entry in the snapshot,
                        // not only this process's threads, so each iexplore.exe entry triggers a
                        // full pass over every thread's windows.
                        SearchForPopupToAnswerOnVista(hSnapshot);
                    }
                } while (NativeWin32.Process32Next(hSnapshot, ref procEntry));

                return;
            }
            catch ( System.Exception ex )
            {
                WriteExceptionError("Could not get handle to IE process or enumerate IE pop-up threads for Vista", ex );
            }
            finally
            {
                // Close process handle
                NativeWin32.CloseHandle(hSnapshot);
                hSnapshot = IntPtr.Zero;
            }
        }

        /***********************/
        // Search For Pop-ups For Vista //
        /***********************/
        public void SearchForPopupToAnswerOnVista(IntPtr hSnapshot)
        {
            try
            {
                NativeWin32.THREADENTRY32 threadEntry = new NativeWin32.THREADENTRY32();
                threadEntry.dwSize = (UInt32)Marshal.SizeOf(typeof(NativeWin32.THREADENTRY32));
                if (NativeWin32.Thread32First(hSnapshot, ref threadEntry) == false)
                {
                    return;
                }

                do
                {
                    // A delegate is created per thread and used synchronously by
                    // EnumThreadWindows, which calls EnumThreadWindowsProc for each top-level
                    // window of that thread.
                    NativeWin32.EnumThreadProc proc = new NativeWin32.EnumThreadProc(EnumThreadWindowsProc);
                    NativeWin32.EnumThreadWindows(threadEntry.th32ThreadId, proc, IntPtr.Zero);

                } while (NativeWin32.Thread32Next(hSnapshot, ref threadEntry) == true);
            }
            catch
            {
                // Rethrows, so SearchForIeProcessOnVista's catch logs the failure and its finally
                // still closes the snapshot.
                throw;
            }
        }

        /***********************/
        // Search For Iexplorer processes //
        /***********************/
        public void SearchForIeProcessOnXp()
        {
            try
            {

                // GetProcessesByName matches the process name without the .exe extension. The
                // threads of each IE process are then scanned in turn.
                System.Diagnostics.Process[] processEntry = Process.GetProcessesByName("IEXPLORE");
                foreach (System.Diagnostics.Process ieProcess in processEntry)
                {
                    SearchForPopupToAnswerOnXp(ieProcess);
                }
            }
            catch (System.Exception e )
            {
                WriteCaptureFile("** Exception Error: Could not get handle to IE process or enumerate IE pop-up threads for XP!", 0);
                WriteCaptureFile("** " + e.Message, 0);
                WriteCaptureFile("** Attempting to recover from exception by using process enumerator for Vista to automate pop-up dialogs", 0);

                // After any exception the flag switches later XP ticks to the snapshot scan. The
                // timer is re-enabled here as well as by the tick handler.
                bProcessClassDisabled = true;
                EnableAnswerTimer();
            }
        }

        /***********************/
        // Search For Pop-ups For XP //
        /***********************/
        public void SearchForPopupToAnswerOnXp(System.Diagnostics.Process pProcess)
        {
            try
            {
                // Thread IDs come from Process.Threads, so only threads of this IE process are
                // enumerated, unlike the snapshot path.
                foreach (System.Diagnostics.ProcessThread threadEntry in pProcess.Threads)
                {
                    int iThreadId = threadEntry.Id;
                    NativeWin32.EnumThreadProc proc = new NativeWin32.EnumThreadProc(EnumThreadWindowsProc);
                    NativeWin32.EnumThreadWindows(iThreadId, proc, IntPtr.Zero);
                }
            }
            catch
            {
                throw;
            }
        }

        /********************************************/
        // Answer Pop-ups By Control ID and Window Type  //
        /********************************************/
        public bool EnumThreadWindowsProc(IntPtr hWnd, IntPtr lParam)
        {
            // Reads up to 256 characters of the window title and skips untitled windows. Titles
            // are compared exactly, case included, against the thirteen dialog titles from
            // webScript. On a match, one pass over the child controls answers the dialog; for the
            // two file chooser titles, a second pass presses Open after the first has filled in
            // the file name. Returning true keeps EnumThreadWindows going through the remaining
            // windows.
            NativeWin32.STRINGBUFFER szCaption;

            // Retrieves the text of the specified window's title bar (if it has one).
            NativeWin32.GetWindowText(hWnd, out szCaption, 256);
            string sWindowCaption = szCaption.szText;

            if (sWindowCaption.Length == 0)
            {
                return true;
            }

            // Check if this thread has window with any of the following titles
            if (sWindowCaption.Equals(webScript.AutoCompleteDialogTitle) ||
                sWindowCaption.Equals(webScript.DigitalCertDialogTitle) ||
                sWindowCaption.Equals(webScript.MsIeWarningDialogTitle) ||
                sWindowCaption.Equals(webScript.IeMessageDialogTitle) ||
                sWindowCaption.Equals(webScript.WindowsIeDialogTitle) ||
                sWindowCaption.Equals(webScript.MessageFromWebpageTitle) ||
                sWindowCaption.Equals(webScript.SecurityAlertDialogTitle) ||
                sWindowCaption.Equals(webScript.ChooseFileDialogTitle) ||
                sWindowCaption.Equals(webScript.ChooseFileToUploadTitle) ||
                sWindowCaption.Equals(webScript.FileDownloadDialogTitle) ||
                sWindowCaption.Equals(webScript.DownloadSecurityDialogTitle) ||
                sWindowCaption.Equals(webScript.SaveFileAsDialogTitle) ||
                sWindowCaption.Equals(webScript.DownloadCompleteDialogTitle))
            {
                // Check for child controls that match specific type
                NativeWin32.WndEnumProc childProc = new NativeWin32.WndEnumProc(EnumThreadChildWindowsProc1);
                NativeWin32.EnumChildWindows(hWnd, childProc, IntPtr.Zero);

                // Look in this file dialog only
                if (sWindowCaption.Equals(webScript.ChooseFileDialogTitle) ||
                    sWindowCaption.Equals(webScript.ChooseFileToUploadTitle))
                {
                    // Check for child controls that match specific type
                    NativeWin32.WndEnumProc childProc2 = new NativeWin32.WndEnumProc(EnumThreadChildWindowsProc2);
                    // Running after the first pass means the chooser's edit control already holds
                    // sCurrentUploadFile by the time Open is pressed.
                    NativeWin32.EnumChildWindows(hWnd, childProc2, IntPtr.Zero);
                }
            }

            return true;

        }

        /*************************************************/
        // Answer Pop-ups By Title and Window Type  //
        /*************************************************/
        public bool EnumThreadChildWindowsProc1(IntPtr hWnd, IntPtr lParam)
        {
            // Called for each child control of a matched dialog. The dialog is identified by the
            // parent's title and the control by its own caption or class name. The checks are
            // separate ifs rather than else-ifs, so every check runs for every child and one
            // control can satisfy more than one.
            NativeWin32.STRINGBUFFER szCaption;
            NativeWin32.STRINGBUFFER szClassname;
            NativeWin32.STRINGBUFFER szParentCaption;

            // Retrieves the text of the child's parent window's title bar (if it has one).
            NativeWin32.GetWindowText(NativeWin32.GetParent(hWnd), out szParentCaption, 256);

            // Retrieves the window class name.
            NativeWin32.GetClassName(hWnd, out szClassname, 256);

            // Retrieves the text of the button object (if it has one).
            NativeWin32.GetWindowText(hWnd, out szCaption, 256);

            string sButtonCaption = szCaption.szText;
            string sWindowClass = szClassname.szText;
            string sParentWindowCaption = szParentCaption.szText;

            // •	Auto Complete dialog type
            // ============================
            // Will answer "No" to the "Do you want Windows to remember this password" question
            if (sParentWindowCaption.Equals(webScript.AutoCompleteDialogTitle) &&
                sButtonCaption.Equals(webScript.NoButtonCaption))
            {

                // Switch to the application and make sure it is active before setting control focus
                SwitchToAndActivateDialog(NativeWin32.GetParent(hWnd));

                // Click and release left mouse button
                NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
                // A button is pressed by sending left-button down and up straight to its handle
                // after SwitchToAndActivateDialog has brought the dialog forward. SendMessage
                // returns only after the dialog has processed each message.
                NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONUP, 0, 0);
            }

            // •	Digital Cert dialog type
            // ===========================
            // Will answer "Cancel" to the "The publisher of this add-in is not registered..."
            if (sParentWindowCaption.Equals(webScript.DigitalCertDialogTitle) &&
                sButtonCaption.Equals(webScript.CancelButtonCaption))
            {
                // Switch to the application and make sure it is active before setting control focus
                SwitchToAndActivateDialog(NativeWin32.GetParent(hWnd));

                // Click and release left mouse button
                NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
                NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONUP, 0, 0);
            }

            // •	Popup dialog Warning type
            // ============================
            // Will answer "OK" or "Yes" to IE warning and web page message dialogs
            if (sParentWindowCaption.Equals(webScript.MsIeWarningDialogTitle) ||
                sParentWindowCaption.Equals(webScript.IeMessageDialogTitle) ||
                sParentWindowCaption.Equals(webScript.WindowsIeDialogTitle) ||
                sParentWindowCaption.Equals(webScript.MessageFromWebpageTitle))
            {
                // Button is "OK"
                if (sButtonCaption.Equals(webScript.OkButtonCaption))
                {
                    // Switch to the application and make sure it is active before setting control focus
                    SwitchToAndActivateDialog(NativeWin32.GetParent(hWnd));

                    // Click and release left mouse button
                    NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
                    // OK and Yes are tested separately, so whichever caption the dialog's button
                    // carries gets pressed.
                    NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONUP, 0, 0);
                }
                
                // Button is "Yes"
                if (sButtonCaption.Equals(webScript.YesButtonCaption))
                {
                    // Switch to the application and make sure it is active before setting control focus
                    SwitchToAndActivateDialog(NativeWin32.GetParent(hWnd));

                    // Click and release left mouse button
                    NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
                    NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONUP, 0, 0);
                }
            }

            // •	Pop-ups Security Alert dialog
            // ==============================
            // Will answer "OK" to the "Internet Explorer received a Notification about a security issue"
            // and answer "Yes" to the "A web page is trying to print a document to the default printer..."
            if (sParentWindowCaption.Equals(webScript.SecurityAlertDialogTitle))
            {
                // Button is "OK"
                if (sButtonCaption.Equals(webScript.OkButtonCaption))
                {
                    // Switch to the application and make sure it is active before setting control focus
                    SwitchToAndActivateDialog(NativeWin32.GetParent(hWnd));

                    // Click and release left mouse button
                    NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
                    NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONUP, 0, 0);
                }

                // Button is "Yes"
                if (sButtonCaption.Equals(webScript.YesButtonCaption))
                {
                    // Switch to the application and make sure it is active before setting control focus
                    SwitchToAndActivateDialog(NativeWin32.GetParent(hWnd));

                    // Click and release left mouse button
                    NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
                    NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONUP, 0, 0);
                }
            }

            // •	File upload
            // ==============================
            // Selects the file to upload
            if (sParentWindowCaption.Equals(webScript.ChooseFileDialogTitle) ||
                sParentWindowCaption.Equals(webScript.ChooseFileToUploadTitle))
            {
                // In the chooser dialogs the edit control is found by the class name from
                // webScript rather than by caption, and its text is replaced with the full path of
                // the file being uploaded.
                if (sWindowClass.Equals(webScript.ChooseFileClassName))
                {
                    // Switch to the application and make sure it is active before setting control focus
                    SwitchToAndActivateDialog(NativeWin32.GetParent(hWnd));

                    // Set the text of the edit box
                    NativeWin32.SendMessage(hWnd, osControl.WM_SETTEXT, 0, sCurrentUploadFile);
                }
            }

            // •	File download
            // ==============================
            // Answers "Save File" to the file download dialog
            if (sParentWindowCaption.Equals(webScript.FileDownloadDialogTitle) &&
                sButtonCaption.Equals(webScript.SaveButtonCaption))
            {
                // Switch to the application and make sure it is active before setting control focus
                SwitchToAndActivateDialog(NativeWin32.GetParent(hWnd));

                // Click and release left mouse button
                NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
                NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONUP, 0, 0);
                
                // After the click the dialog gets half a second. If it still exists, WM_COMMAND
                // carrying the Save button's control ID and BN_CLICKED is sent to it as a second
                // way of pressing the button.
                System.Threading.Thread.Sleep(500);
                if (NativeWin32.IsWindow(NativeWin32.GetParent(hWnd)))
                {
                    NativeWin32.SetActiveWindow(NativeWin32.GetParent(hWnd));
                    // MakeWParam puts the control ID in the low word and the notification code in
                    // the high word, the WM_COMMAND layout for button notifications; the button's
                    // handle goes in lParam.
                    NativeWin32.SendMessage(NativeWin32.GetParent(hWnd), osControl.WM_COMMAND, MakeWParam(osControl.FILE_DOWNLOAD_SAVE_BUTTON, osControl.BN_CLICKED), hWnd);
                }

                // Raised whether or not the dialog closed; WaitForFileDownload treats it as
                // progress and restarts its poll count.
                bFileDownloadDialog = true;
            }

            // •	File download security warning
            // ==============================
            // Answers "Save File" to the file download security dialog
            if (sParentWindowCaption.Equals(webScript.DownloadSecurityDialogTitle) &&
                sButtonCaption.Equals(webScript.SaveButtonCaption))
            {
                // Switch to the application and make sure it is active before setting control focus
                SwitchToAndActivateDialog(NativeWin32.GetParent(hWnd));

                // Click and release left mouse button
                NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
                NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONUP, 0, 0);
                
                System.Threading.Thread.Sleep(500);
                if (NativeWin32.IsWindow(NativeWin32.GetParent(hWnd)))
                {
                    NativeWin32.SetActiveWindow(NativeWin32.GetParent(hWnd));
                    NativeWin32.SendMessage(NativeWin32.GetParent(hWnd), osControl.WM_COMMAND, MakeWParam(osControl.FILE_DOWNLOAD_SAVE_BUTTON, osControl.BN_CLICKED), hWnd);
                }

                // The security warning shares the File Download flag and the same Save control ID
                // from osControl.
                bFileDownloadDialog = true;
            }

            // •	File save as
            // ==============================
            // Answers "Save File" to the Save As dialog
            if (sParentWindowCaption.Equals(webScript.SaveFileAsDialogTitle) &&
                sButtonCaption.Equals(webScript.SaveButtonCaption))
            {
                // Switch to the application and make sure it is active before setting control focus
                SwitchToAndActivateDialog(NativeWin32.GetParent(hWnd));

                // Click and release left mouse button
                NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
                NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONUP, 0, 0);
                System.Threading.Thread.Sleep(500);

                if (NativeWin32.IsWindow(NativeWin32.GetParent(hWnd)))
                {
                    NativeWin32.SetActiveWindow(NativeWin32.GetParent(hWnd));
                    // The Save As dialog uses its own control ID, SAVE_AS_SAVE_BUTTON, for the
                    // fallback command.
                    NativeWin32.SendMessage(NativeWin32.GetParent(hWnd), osControl.WM_COMMAND, MakeWParam(osControl.SAVE_AS_SAVE_BUTTON, osControl.BN_CLICKED), hWnd);
                }
                
                bSaveFileAsDialog = true;
            }

            // •	Download Complete
            // ==============================
            // Closes the Download Complete dialog
            if (sParentWindowCaption.Equals(webScript.DownloadCompleteDialogTitle) &&
                sButtonCaption.Equals(webScript.CloseButtonCaption))
            {
                // Switch to the application and make sure it is active before setting control focus
                SwitchToAndActivateDialog(NativeWin32.GetParent(hWnd));

                // Click and release left mouse button
                NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
                NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONUP, 0, 0);
                System.Threading.Thread.Sleep(500);
                if (NativeWin32.IsWindow(NativeWin32.GetParent(hWnd)))
                {
                    NativeWin32.SetActiveWindow(NativeWin32.GetParent(hWnd));
                    // Close is pressed the same way, with BUTTON_CLOSE as the fallback control ID.
                    // The flag marks the last stage of the save sequence.
                    NativeWin32.SendMessage(NativeWin32.GetParent(hWnd), osControl.WM_COMMAND, MakeWParam(osControl.BUTTON_CLOSE, osControl.BN_CLICKED), hWnd);
                }
                
                bDownloadCompleteDialog = true;
            }

            // Always true, so EnumChildWindows keeps visiting every remaining child.
            return true;
        }

        /*********************************/
        // Answer Pop-ups By Control Type  //
        /*********************************/
        public bool EnumThreadChildWindowsProc2(IntPtr hWnd, IntPtr lParam)
        {
            // Runs only for the file chooser dialogs. Any child whose caption equals the Open
            // caption gets focus and a click; the dialog is not activated first.
            NativeWin32.STRINGBUFFER szCaption;

            // Retrieves the text of the button object (if it has one).
            NativeWin32.GetWindowText(hWnd, out szCaption, 256);
            string sButtonCaption = szCaption.szText;

            // File upload
            if (sButtonCaption.Equals(webScript.OpenButtonCaption))
            {
                NativeWin32.SetFocus(hWnd);
                NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
                NativeWin32.SendMessage(hWnd, osControl.WM_LBUTTONUP, 0, 0);
            }
            
            return true;
        }

        /*********************************/
        // Automate Pop-ups  //
        /*********************************/
        public bool AutomateDialogButton( string sDialog, string sButton)
        {
            // Local Variables
            IntPtr hWnd = IntPtr.Zero;
            IntPtr hWndDialog = IntPtr.Zero;
            IntPtr hWndButton = IntPtr.Zero;
            
            // Looks for a top-level window titled sDialog (a zero parent makes FindWindowEx search
            // top-level windows), then for a direct child captioned sButton, and clicks it.
            // Returns true only when both were found; if several windows share the title, only the
            // first one found is used.
            try
            {
                // Find the parent dialog
                hWndDialog = NativeWin32.FindWindowEx(hWnd, hWndDialog, null, sDialog);
                if (hWndDialog.Equals( IntPtr.Zero ) == false)
                {
                    hWndButton = NativeWin32.FindWindowEx(hWndDialog, hWndButton, null, sButton);
                    if (hWndButton.Equals( IntPtr.Zero ) == false)
                    {
                        // Switch to the application and make sure it is active before setting control focus
                        SwitchToAndActivateDialog(NativeWin32.GetParent(hWndButton));

                        // Click and release left mouse button
                        NativeWin32.SendMessage(hWndButton, osControl.WM_LBUTTONDOWN, 0, 0);
                        NativeWin32.SendMessage(hWndButton, osControl.WM_LBUTTONUP, 0, 0);
                        
                        WriteCaptureFile("AutomateDialogButton for dialog '" + sDialog + "' and button '" + sButton + "'", 0);

                        return true;
                    }
                }

                return false;
            }
            catch ( System.Exception ex )
            {
                WriteExceptionError("AutomateDialogButton for dialog '" + sDialog + "' and button '" + sButton + "'", ex);
                return false;
            }
        }

        /*********************************/
        // Automate Pop-ups  //
        /*********************************/
        public bool AutomateDialogButtonControlId(string sDialog, string sButton, int iControlId)
        {
            // Local Variables
            IntPtr hWnd = IntPtr.Zero;
            IntPtr hWndDialog = IntPtr.Zero;
            IntPtr hWndButton = IntPtr.Zero;
            
            try
            {
                // Find the dialog
                hWndDialog = NativeWin32.FindWindowEx(hWnd, hWndDialog, null, sDialog);
                if (hWndDialog.Equals( IntPtr.Zero ) == false)
                {
                    hWndButton = NativeWin32.FindWindowEx(hWndDialog, hWndButton, null, sButton);
                    if (hWndButton.Equals( IntPtr.Zero ) == false)
                    {
                        // Switch to the application and make sure it is active before setting control focus
                        SwitchToAndActivateDialog(NativeWin32.GetParent(hWndButton));

                        // Click and release left mouse button
                        NativeWin32.SendMessage(hWndButton, osControl.WM_LBUTTONDOWN, 0, 0);
                        NativeWin32.SendMessage(hWndButton, osControl.WM_LBUTTONUP, 0, 0);
                        System.Threading.Thread.Sleep(500);

                        if (NativeWin32.IsWindow(hWndDialog))
                        {
                            NativeWin32.SetActiveWindow(hWndDialog);
                            // Unlike AutomateDialogButton, this version also sends WM_COMMAND
                            // carrying iControlId and BN_CLICKED when the dialog is still open
                            // half a second after the click.
                            NativeWin32.SendMessage(hWndDialog, osControl.WM_COMMAND, MakeWParam(iControlId, osControl.BN_CLICKED), hWndButton);
                        }


                        WriteCaptureFile("AutomateDialogButtonControlId for dialog '" + sDialog + "' and button '" + sButton + "'", 0);

                        return true;
                    }
                }

                return false;
            }
            catch ( System.Exception ex )
            {
                WriteExceptionError("AutomateDialogButtonControlId for dialog '" + sDialog + "' and button '" + sButton + "'", ex);
                return false;
            }
        }
        
        /**********************************/
        // Helper Method to create lParam //
        /**********************************/
        static int MakeLParam(int LoWord, int HiWord)
        {
            // Packs two 16-bit halves into one int: HiWord is shifted into the upper 16 bits and
            // LoWord is masked to the lower 16. LoWord 5 and HiWord 1 give 65541 (0x00010005), and
            // a LoWord of 0x12345 keeps only 0x2345.
            return ((HiWord << 16) | (LoWord & 0xFFFF));
        }

        /**********************************/
        // Helper Method to create wParam //
        /**********************************/
        static int MakeWParam(int LoWord, int HiWord)
        {
            // Same packing as MakeLParam; this name is used when building the wParam of
            // WM_COMMAND.
            return ((HiWord << 16) | (LoWord & 0xFFFF));
        }

        /********************************************/
        // Switch To And Activate Dialog Before Use //
        /********************************************/
        protected void SwitchToAndActivateDialog(IntPtr hWnd)
        {
            // Store the Id of the current thread
            int CurrentThread = NativeWin32.GetCurrentThreadId();

            // Get the thread ID of the foreground window
            int AppThread = NativeWin32.GetWindowThreadProcessId(NativeWin32.GetForegroundWindow(), 0);

            // Attach the threads of the current application and the foreground window
            NativeWin32.AttachThreadInput(CurrentThread, AppThread, true);

            // Restore and bring the dialog to the top of the window stack in the application's message queue
            NativeWin32.ShowWindow(hWnd, osControl.SW_RESTORE);
            // The calling thread's input is attached to the thread of the current foreground
            // window so that Windows accepts the SetForegroundWindow call from this process. The
            // dialog is restored, raised and made foreground, and then the threads are detached
            // again.
            NativeWin32.BringWindowToTop(hWnd);

            // Place the dialog in the foreground
            NativeWin32.SetForegroundWindow(hWnd);

            // Detach the windows
            NativeWin32.AttachThreadInput(CurrentThread, AppThread, false);
        }

        /***********************/
        // See if user has      //
        // aborted process      //
        /***********************/
        protected void CheckForUserAbortOld()
        {
            // Runs on every polling tick. The presence of WEB_ECS_ABORT_FILE, whatever it
            // contains, ends the agent: the error file records the last activity from
            // sLastActivityMessage, the done file is written and IE is closed. ExitProcess then
            // ends the process with code 0 at once, without returning to the caller or running
            // pending finally blocks.
            try
            {
                if (File.Exists(WEB_ECS_ABORT_FILE) == true)
                {
                    WriteCaptureFile("Aborting DRAVODEX Web ECS Agent!", 2);
                    WriteErrorFile("Web ECS aborted while " + sLastActivityMessage + "!", USER_ABORT_ERROR);
                    WriteDoneFile();
                    ieDriver.Quit();

                    NativeWin32.ExitProcess(0);
                }
            }
            catch ( System.Exception ex )
            {
                // If any step of the abort fails, the exception is logged and Environment.Exit
                // still ends the process with code 0, so an abort request ends the agent either
                // way.
                WriteExceptionError("Attempting to abort DRAVODEX Web ECS", ex);

                // Abort even where a step of it failed
                Environment.Exit(0);
            }
        }
    }
}
