/*
 * Shows a full screen form for adding a wish: a coloured header with a close label and a save
 * button bound to Save, a bold category label, and a bordered editor bound to Description that
 * starts with placeholder text. The label and editor are positioned relative to the page height
 * and to each other, and the status bar is hidden whenever the page appears.
 */
using Xamarin.Forms;

namespace MimeTro.Core
{
	public class EditWishPage : BaseView<EditWishViewModel>
	{
		public override string ID { get { return "kidszone.profile.editwishes"; } }
		public EditWishPage()
		{
			
			NavigationPage.SetHasNavigationBar(this, false);

			var headerLayout = HeaderLayout("Add a wish", Color.White, "Close");
			// Header background follows the view model's ItemColour.
			headerLayout.SetBinding(BackgroundColorProperty, "ItemColour");
			var next = new MimeTroExtendedButton{
				Image = "save.png",
				WidthRequest = 60,
				HeightRequest = 60,
				BackgroundColor = Color.Transparent
			};
			next.SetBinding(Button.CommandProperty, "Save");
			// Pins the save button to the right edge of the header, since X is header width minus
			// button width.
			headerLayout.Children.Add(next, Constraint.RelativeToParent(p => p.Width - next.Width), Constraint.RelativeToParent(p => 0));
			headerLayout.UpdateConstraints(next);

			var categoryLabel = new Label {
				FontAttributes = FontAttributes.Bold,
				FontSize = FontSize.Medium,
				TextColor = Colours.DarkText,
				LineBreakMode = LineBreakMode.WordWrap
			};
			categoryLabel.SetBinding(Label.TextProperty, "Category");

			var description = new CustomEditor {
				Text = "My wish",
				Font = Fonts.Medium(Fonts.Thin),
				Padding = new Thickness(20),
				BorderWidth = 1,
				BorderColor = Colours.LightGreyLine,
                CornerRadius = 2
			};
			description.SetBinding(Editor.TextProperty, new Binding("Description"));
			description.Focused += (sender, e) => {
				
				// Clears the placeholder only if it is still the exact default text, so typed text
				// survives refocusing.
				if (description.Text == "My wish")
				{
					description.Text = string.Empty;
				}
			};

			var mainLayout = new RelativeLayout();
			mainLayout.Children.Add(headerLayout, Constraint.Constant(0), Constraint.Constant(0),
				Constraint.RelativeToParent(p => p.Width));

			mainLayout.Children.Add(categoryLabel, 
				Constraint.RelativeToParent(p => (20)), 
				Constraint.RelativeToParent(p => (p.Height * 0.2f) + 30),
				Constraint.RelativeToParent(p => (p.Width - 40)));

			mainLayout.Children.Add(description,
				Constraint.RelativeToParent(p => 20),
				Constraint.RelativeToView(categoryLabel, (p, v) => v.Y + v.Height + 10),
				Constraint.RelativeToParent(p => (p.Width - 40)),
				Constraint.RelativeToParent(p => (p.Height * 0.2f)));
			
			Content = mainLayout;
		}




		protected override void OnAppearing()
		{
			base.OnAppearing();

			App.Instance.Platform.SetStatusBarHidden(true);
		}

	}
}
