/*
 * Supplies update-service objects over one UTF-8 HtmlPage, so the update check and the download in
 * AppUpdater share its cookies and Abort can cancel the active request. Login only builds an
 * UpdateWebService around that page and sends no request itself.
 */
using System.Text;
using log4net;

namespace Obritix.MAXState.Services
{
    /// <summary>
    /// Provides serivce related with update management
    /// </summary>
    public class UpdateServiceProvider
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(UpdateServiceProvider).Name);
        private IWebPage _servicePage;

        /// <summary />
        public UpdateServiceProvider()
        {
            // Creating the page also installs its certificate check for the whole process.
            _servicePage = new HtmlPage(Encoding.UTF8);
        }

        /// <summary>
        /// Loggin to <see cref="UpdateWebService"/> and checkin for an updates
        /// </summary>
        public IUpdateService Login()
        {
            Logger.Info(">Login");

            var updateService = new UpdateWebService(_servicePage);

            Logger.Info("<Login");
            return updateService;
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
