/*
 * Builds the log-in screen. It shows a header, then a scrolling column with the email or username
 * entry, the password entry, help text, a forgot-password button, the log-in button, a message
 * label and a busy spinner. The view model's IsBusy runs the spinner. Through the inverting
 * converter, IsBusy also decides whether the entries and the log-in button are enabled. The
 * message label takes its text and colour from MessageText and MessageColour. Pressing return in
 * the email field moves focus to the password field, and pressing return there runs the log-in
 * button's command.
 */
using System;
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace MimeTro.Core
{
	public class LoginPage : BaseView<LoginViewModel>
	{
		public override string ID {
			get { return "login"; }
		}

		Label helpText;

		public LoginPage ()
		{
			NavigationPage.SetHasNavigationBar (this, false);

			var header = HeaderLayout ("Log In", Colours.Blue, "Close");

			var layout = new RelativeLayout ();
			// The header spans the full width at the top. Its height is left null, so it keeps its
			// own size, which the scroll view's constraints below read.
			layout.Children.Add (header,
				Constraint.Constant (0), Constraint.Constant (0),
				Constraint.RelativeToParent (p => p.Width), null);

			var forgotPassword = new Button {
				BackgroundColor = Color.Transparent,
				Text = "FORGOT PASSWORD?",
				FontAttributes = FontAttributes.Bold,
				FontSize = FontSize.Medium,
				TextColor = Colours.Blue
			};
			forgotPassword.SetBinding (Button.CommandProperty, "ForgotPassword");

			var converter = new InvertBooleanConverter ();

			var emailEntry = EntryTextField ("Email or username", "Username", false, Keyboard.Email);
			// IsBusy goes through the inverter, so while IsBusy is true this field has IsEnabled
			// false.
			emailEntry.SetBinding (Entry.IsEnabledProperty, "IsBusy", converter: converter);

			var passwordEntry = EntryTextField ("Password", "Password", true);
			passwordEntry.SetBinding (Entry.IsEnabledProperty, "IsBusy", converter: converter);

			var loginButton = RoundedButton ("LOG IN", 200d, "Login");
			loginButton.SetBinding (Button.IsEnabledProperty, "IsBusy", converter: converter);

			emailEntry.Completed += (sender, e) => {
				passwordEntry.Focus ();
			};

			passwordEntry.Completed += (sender, e) => {
				// This runs the command directly instead of through a tap, so the Clicked handler
				// that unfocuses the password field does not run on this path.
				loginButton.Command.Execute (null);
			};

			loginButton.Clicked += (sender, e) => passwordEntry.Unfocus ();

			var loginIndicator = new ActivityIndicator {
				IsRunning = true
			};
			// Once a binding context is set, this binding replaces the IsRunning value given
			// above, so the spinner runs only while IsBusy is true.
			loginIndicator.SetBinding (ActivityIndicator.IsRunningProperty, "IsBusy");

			helpText = new Label {
				FontSize = FontSize.Small,
				Text = "Email or username? It's easy, adults login with email, children login with username.",
				TextColor = Colours.LightGreyLine,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				XAlign = TextAlignment.Center,
			};


			var loginMessage = new Label {
				FontSize = FontSize.SmallMedium,
				TextColor = Colours.Blue,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				LineBreakMode = LineBreakMode.WordWrap,
				XAlign = TextAlignment.Center
			};
			loginMessage.SetBinding (Label.TextProperty, "MessageText");
			loginMessage.SetBinding (Label.TextColorProperty, "MessageColour");

			var scroll = new ScrollView ();

			var stack = new StackLayout {
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = 30,
				Spacing = 0
			};
			stack.Children.Add (emailEntry);
			stack.Children.Add (GreyLineWithEntryText ());
			stack.Children.Add (Spacer ());
			stack.Children.Add (passwordEntry);
			stack.Children.Add (GreyLineWithEntryText ());
			stack.Children.Add (Spacer ());
			stack.Children.Add (helpText);
			stack.Children.Add (Spacer ());
			stack.Children.Add (forgotPassword);
			stack.Children.Add (Spacer ());
			stack.Children.Add (loginButton);
			stack.Children.Add (Spacer ());
			stack.Children.Add (loginMessage);
			stack.Children.Add (Spacer (5));
			stack.Children.Add (loginIndicator);

			scroll.Content = stack;

			// The scroll view sits right under the header and fills the rest of the page: with a
			// 600-high parent and an 80-high header, it starts at y 80 and is 520 high.
			layout.Children.Add (scroll,
				Constraint.RelativeToParent (p => 0),
				Constraint.RelativeToParent (p => header.Height),
				Constraint.RelativeToParent (p => p.Width),
				Constraint.RelativeToParent (p => p.Height - header.Height));

			Content = layout;
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
		}

		protected override bool OnBackButtonPressed ()
		{
			// Returning true consumes the back press, so the page can't be left while IsBusy is
			// true.
			if ((BindingContext as LoginViewModel).IsBusy) return true;
			return base.OnBackButtonPressed ();
		}

		/// <summary>
		/// This converter works one way only, since ConvertBack throws, so it fits bindings from
		/// the view model to the view. Values that are not bool pass through unchanged.
		/// </summary>
		private class InvertBooleanConverter : IValueConverter
		{
			public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				if (value is bool) {
					return !((bool)value);
				}

				return value;
			}

			public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				throw new NotSupportedException ();
			}
		}
	}
}
