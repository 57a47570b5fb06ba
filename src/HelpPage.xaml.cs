/*
 * Fills the help and about page: captions come from localized resources, the help text from an
 * embedded resource picked by the thread culture with an en_US fallback, and the version from the
 * app manifest. The buy button follows App.IsTrial; it is recomputed on each arrival and whenever
 * App raises LicenceInfoChanged. The handler is subscribed in the constructor and removed only on
 * Back navigation. Tap handlers hand off to phone tasks for the store, reviews, email and the
 * browser.
 */
using System;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Threading;
using System.Globalization;
using System.IO;
using System.Reflection;
using Microsoft.Phone.Tasks;
using System.Xml.Linq;
using System.Windows;

namespace TempoStation
{
    public partial class HelpPage : PhoneApplicationPage
    {
        public HelpPage()
        {
            // The page unsubscribes when Back leaves it, so the App keeps no reference to a
            // page that is gone.
            InitializeComponent();

            (Application.Current as App).LicenceInfoChanged += LicenceInfoChanged;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The Help string heads the help pivot item and the About string the about item.
            this.HelpPivotItem.Header = AppResources.Help;
            this.AboutPivotItem.Header = AppResources.About;
            this.authorTxk.Text = AppResources.Author;
            this.rateButton.Content = AppResources.Review;
            this.contactButton.Content = AppResources.Contact;
            this.buyAppButton.Content = AppResources.Buy;

            // Recomputes the buy button on every arrival, so it matches the trial state even if
            // that changed while the page was hidden.
            ManageTrial();

            CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;
            // The culture name becomes part of a resource name, for example "fr-FR" turns into
            // "fr_FR" and looks up TempoStation.Resources.fr_FR.help.txt.
            string currentCultureId = currentCulture.ToString().Replace("-", "_");

            Stream stream;
            // The catch covers a lookup that throws; a missing resource instead returns null,
            // which the check below handles.
            try
            {
                stream =
                     Assembly.GetExecutingAssembly().GetManifestResourceStream(String.Format(
                      "TempoStation.Resources.{0}.help.txt", currentCultureId));
            }
            catch (Exception)
            {
                stream =
                     Assembly.GetExecutingAssembly().GetManifestResourceStream(
                     "TempoStation.Resources.en_US.help.txt");

            }

            if (stream == null)
                stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TempoStation.Resources.en_US.help.txt");

            // If even the en_US resource is missing, the method stops here and the help text,
            // title and version are not set.
            if (stream == null)
                return;

            using StreamReader reader = new StreamReader(stream);
            // The using declaration disposes the reader, and with it the stream, when the method
            // ends.
            string help = reader.ReadToEnd();

            this.txkHelp.Text = help;

            ApplicationTitle2.Text = "STATION\tfree";

            this.buyAppButton.Visibility = System.Windows.Visibility.Visible;

            // The relative path loads the manifest packaged with the app.
            XElement root = XDocument.Load("WMAppManifest.xml").Root;
            XElement app = root.Element("App");

            Version version = new Version(app.Attribute("Version").Value);

            txkVersion.Text = string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Only Back ends the page; a forward navigation keeps it on the back stack, so it
            // stays subscribed.
            if (e.NavigationMode == NavigationMode.Back)
                (Application.Current as App).LicenceInfoChanged -= LicenceInfoChanged;
        }

        private void Button_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Opens the store detail page for the content identifier given below.
            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
            marketplaceDetailTask.ContentIdentifier = "YOUR_APP_ID";
            marketplaceDetailTask.ContentType = MarketplaceContentType.Applications;
            marketplaceDetailTask.Show();
        }


        private void Button_Tap_1(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // With no identifier set, the review task targets the running app.
            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
            marketplaceReviewTask.Show();
        }

        private void LicenceInfoChanged(object sender, EventArgs e)
        {
            // App raises this event only when IsTrial actually changes value.
            ManageTrial();
        }
        private void ManageTrial()
        {

            // Shown while the app reports a trial licence, collapsed otherwise.
            this.buyAppButton.Visibility =
            (Application.Current as App).IsTrial ? Visibility.Visible : Visibility.Collapsed;

        }

        private void contactButton_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Opens a prefilled mail draft; the user still chooses whether to send it.
            EmailComposeTask emailComposeTask = new EmailComposeTask();

            emailComposeTask.To = "contact@mail.example";
            emailComposeTask.Subject = "TempoStation feedback/request";
            emailComposeTask.Show();
        }

        private void Youtube_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Hands the link to the external browser, leaving the app.
            WebBrowserTask webBrowserTask = new WebBrowserTask();
            webBrowserTask.Uri = new Uri("http://www.youtube.com/user/examplechannel");
            webBrowserTask.Show();
        }

        private void Soundcloud_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            WebBrowserTask webBrowserTask = new WebBrowserTask();
            webBrowserTask.Uri = new Uri("https://soundcloud.com/exampleartist");
            webBrowserTask.Show();
        }
    }
}
