/*
 * Shows a prompt inside a Popup supplied by the caller, either urging a trial user to buy the app
 * or asking for a rating. The constructor stores the popup and the mode, builds the markup, sets
 * the texts and makes the control the data context of its two root elements. Every button handler
 * ends in ClosePopup, which hides the popup. Before that, the Yes button opens the marketplace
 * detail page in trial mode or the review page otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace TempoStation
{
    /// <summary>
    /// Popup message asking to purchase or rate the app
    /// </summary>
    public partial class PopupMessage : UserControl
	{
    
		#region DependencyProperties

		/// <summary>
		/// Defaults to Landscape when never set, and is reachable from bindings because the
		/// constructor makes the control its own DataContext.
		/// </summary>
		public static readonly DependencyProperty PageOrientationProperty = DependencyProperty.Register("PageOrientation",
																																typeof(PageOrientation),
																																typeof(PopupMessage),
																																new PropertyMetadata(PageOrientation.Landscape));

		public PageOrientation PageOrientation
		{
			get { return (PageOrientation)GetValue(PageOrientationProperty); }
			set { SetValue(PageOrientationProperty, value); }
		}

		#endregion

		readonly System.Windows.Controls.Primitives.Popup _popup;
		readonly bool _isTrialMessage;

		public PopupMessage(System.Windows.Controls.Primitives.Popup popup, bool isTrialMessage)
		{
			_popup = popup;
		    _isTrialMessage = isTrialMessage;

            // Must run before LocalizeUI and the visibility change, because the named elements
            // those steps touch are created here.
            InitializeComponent();
            LocalizeUI();

            if (_isTrialMessage)
            {
                btnDontAskAgain.Visibility = Visibility.Collapsed;
            }

            mainGrid.DataContext = this;
			mainBorder.DataContext = this;
		}

        /// <summary>
        /// Overwrites whatever text the markup gave these three elements with fixed strings.
        /// </summary>
        private void LocalizeUI()
        {
            txtTrial.Text = "Support this app and remove time limit and ads!";
            btnOk.Content = "Yes";
            btnNo.Content = "No thanks";
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
		{
            //purchase or rate the app
            //--------------------------
            if (_isTrialMessage)
            {
                var marketplaceDetailTask = new MarketplaceDetailTask
                {
                    ContentIdentifier = null,		//open this app in the marketplace
                };
                marketplaceDetailTask.Show();
            }
            else
            {
                var review = new MarketplaceReviewTask();
                review.Show();
            }

            ClosePopup();
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
		{
            ClosePopup();
        }

        /// <summary>
        /// A null popup is tolerated, and closing then does nothing.
        /// </summary>
        private void ClosePopup()
        {
            //this removes the empty popup message
            if (_popup != null)
            {
                _popup.IsOpen = false;
            }
        }

        private void BtnDontAskAgain_OnClick(object sender, RoutedEventArgs e)
        {
            ClosePopup();
        }
    }
}
