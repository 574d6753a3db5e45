using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using OpenQA.Selenium;

namespace WebEcs
{
    /// <summary>
    /// Page steps on the Selenium driver; a method given bWait true returns once the document
    /// reports complete or iPageWaitSeconds have passed.
    /// </summary>
    public class IeDriver
    {
        //*************************//
        // Private Class Variables //
        //*************************//
        private WebDriver webDriver;
        /// <summary>
        /// WaitForPage checks every 250 ms, so 30 seconds allows up to 120 checks.
        /// </summary>
        private int iPageWaitSeconds = 30;

        //**********************//
        // Public Class Methods //
        //**********************//
        public IeDriver(WebDriver driver)
        {
            webDriver = driver;
        }

        /*************************************************************/
        // Navigation                                                //
        /*************************************************************/
        public void NavigateToUrl(string sUrl)
        {
            NavigateToUrl(sUrl, true);
        }

        public void NavigateToUrl(string sUrl, bool bWait)
        {
            Browser.Navigate().GoToUrl(sUrl);
            WaitForPage(bWait);
        }

        public void GoBack(bool bWait)
        {
            Browser.Navigate().Back();
            WaitForPage(bWait);
        }

        public string GetLocationUrl()
        {
            return Browser.Url;
        }

        public string GetLocationName()
        {
            // Internet Explorer names a page without title by its address
            string sTitle = Browser.Title;
            return String.IsNullOrEmpty(sTitle) ? Browser.Url : sTitle;
        }

        public void CheckAndWaitForPageRefresh(int iSeconds)
        {
            // Wait until the page stays at one address and is loaded
            string sUrl = GetLocationUrl();
            // Returns after the first second in which the address matches the previous check and
            // the page is complete. A redirect at second 2 resets the address, so the earliest
            // return is then second 3. After iSeconds it returns without notice, and zero or less
            // returns at once.
            for (int i = 0; i < iSeconds; i++)
            {
                System.Threading.Thread.Sleep(1000);
                string sNowUrl = GetLocationUrl();
                if (sNowUrl.Equals(sUrl) && IsPageComplete())
                {
                    return;
                }
                sUrl = sNowUrl;
            }
        }

        /*************************************************************/
        // Page content                                              //
        /*************************************************************/
        public bool CheckPageForError(string sError)
        {
            // Case-sensitive substring search of the whole source, so tag, attribute and script
            // text match too.
            return Browser.PageSource.Contains(sError);
        }

        public bool CheckPageForMessage(string sMessage)
        {
            return CheckPageForError(sMessage);
        }

        /*************************************************************/
        // Controls                                                  //
        /*************************************************************/
        public void EditboxSet(string sName, string sValue)
        {
            IWebElement editbox = FindControl(sName);
            // Clearing first makes the value replace the old text; sValue must not be null, and an
            // empty value leaves the box empty.
            editbox.Clear();
            if (sValue.Length > 0)
            {
                editbox.SendKeys(sValue);
            }
        }

        public void EditboxClickAndSet(string sName, string sPath)
        {
            // A file box takes the path typed into it
            FindControl(sName).SendKeys(sPath);
        }

        public void ClickButton(string sName, bool bWait)
        {
            FindControl(sName).Click();
            WaitForPage(bWait);
        }

        public bool ClickLink(string sLink, bool bWait)
        {
            foreach (IWebElement link in Browser.FindElements(By.TagName("a")))
            {
                // The first link in page order whose text, href or outer HTML holds sLink is
                // clicked; a link without href is searched as empty.
                if (link.Text.Contains(sLink) ||
                    (link.GetAttribute("href") ?? "").Contains(sLink) ||
                    link.GetAttribute("outerHTML").Contains(sLink))
                {
                    link.Click();
                    WaitForPage(bWait);
                    return true;
                }
            }
            return false;
        }

        public bool ClickExactLink(string sText, bool bWait)
        {
            foreach (IWebElement link in Browser.FindElements(By.TagName("a")))
            {
                // Exact, case-sensitive match after trimming the link text.
                if (link.Text.Trim().Equals(sText))
                {
                    link.Click();
                    WaitForPage(bWait);
                    return true;
                }
            }
            return false;
        }

        public bool SetDropBoxSelectedValue(string sName, string sValue, bool bWait)
        {
            List<IWebElement> rgDropBox = FindControls(sName);
            if (rgDropBox.Count == 0)
            {
                return false;
            }
            // Only the first control found by name, or else by id, is searched.
            foreach (IWebElement option in rgDropBox[0].FindElements(By.TagName("option")))
            {
                // An option matches on its trimmed visible text or on its value attribute.
                if (option.Text.Trim().Equals(sValue) || sValue.Equals(option.GetAttribute("value")))
                {
                    option.Click();
                    WaitForPage(bWait);
                    return true;
                }
            }
            return false;
        }

        public void ExecuteJavaScript(string sScript, bool bWait)
        {
            ((IJavaScriptExecutor)Browser).ExecuteScript(sScript);
            WaitForPage(bWait);
        }

        /*************************************************************/
        // File lists                                                //
        /*************************************************************/
        public void GetFileNamesAndLinks(string[] rgFiles, string[] rgLinks, string[] rgTypes)
        {
            // The arrays are filled in page order up to the shortest of the links found, rgFiles
            // and rgLinks; slots past that keep what they held.
            ListFileNamesAndLinks(FindTypedLinks(rgTypes), rgFiles, rgLinks);
        }

        public void GetExactFileNames(string[] rgFiles, string[] rgTypes)
        {
            ListFileNamesAndLinks(FindTypedLinks(rgTypes), rgFiles, null);
        }

