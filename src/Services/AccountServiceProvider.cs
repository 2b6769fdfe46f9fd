/*
 * Hands out account-service objects bound to a client id, a password and a session, all sharing
 * one web page, by default an HtmlPage decoding koi8-r. Sharing the page keeps its cookies across
 * calls and lets Abort, called from another thread, stop the request in progress. Login sends no
 * request of its own; it only builds an AccountWebService and returns it.
 */
using System.Security;
using System.Text;
using log4net;

using Obritix.MAXState.Services.BussinessObjects;

namespace Obritix.MAXState.Services
{
    /// <summary>
    /// Provide login and authorization to the account web-service
    /// </summary>
    public class AccountServiceProvider
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AccountServiceProvider).Name);
        private IWebPage _servicePage;

        /// <summary>
        /// Create an instance
        /// </summary>
        /// <param name="servicePage">A web-page for access web-service</param>
        public AccountServiceProvider(IWebPage servicePage)
        {
            // The page is injected, so any IWebPage implementation can replace HtmlPage.
            _servicePage = servicePage;
        }

        /// <summary>
        /// Create an instance
        /// </summary>
        public AccountServiceProvider() : this(new HtmlPage(Encoding.GetEncoding("koi8-r")))
        {
        }

        /// <summary>
        /// Loggin to <see cref="AccountWebService"/> and checkin for an available service
        /// </summary>
        /// <param name="accountId">Client id number</param>
        /// <param name="password">User credentials</param>
        /// <param name="session">Session identifier</param>
        public IAccountService Login(uint accountId, SecureString password, SessionObject session)
        {
            Logger.Info(">Login");

            // The session is passed straight through; this provider neither checks nor renews its
            // expiry time.
            var accountService = new AccountWebService(_servicePage, accountId, password, session);
            
            Logger.Info("<Login");
            return accountService;
        }

        /// <summary>
        /// Instantly finish any HTML operations in progress
        /// </summary>
        public void Abort()
        {
            Logger.Info(">Abort");

            _servicePage.Abort();

            Logger.Info("<Abort");
        }
    }
}
