/*
 * Hands out access-service objects that all share one web page, by default an HtmlPage decoding
 * koi8-r. Because the page is shared, the cookies it keeps carry over between logins, and Abort
 * can stop whatever request the page is running. Login only constructs AccessWebService around the
 * page and the password; any network work happens inside that class.
 */
using System.Text;
using System.Security;
using log4net;

using Obritix.MAXState.Services.BussinessObjects;

namespace Obritix.MAXState.Services
{
    /// <summary>
    /// Provides logging and authorization on the access web-service
    /// </summary>
    public class AccessServiceProvider
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AccessServiceProvider).Name);
        private IWebPage _servicePage;

        /// <summary>
        /// Create instance
        /// </summary>
        /// <param name="servicePage">Web-page for access service</param>
        public AccessServiceProvider(IWebPage servicePage)
        {
            _servicePage = servicePage;
        }

        /// <summary>
        /// Create instance
        /// </summary>
        public AccessServiceProvider() : this(new HtmlPage(Encoding.GetEncoding("koi8-r")))
        {
        }

        /// <summary>
        /// Loggin to <see cref="AccessWebService"/>
        /// </summary>
        /// <param name="password">User credentials</param>
        public IAccessService Login(SecureString password)
        {
            Logger.Info(">Login");

            // Each call builds a new service object over the same page instance, and the password
            // is passed on unchanged.
            var accessService = new AccessWebService(_servicePage, password);

            Logger.Info("<Login");
            return accessService;
        }

        /// <summary>
        /// Instantly finish any HTML operations in progress
        /// </summary>
        public void Abort()
        {
            Logger.Info(">Abort");

            // Abort reaches the shared page, so it cancels the request of whichever service object
            // is using that page at the moment.
            _servicePage.Abort();

            Logger.Info("<Abort");
        }
    }
}