        public void GetFileNamesAndLinksWithoutFilter(string[] rgFiles, string[] rgLinks, string[] rgTypes, string sMarker)
        {
            // The first link of every table row that holds the marked control
            List<IWebElement> rgFirstLinks = new List<IWebElement>();
            // Rows are searched with all descendants, so a row holding a nested table also sees
            // the inner rows' controls and links.
            foreach (IWebElement row in Browser.FindElements(By.TagName("tr")))
            {
                if (HasMarkedControl(row, sMarker))
                {
                    // A row without a link lists no file
                    IList<IWebElement> rgRowLinks = row.FindElements(By.TagName("a"));
                    if (rgRowLinks.Count > 0)
                    {
                        rgFirstLinks.Add(rgRowLinks[0]);
                    }
                }
            }
            ListFileNamesAndLinks(rgFirstLinks, rgFiles, rgLinks);
        }

        public bool ClickIconButtonLink(string sFileName, string sIconName, bool bWait)
        {
            // In the row of the file's link, click the icon
            foreach (IWebElement row in Browser.FindElements(By.TagName("tr")))
            {
                foreach (IWebElement link in row.FindElements(By.TagName("a")))
                {
                    if (link.Text.Trim().Equals(sFileName))
                    {
                        // Any element with a src attribute in the same row counts as an icon.
                        foreach (IWebElement icon in row.FindElements(By.XPath(".//*[@src]")))
                        {
                            if (icon.GetAttribute("src").Contains(sIconName))
                            {
                                icon.Click();
                                WaitForPage(bWait);
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /*************************************************************/
        // Files                                                     //
        /*************************************************************/
        public void DownloadFile(string sUrl, string sPath)
        {
            using (WebClient client = new WebClient())
            {
                // Same session as the browser
                List<string> rgCookies = new List<string>();
                // WebClient has no share in the browser's cookies, so they are copied as
                // name=value pairs. Domain and path are ignored, and every cookie goes to sUrl.
                foreach (OpenQA.Selenium.Cookie cookie in Browser.Manage().Cookies.AllCookies)
                {
                    rgCookies.Add(cookie.Name + "=" + cookie.Value);
                }
                // Joined as "a=1; b=2".
                client.Headers.Add(HttpRequestHeader.Cookie, String.Join("; ", rgCookies));
                // An existing file at sPath is overwritten.
                client.DownloadFile(sUrl, sPath);
            }
        }

        public void CreateHtmlFileFromDocument(string sPath)
        {
            File.WriteAllText(sPath, Browser.PageSource);
        }

        public void CreateTextFileFromDocument(string sPath)
        {
            // Only the visible text of the body is written, not its markup.
            File.WriteAllText(sPath, Browser.FindElement(By.TagName("body")).Text);
        }

        public void Quit()
        {
            webDriver.Quit();
        }

        //***********************//
        // Private Class Methods //
        //***********************//
        private IWebDriver Browser
        {
            get { return webDriver.seleniumDriver; }
        }

        private List<IWebElement> FindControls(string sName)
        {
            // By name, else by id
            List<IWebElement> rgControls = new List<IWebElement>(Browser.FindElements(By.Name(sName)));
            if (rgControls.Count == 0)
            {
                rgControls.AddRange(Browser.FindElements(By.Id(sName)));
            }
            return rgControls;
        }

        private IWebElement FindControl(string sName)
        {
            List<IWebElement> rgControls = FindControls(sName);
            if (rgControls.Count == 0)
            {
                // Selenium's own exception type, so callers catch the same type as for any failed
                // find.
                throw new NoSuchElementException("No control named '" + sName + "' on the page");
            }
            return rgControls[0];
        }

        private List<IWebElement> FindTypedLinks(string[] rgTypes)
        {
            // Links whose text holds one of the types
            List<IWebElement> rgLinks = new List<IWebElement>();
            foreach (IWebElement link in Browser.FindElements(By.TagName("a")))
            {
                string sText = link.Text;
                foreach (string sType in rgTypes)
                {
                    // Null types are skipped; an empty type matches every link.
                    if (sType != null && sText.Contains(sType))
                    {
                        rgLinks.Add(link);
                        // A link that matches several types is added only once.
                        break;
                    }
                }
            }
            return rgLinks;
        }

        private static void ListFileNamesAndLinks(List<IWebElement> rgFound, string[] rgFiles, string[] rgLinks)
        {
            // Each link's trimmed text, and its outer HTML where links are asked for
            for (int k = 0; k < rgFound.Count && k < rgFiles.Length && (rgLinks == null || k < rgLinks.Length); k++)
            {
                rgFiles[k] = rgFound[k].Text.Trim();
                if (rgLinks != null)
                {
                    rgLinks[k] = rgFound[k].GetAttribute("outerHTML");
                }
            }
        }

        private static bool HasMarkedControl(IWebElement row, string sMarker)
        {
            foreach (IWebElement control in row.FindElements(By.XPath(".//*[@name or @id]")))
            {
                if ((control.GetAttribute("name") ?? "").Contains(sMarker) ||
                    (control.GetAttribute("id") ?? "").Contains(sMarker))
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsPageComplete()
        {
            // The script result can be null or another type, so the literal is on the left of
            // Equals.
            return "complete".Equals(((IJavaScriptExecutor)Browser).ExecuteScript("return document.readyState"));
        }

        private void WaitForPage(bool bWait)
        {
            // Wait, bounded, for the page to be loaded
            for (int i = 0; bWait && i < iPageWaitSeconds * 4 && !IsPageComplete(); i++)
            {
                System.Threading.Thread.Sleep(250);
            }
        }
    }
}
