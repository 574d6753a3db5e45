// WebDriver drives a browser through Selenium. On Windows that is Internet Explorer;
// elsewhere Internet Explorer cannot run, and Debian's Chromium (through chromedriver,
// headless) stands in for it.
using System;
using System.Xml;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.IE;

namespace WebEcs
{
    public class WebDriver
    {
        //************************//
        // Public Class Variables //
        //************************//
        public IWebDriver seleniumDriver;

        //*************************//
        // Private Class Variables //
        //*************************//
        private XmlTextWriter xmlCaptureWriter;

        //**********************//
        // Public Class Methods //
        //**********************//

        /*************************************************************/
        // Keeps the agent's capture writer for logging              //
        /*************************************************************/
        public void InitializeCaptureLog(XmlTextWriter xmlWriter)
        {
            xmlCaptureWriter = xmlWriter;
            WriteCaptureLog("Web Driver capture log initialized");
        }

        /*************************************************************/
        // Starts the browser with downloads to the given folder     //
        /*************************************************************/
        public void StartBrowser(string sDownloadDirectory)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                WriteCaptureLog("Starting Internet Explorer");
                seleniumDriver = new InternetExplorerDriver();
            }
            else
            {
                WriteCaptureLog("Starting Chromium, standing in for Internet Explorer");
                ChromeOptions options = new ChromeOptions();
                options.AddArguments("--headless", "--no-sandbox", "--disable-gpu", "--no-first-run",
                                     "--disable-background-networking", "--disable-component-update", "--disable-sync");
                options.AddUserProfilePreference("download.default_directory", sDownloadDirectory);
                ChromeDriverService service = ChromeDriverService.CreateDefaultService();
                service.SuppressInitialDiagnosticInformation = true;
                service.HideCommandPromptWindow = true;
                seleniumDriver = new ChromeDriver(service, options);
            }

            // Leave no browser behind, even when the agent is aborted
            AppDomain.CurrentDomain.ProcessExit += delegate { Quit(); };
            WriteCaptureLog("Browser started");
        }

        /*************************************************************/
        // Quits the browser                                         //
        /*************************************************************/
        public void Quit()
        {
            IWebDriver driver = seleniumDriver;
            seleniumDriver = null;
            if (driver != null)
            {
                driver.Quit();
            }
        }

        /*************************************************************/
        // Logs through the agent's capture writer                   //
        /*************************************************************/
        public void WriteCaptureLog(string sMessage)
        {
            if (xmlCaptureWriter != null)
            {
                WebEcsBase.WriteCaptureEntry(xmlCaptureWriter, sMessage, false);
            }
        }
    }
}
