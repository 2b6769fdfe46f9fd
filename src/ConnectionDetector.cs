/*
 * Reports whether the address from the CheckAccessUri setting can be reached. It sends a GET with
 * a 10 second timeout through HtmlPage and treats any WebException as unreachable. Abort forwards
 * to the same page, so another thread can cut short a pending check, which then returns false.
 */
using System;
using System.Text;
using System.Net;
using log4net;

using Obritix.MAXState.Services;

namespace Obritix.MAXState
{
    /// <summary>
    /// Provides tools to check availability of MAX portal
    /// </summary>
    /// <remarks>
    /// This component implements ability to abort connection attempt by another thread
    /// </remarks>
    public class ConnectionDetector
    {
        private const int cTimeout = 10 * 1000;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ConnectionDetector).Name);
        /// <summary>
        /// Parsed once, when the class is first used. A malformed setting makes the type
        /// initializer throw.
        /// </summary>
        private static readonly Uri cCheckAccessUri = new Uri(Properties.Settings.Default.CheckAccessUri);
        private HtmlPage _page;

        /// <summary />
        public ConnectionDetector()
        {
            _page = new HtmlPage(Encoding.GetEncoding(1251));
        }

        /// <summary>
        /// Check if it is possible to connect with default timeout
        /// </summary>
        /// <returns>True in case if it is possible</returns>
        public bool Detect()
        {
            Logger.Info(">Detect");

            var resultState = false;
            try
            {
                // The page body is discarded; only whether the request completed matters.
                // Exceptions other than WebException, such as a FormatException from a bad Date
                // header, propagate to the caller.
                _page.Get(cCheckAccessUri, cTimeout);
                resultState = true;
            }
            catch (WebException){}

            Logger.Info("<Detect - " + resultState);
            return resultState;
        }

        /// <summary>
        /// Instantly finish any operations in progress
        /// </summary>
        public void Abort()
        {
            Logger.Info(">Abort");

            _page.Abort();

            Logger.Info("<Abort");
        }
    }
}
