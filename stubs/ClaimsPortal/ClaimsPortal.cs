// Stand-in for the claims portal website (transactionassistant / tiwebtest), which cannot be had
// here: a small working replacement on HttpListener with the pages, controls and messages that the
// agent's WebScript names. Usage: mono ClaimsPortal.exe PORT DATA
//   DATA/accounts.txt   lines: email<TAB>password<TAB>submitterId[<TAB>expired]
//   DATA/<submitterId>/ the submitter's files to download; uploads go to DATA/<submitterId>/Upload/
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace ClaimsPortal
{
    public class PortalSession
    {
        public string sEmail;
        public bool bLoggedIn;
        public string sMessage = "";
    }

    public static class ClaimsPortal
    {
        private const string SESSION_COOKIE = "PortalSession";
        private static string sDataDirectory;
        private static Dictionary<string, PortalSession> htSessions = new Dictionary<string, PortalSession>();

        public static void Main(string[] args)
        {
            sDataDirectory = Path.GetFullPath(args[1]);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Claims portal stand-in listening on http://127.0.0.1:" + args[0] + "/");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    HandleRequest(context);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error: " + ex.Message);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        //***********************//
        // Requests              //
        //***********************//
        private static void HandleRequest(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string sPath = request.Url.AbsolutePath;
            Cookie cookie = request.Cookies[SESSION_COOKIE];
            PortalSession session = null;
            if (cookie != null)
            {
                htSessions.TryGetValue(cookie.Value, out session);
            }
            bool bPost = request.HttpMethod == "POST";

            if (sPath == "/" && bPost)
            {
                Login(context, ReadForm(request));
            }
            else if (sPath == "/" || sPath == "/logoff")
            {
                if (cookie != null && sPath == "/logoff")
                {
                    htSessions.Remove(cookie.Value);
                }
                Send(context, LoginPage(""));
            }
            else if (sPath == "/password" && bPost && session != null)
            {
                ChangePassword(context, session, ReadForm(request));
            }
            else if (session == null || !session.bLoggedIn)
            {
                Redirect(context, "/");
            }
            else
            {
                string[] rgAccount = FindAccount(session.sEmail);
                string sSubmitterId = rgAccount[2];
                if (sPath == "/main")
                {
                    Send(context, Page("Main", "<p>Welcome, " + Html(session.sEmail) + ".</p>"));
                }
                else if (sPath == "/upload" && bPost)
                {
                    Upload(context, session, sSubmitterId);
                }
                else if (sPath == "/upload")
                {
                    Send(context, UploadPage(session, sSubmitterId));
                }
                else if (sPath == "/download")
                {
                    Send(context, DownloadPage(sSubmitterId, request.QueryString["ddlFolder"]));
                }
                else if (sPath == "/delete")
                {
                    string sFile = SubmitterFile(sSubmitterId, request.QueryString["ddlFolder"], request.QueryString["file"]);
                    if (sFile != null && File.Exists(sFile))
                    {
                        File.Delete(sFile);
                    }
                    Redirect(context, "/download?ddlFolder=" + Uri.EscapeDataString(sSubmitterId));
                }
                else if (sPath.StartsWith("/Files/"))
                {
                    string[] rgParts = sPath.Substring("/Files/".Length).Split('/').Select(Uri.UnescapeDataString).ToArray();
                    string sFile = rgParts.Length == 2 ? SubmitterFile(sSubmitterId, rgParts[0], rgParts[1]) : null;
                    if (sFile == null || !File.Exists(sFile))
                    {
                        context.Response.StatusCode = 404;
                        Send(context, Page("Not Found", "<p>No such file.</p>"));
                        return;
                    }
                    string sType = sFile.EndsWith(".html", StringComparison.OrdinalIgnoreCase) ? "text/html" : "text/plain";
                    Send(context, File.ReadAllBytes(sFile), sType);
                }
                else
                {
                    context.Response.StatusCode = 404;
                    Send(context, Page("Not Found", "<p>No such page.</p>"));
                }
            }
        }

        private static void Login(HttpListenerContext context, NameValueCollection form)
        {
            string sEmail = (form["txtEmail"] ?? "").Trim();
            string sPassword = form["txtPassword"] ?? "";
            string[] rgAccount = FindAccount(sEmail);

            if (sEmail.Length == 0)
            {
                Send(context, LoginPage("Email is required"));
            }
            else if (sPassword.Length == 0)
            {
                Send(context, LoginPage("Password is required"));
            }
            else if (rgAccount == null || rgAccount[1] != sPassword)
            {
                Send(context, LoginPage("Invalid email or password"));
            }
            else
            {
                PortalSession session = new PortalSession();
                session.sEmail = rgAccount[0];
                session.bLoggedIn = !(rgAccount.Length > 3 && rgAccount[3] == "expired");
                string sSessionId = Guid.NewGuid().ToString("N");
                htSessions[sSessionId] = session;
                context.Response.AppendHeader("Set-Cookie", SESSION_COOKIE + "=" + sSessionId + "; Path=/; HttpOnly");

                if (session.bLoggedIn)
                {
                    Redirect(context, "/main");
                }
                else
                {
                    Send(context, PasswordPage(""));
                }
            }
        }

        private static void ChangePassword(HttpListenerContext context, PortalSession session, NameValueCollection form)
        {
            string[] rgAccount = FindAccount(session.sEmail);
            string sNewPassword = form["txtNewPassword"] ?? "";

            if (rgAccount[1] != form["txtOldPassword"] || sNewPassword.Length == 0 || sNewPassword != form["txtConfirmPassword"])
            {
                Send(context, PasswordPage("The password could not be changed"));
                return;
            }

            // Rewrite the account with its new password, no longer expired
            string sAccountsFile = Path.Combine(sDataDirectory, "accounts.txt");
            List<string> rgLines = new List<string>();
            foreach (string sLine in File.ReadAllLines(sAccountsFile))
            {
                string[] rgFields = sLine.Split('\t');
                bool bThisAccount = rgFields.Length >= 3 && rgFields[0].Equals(session.sEmail, StringComparison.OrdinalIgnoreCase);
                rgLines.Add(bThisAccount ? rgFields[0] + "\t" + sNewPassword + "\t" + rgFields[2] : sLine);
            }
            File.WriteAllLines(sAccountsFile, rgLines);

            session.bLoggedIn = true;
            Redirect(context, "/main");
        }

        private static void Upload(HttpListenerContext context, PortalSession session, string sSubmitterId)
        {
            Dictionary<string, string> htFields = new Dictionary<string, string>();
            string sFileName = null;
            byte[] rgFileBytes = null;
            string sContentType = context.Request.ContentType ?? "";
            int iBoundary = sContentType.IndexOf("boundary=");

            if (iBoundary >= 0)
            {
                byte[] rgBody;
                using (MemoryStream ms = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(ms);
                    rgBody = ms.ToArray();
                }
                byte[] rgDelimiter = Encoding.ASCII.GetBytes("--" + sContentType.Substring(iBoundary + 9).Trim('"'));

                // Each part lies between two delimiters: headers, a blank line, then its content
                int iStart = IndexOf(rgBody, rgDelimiter, 0);
                while (iStart >= 0)
                {
                    int iEnd = IndexOf(rgBody, rgDelimiter, iStart + rgDelimiter.Length);
                    if (iEnd < 0)
                    {
                        break;
                    }
                    int iHeaderStart = iStart + rgDelimiter.Length + 2;
                    int iHeaderEnd = IndexOf(rgBody, Encoding.ASCII.GetBytes("\r\n\r\n"), iHeaderStart);
                    if (iHeaderEnd > 0 && iHeaderEnd < iEnd)
                    {
                        string sHeaders = Encoding.UTF8.GetString(rgBody, iHeaderStart, iHeaderEnd - iHeaderStart);
                        byte[] rgContent = new byte[Math.Max(0, iEnd - 2 - (iHeaderEnd + 4))];
                        Array.Copy(rgBody, iHeaderEnd + 4, rgContent, 0, rgContent.Length);
                        string sName = HeaderParameter(sHeaders, "name");
                        string sPartFile = HeaderParameter(sHeaders, "filename");
                        if (sPartFile != null)
                        {
                            sFileName = sPartFile.Substring(sPartFile.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
                            rgFileBytes = rgContent;
                        }
                        else if (sName != null)
                        {
                            htFields[sName] = Encoding.UTF8.GetString(rgContent);
                        }
                    }
                    iStart = iEnd;
                }
            }

            string sFolder;
            htFields.TryGetValue("ddlUploadFolder", out sFolder);
            if (String.IsNullOrEmpty(sFileName) || rgFileBytes == null)
            {
                session.sMessage = "No file was chosen to upload";
            }
            else if (sFolder != sSubmitterId + " Upload")
            {
                session.sMessage = "No upload folder was chosen for file " + sFileName;
            }
            else if (rgFileBytes.Length == 0)
            {
                session.sMessage = "File " + sFileName + " is empty and was not uploaded";
            }
            else
            {
                string sUploadDirectory = Path.Combine(sDataDirectory, sSubmitterId, "Upload");
                Directory.CreateDirectory(sUploadDirectory);
                File.WriteAllBytes(Path.Combine(sUploadDirectory, sFileName), rgFileBytes);
                session.sMessage = "File " + sFileName + " uploaded successfully";
            }

            // Post, then redirect, so going back never posts again
            Redirect(context, "/upload");
        }

        //***********************//
        // Pages                 //
        //***********************//
        private static string LoginPage(string sMessage)
        {
            return "<html><head><title>Claims Portal - Sign In</title></head><body><h1>Claims Portal</h1>" +
                   Message(sMessage) +
                   "<form method=\"post\" action=\"/\">" +
                   "<p>Email <input type=\"text\" name=\"txtEmail\" id=\"txtEmail\"></p>" +
                   "<p>Password <input type=\"password\" name=\"txtPassword\" id=\"txtPassword\"></p>" +
                   "<p><input type=\"submit\" name=\"btnSignIn\" id=\"btnSignIn\" value=\"Sign In\"></p>" +
                   "</form></body></html>";
        }

        private static string PasswordPage(string sMessage)
        {
            return "<html><head><title>Claims Portal - Change Password</title></head><body><h1>Claims Portal</h1>" +
                   "<p>Your password has expired. Please choose a new one.</p>" + Message(sMessage) +
                   "<form method=\"post\" action=\"/password\">" +
                   "<p>Old password <input type=\"password\" name=\"txtOldPassword\" id=\"txtOldPassword\"></p>" +
                   "<p>New password <input type=\"password\" name=\"txtNewPassword\" id=\"txtNewPassword\"></p>" +
                   "<p>Confirm password <input type=\"password\" name=\"txtConfirmPassword\" id=\"txtConfirmPassword\"></p>" +
                   "<p><input type=\"submit\" name=\"btnSignInNew\" id=\"btnSignInNew\" value=\"Sign In\"></p>" +
                   "</form></body></html>";
        }

        private static string UploadPage(PortalSession session, string sSubmitterId)
        {
            string sMessage = session.sMessage;
            session.sMessage = "";
            return Page("Upload Files", Message(sMessage) +
                   "<form method=\"post\" action=\"/upload\" enctype=\"multipart/form-data\">" +
                   "<p>File <input type=\"file\" name=\"fileUpload\" id=\"fileUpload\"></p>" +
                   "<p>Folder <select name=\"ddlUploadFolder\" id=\"ddlUploadFolder\"><option value=\"\">Select a folder</option>" +
                   Option(sSubmitterId + " Upload", null) + "</select></p>" +
                   "<p><input type=\"submit\" name=\"btnUpload\" id=\"btnUpload\" value=\"Upload\"></p></form>");
        }

        private static string DownloadPage(string sSubmitterId, string sFolder)
        {
            StringBuilder sbPage = new StringBuilder();
            sbPage.Append("<script>function __doPostBack(target, arg) { document.forms['frmDownload'].submit(); }</script>");
            sbPage.Append("<form method=\"get\" action=\"/download\" name=\"frmDownload\" id=\"frmDownload\">");
            sbPage.Append("<p>Folder <select name=\"ddlFolder\" id=\"ddlFolder\"><option value=\"\">Select a folder</option>");
            sbPage.Append(Option(sSubmitterId, sFolder)).Append("</select></p></form>");

            if (sSubmitterId.Equals(sFolder))
            {
                sbPage.Append("<table id=\"tblFiles\">");
                string sFolderDirectory = Path.Combine(sDataDirectory, sSubmitterId);
                string[] rgFiles = Directory.Exists(sFolderDirectory) ? Directory.GetFiles(sFolderDirectory) : new string[0];
                int iRow = 0;
                foreach (string sName in rgFiles.Select(Path.GetFileName).OrderBy(s => s, StringComparer.Ordinal))
                {
                    string sId = Uri.EscapeDataString(sSubmitterId);
                    string sFile = Uri.EscapeDataString(sName);
                    sbPage.Append("<tr><td><a href=\"" + sId + "/" + sFile + "\">" + Html(sName) + "</a></td>");
                    sbPage.Append("<td><a href=\"delete?ddlFolder=" + sId + "&amp;file=" + sFile + "\" id=\"btnDelete_" + iRow++ + "\">");
                    sbPage.Append("<img src=\"delete.gif\" alt=\"Delete\" width=\"16\" height=\"16\"></a></td></tr>");
                }
                sbPage.Append("</table>");
                if (iRow == 0)
                {
                    sbPage.Append("<p>There are no files in this folder.</p>");
                }
            }
            return Page("Download Files", sbPage.ToString());
        }

        private static string Page(string sTitle, string sBody)
        {
            return "<html><head><title>Claims Portal - " + sTitle + "</title></head><body><h1>Claims Portal</h1>" +
                   "<p><a href=\"/upload\">Upload Files</a> | <a href=\"/download\">Download Files</a> | <a href=\"logoff\">Log Off</a></p>" +
                   "<h2>" + sTitle + "</h2>" + sBody + "</body></html>";
        }

        private static string Message(string sMessage)
        {
            return sMessage.Length == 0 ? "" : "<p id=\"lblMessage\"><b>" + Html(sMessage) + "</b></p>";
        }

        private static string Option(string sValue, string sSelected)
        {
            return "<option value=\"" + Html(sValue) + "\"" + (sValue.Equals(sSelected) ? " selected" : "") + ">" + Html(sValue) + "</option>";
        }

        //***********************//
        // Helpers               //
        //***********************//
        private static string[] FindAccount(string sEmail)
        {
            string sAccountsFile = Path.Combine(sDataDirectory, "accounts.txt");
            foreach (string sLine in File.ReadAllLines(sAccountsFile))
            {
                string[] rgFields = sLine.Split('\t');
                if (rgFields.Length >= 3 && rgFields[0].Equals(sEmail, StringComparison.OrdinalIgnoreCase))
                {
                    return rgFields;
                }
            }
            return null;
        }

        private static string SubmitterFile(string sSubmitterId, string sFolder, string sName)
        {
            // Only a plain file name in the submitter's own folder
            if (sSubmitterId != sFolder || String.IsNullOrEmpty(sName) || sName != Path.GetFileName(sName) || sName == "..")
            {
                return null;
            }
            return Path.Combine(sDataDirectory, sSubmitterId, sName);
        }

        private static NameValueCollection ReadForm(HttpListenerRequest request)
        {
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return HttpUtility.ParseQueryString(reader.ReadToEnd());
            }
        }

        private static string HeaderParameter(string sHeaders, string sName)
        {
            string sKey = " " + sName + "=\"";
            int iStart = sHeaders.IndexOf(sKey);
            if (iStart < 0)
            {
                return null;
            }
            iStart += sKey.Length;
            return sHeaders.Substring(iStart, sHeaders.IndexOf('"', iStart) - iStart);
        }

        private static int IndexOf(byte[] rgData, byte[] rgPattern, int iFrom)
        {
            for (int i = iFrom; i <= rgData.Length - rgPattern.Length; i++)
            {
                int j = 0;
                while (j < rgPattern.Length && rgData[i + j] == rgPattern[j])
                {
                    j++;
                }
                if (j == rgPattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        private static string Html(string s)
        {
            return WebUtility.HtmlEncode(s);
        }

        private static void Redirect(HttpListenerContext context, string sLocation)
        {
            context.Response.StatusCode = 303;
            context.Response.RedirectLocation = sLocation;
        }

        private static void Send(HttpListenerContext context, string sHtml)
        {
            Send(context, Encoding.UTF8.GetBytes(sHtml), "text/html");
        }

        private static void Send(HttpListenerContext context, byte[] rgContent, string sType)
        {
            context.Response.ContentType = sType + "; charset=utf-8";
            context.Response.ContentLength64 = rgContent.Length;
            context.Response.OutputStream.Write(rgContent, 0, rgContent.Length);
        }
    }
}
