/*
 * Feeds AccountWebService and AccessWebService fixed HTML through a local IWebPage and checks that
 * pages breaking their rules make the constructor throw MAXStateException. The page is read during
 * construction, so each case is a single constructor call.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Obritix.MAXState;
using Obritix.MAXState.Services;
using Xunit;

namespace MAXState.Tests
{
    /// <summary>Rules of reading the service pages that the stand-in's pages never break.</summary>
    public class ParseTests
    {
        /// <summary>
        /// Answers every Get and Post with the same Content whatever the address or form data.
        /// </summary>
        private class Page : IWebPage
        {
            public string Content;
            public CookieCollection Cookies { get; set; } = new CookieCollection();
            public DateTime LastRequested { get { return DateTime.Now; } }
            public void Abort() { }
            public string Get(Uri page, int millisecondsTimeout) { return Content; }
            public string Post(Uri page, IDictionary<string, string> data, int millisecondsTimeout) { return Content; }
        }

        public ParseTests()
        {
            // The service addresses point at the stand-in before a service reads them.
            Stand.Reset();
        }

        /// <summary>
        /// A minimal statistics page: the account number in bold inside the form, and the balance
        /// in the cell after its caption.
        /// </summary>
        private static string Statistics(string account, string balance)
        {
            return "<html><body><form action=\"index.cgi\"><table><tr><td><b>" + account + "</b></td></tr></table></form>"
                + "<table><tr><td>Баланс Вашего счета:</td><td>" + balance + "</td></tr></table></body></html>";
        }

        [Fact]
        public void AccountPage_OfAnotherAccount_OrWithAWholeBalance_IsRefused()
        {
            var other = Assert.Throws<MAXStateException>(() => new AccountWebService(new Page { Content = Statistics("1002", "1.00 Рублей") }, 1001, Utils.ToSecureString("x"), null));
            Assert.Contains("accountId does not match", other.Message);
            // The right account with a whole balance of 100 is refused too, so the balance must
            // have a fractional part.
            var whole = Assert.Throws<MAXStateException>(() => new AccountWebService(new Page { Content = Statistics("1001", "100 Рублей") }, 1001, Utils.ToSecureString("x"), null));
            Assert.Contains("balance", whole.Message);
        }

        [Fact]
        public void AccessPage_WithoutTheIP_IsRefused()
        {
            // The page states access but gives no IP address.
            var page = new Page { Content = "<html><body><p>Доступ в Интернет: <b>открыт</b></p></body></html>" };
            Assert.Throws<MAXStateException>(() => new AccessWebService(page, Utils.ToSecureString("x")));
        }
    }
}
