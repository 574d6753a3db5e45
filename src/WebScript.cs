/*
 * Holds the addresses, folders, page control ids, page messages, dialog titles and button captions
 * the agent works with, all as public string fields. InitializeWebScript first gives every
 * landmark field a built-in value, then lets WebScript.xml override any of them by element name,
 * so the file need list only the values that differ. The fields stay null until
 * InitializeWebScript runs.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;

namespace WebEcs
{
    public class WebScript
    {
        //*************************//
        // Public Class Constants  //
        //*************************//
        public const string WEB_SCRIPT_FILE = "WebScript.xml";

        //************************//
        // Public Class Variables //
        //************************//

        // Website addresses and folders
        public string ProductionUrl;
        /// <summary>
        /// TestingUrl and the Testing control ids sit beside their production counterparts. Nothing
        /// in this class chooses between the two sets.
        /// </summary>
        public string TestingUrl;
        public string DownloadServerFilePath;
        public string UploadDirectory;
        public string DownloadDirectory;

        // Login page controls
        public string EmailEditBox;
        public string PasswordEditBox;
        public string SignInButton;
        public string TestingEmailEditBox;
        public string TestingPasswordEditBox;
        public string TestingSignInButton;

        // Password change controls
        public string OldPasswordEditBox;
        public string NewPasswordEditBox;
        public string ConfirmPasswordEditBox;
        public string SignInNewButton;
        public string TestingOldPasswordEditBox;
        public string TestingNewPasswordEditBox;
        public string TestingConfirmPasswordEditBox;
        public string TestingSignInNewButton;

        // Upload and download page controls
        public string UploadEditBox;
        public string TestingUploadEditBox;
        public string UploadFolderDropDown;
        public string UploadButton;
        public string TestingUploadButton;
        public string DownloadFolderDropDown;
        public string UploadLink;
        public string DownloadLink;
        public string PostBackJavaScriptCall;
        public string FileDeleteIconName;

        // Website messages
        public string EmailBlankMessage;
        public string PasswordBlankMessage;
        public string LoginFailedMessage;
        public string PasswordExpiredMessage;
        public string UploadSuccessMessage;

        // Internet Explorer dialog titles
        public string AutoCompleteDialogTitle;
        public string DigitalCertDialogTitle;
        public string MsIeWarningDialogTitle;
        public string IeMessageDialogTitle;
        public string WindowsIeDialogTitle;
        public string MessageFromWebpageTitle;
        public string SecurityAlertDialogTitle;
        public string ChooseFileDialogTitle;
        public string ChooseFileToUploadTitle;
        public string ChooseFileClassName;
        public string FileDownloadDialogTitle;
        public string DownloadSecurityDialogTitle;
        public string SaveFileAsDialogTitle;
        public string DownloadCompleteDialogTitle;

        // Internet Explorer dialog button captions
        public string OkButtonCaption;
        public string YesButtonCaption;
        public string NoButtonCaption;
        public string CancelButtonCaption;
        public string SaveButtonCaption;
        public string CloseButtonCaption;
        public string OpenButtonCaption;

        //**********************//
        // Public Class Methods //
        //**********************//

        /*************************************************************/
        // Sets the website landmarks, then those of WebScript.xml   //
        /*************************************************************/
        public void InitializeWebScript()
        {
            ProductionUrl = "https://transactionassistant.claimsportal.example/";
            TestingUrl = "https://tiwebtest.claimsportal.example/";
            DownloadServerFilePath = "Files/";
            // The folders resolve against the current directory at the time of the call and end
            // with a separator. From /srv/agent this gives /srv/agent/Upload/, or C:\agent\Upload\
            // on Windows.
            UploadDirectory = Path.Combine(Environment.CurrentDirectory, "Upload") + Path.DirectorySeparatorChar;
            DownloadDirectory = Path.Combine(Environment.CurrentDirectory, "Download") + Path.DirectorySeparatorChar;

            // Chained assignment gives the production and testing fields the same id, but
            // WebScript.xml can still set either one on its own.
            EmailEditBox = TestingEmailEditBox = "txtEmail";
            PasswordEditBox = TestingPasswordEditBox = "txtPassword";
            SignInButton = TestingSignInButton = "btnSignIn";
            OldPasswordEditBox = TestingOldPasswordEditBox = "txtOldPassword";
            NewPasswordEditBox = TestingNewPasswordEditBox = "txtNewPassword";
            ConfirmPasswordEditBox = TestingConfirmPasswordEditBox = "txtConfirmPassword";
            SignInNewButton = TestingSignInNewButton = "btnSignInNew";

            UploadEditBox = TestingUploadEditBox = "fileUpload";
            UploadFolderDropDown = "ddlUploadFolder";
            UploadButton = TestingUploadButton = "btnUpload";
            DownloadFolderDropDown = "ddlFolder";
            UploadLink = "Upload Files";
            DownloadLink = "Download Files";
            PostBackJavaScriptCall = "__doPostBack('ddlFolder','')";
            FileDeleteIconName = "delete.gif";

            EmailBlankMessage = "Email is required";
            PasswordBlankMessage = "Password is required";
            LoginFailedMessage = "Invalid email or password";
            PasswordExpiredMessage = "Your password has expired";
            UploadSuccessMessage = "uploaded successfully";

            AutoCompleteDialogTitle = "AutoComplete";
            DigitalCertDialogTitle = "Security Warning";
            MsIeWarningDialogTitle = "Microsoft Internet Explorer";
            IeMessageDialogTitle = "Internet Explorer";
            WindowsIeDialogTitle = "Windows Internet Explorer";
            MessageFromWebpageTitle = "Message from webpage";
            SecurityAlertDialogTitle = "Security Alert";
            ChooseFileDialogTitle = "Choose file";
            ChooseFileToUploadTitle = "Choose File to Upload";
            // Unlike its neighbours, this is a window class name of the kind GetClassName returns,
            // not a title.
            ChooseFileClassName = "Edit";
            FileDownloadDialogTitle = "File Download";
            DownloadSecurityDialogTitle = "File Download - Security Warning";
            SaveFileAsDialogTitle = "Save As";
            DownloadCompleteDialogTitle = "Download complete";

            OkButtonCaption = "OK";
            // The ampersand belongs to the caption as Win32 stores it, where it marks the
            // underlined access key. These strings therefore compare equal only to the raw caption
            // text.
            YesButtonCaption = "&Yes";
            NoButtonCaption = "&No";
            CancelButtonCaption = "Cancel";
            SaveButtonCaption = "&Save";
            CloseButtonCaption = "Close";
            OpenButtonCaption = "&Open";

            // Each child element of WebScript.xml sets the landmark of its name
            try
            {
                // The relative name is looked up in the current directory. When the file is
                // absent, the defaults above stand and nothing is logged.
                if (File.Exists(WEB_SCRIPT_FILE))
                {
                    XmlDocument xmlScript = new XmlDocument();
                    xmlScript.Load(WEB_SCRIPT_FILE);
                    // Only direct children of the root element are matched to fields, and a later
                    // duplicate element overwrites an earlier one.
                    foreach (XmlNode node in xmlScript.DocumentElement.ChildNodes)
                    {
                        // GetField with no binding flags finds public fields only and matches
                        // names case-sensitively. For example, <TestingUrl> sets TestingUrl, while
                        // <testingurl> finds nothing and is skipped.
                        FieldInfo field = GetType().GetField(node.Name);
                        // The node type test keeps comments, text and other non-element nodes from
                        // setting anything.
                        if (node.NodeType == XmlNodeType.Element && field != null)
                        {
                            // InnerText joins the text of all descendants and Trim strips the
                            // surrounding whitespace, so <UploadLink> followed by an indented
                            // "Upload Files" on its own line gives "Upload Files". An empty
                            // element sets the field to an empty string.
                            field.SetValue(this, node.InnerText.Trim());
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any load or parse error stops the loop. Elements read before it keep their
                // values, and the rest stay at the defaults.
                WebEcsBase.WriteExceptionError("Cannot load web script '" + WEB_SCRIPT_FILE + "'", ex);
            }
        }
    }
}
