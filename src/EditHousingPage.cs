/*
 * Builds a screen for editing housing dates: a calendar bound to the view model's selected housing
 * dates and colour, with recurring days marked by asking the view model, then a centred caption,
 * the child name, a row of child avatars, a repeating-event button and two onboarding hints. The
 * content sits in a RelativeLayout inside a scroll view, and an outer RelativeLayout lets the tick
 * hint float above the scrolling content. Calendar events pass the shown month and tapped dates to
 * the view model, and the toolbar save item runs its Save command. OnAppearing fades in the hints
 * the view model asks for and fills the avatar row once; OnDisappearing resets the hints' opacity
 * so they can fade in again next time.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;


namespace MimeTro.Core
{
	public class EditHousingPage : BaseView<EditHousingViewModel>
	{
		#region Variables

		/// <summary>
		/// Row of child avatars; empty after construction and filled only when OnAppearing finds it
		/// empty, so returning to the page adds no duplicates.
		/// </summary>
		readonly StackLayout profileStackChildren;

		/// <summary>
		/// Added to the outer container rather than the scrolled one, so it stays pinned at the top
		/// while the content scrolls.
		/// </summary>
		readonly RelativeLayout hintTickIconLayout;

		/// <summary>
		/// Added to the scrolled container, so it moves with the content.
		/// </summary>
		readonly RelativeLayout hintChildIconLayout;

		/// <summary>
		/// Kept as a field so OnBindingContextChanged can recolour it after construction.
		/// </summary>
		readonly Button btnAddRepeatingEvent;

		public override string ID
		{
			get { return "diary.housing.edit"; }
		}

		#endregion

		public EditHousingPage()
		{
			#region Page Setup

			Title = "Edit Housing";

			#endregion Page Setup

			#region Initialization
						
			RelativeLayout container = new RelativeLayout { VerticalOptions = LayoutOptions.FillAndExpand };
			container.Padding = new Thickness (0, 0, 0, 20);

			// The calendar's date range and colours are fixed in CreateCustomCalendarView; only
			// the selected dates and their colour come from bindings.
			var calendarView = CreateCustomCalendarView();

			calendarView.DateSelected += this.Calendar_DateSelected;
			calendarView.MonthChanged += this.Calendar_MonthChanged;

			// String paths are resolved against the binding context, so they must match the view
			// model's property names.
			calendarView.SetBinding(CustomCalendarView.SelectedDatesProperty, "SelectedHousingDates");
			calendarView.SetBinding(CustomCalendarView.SelectedDatesBackgroundColorProperty, "SelectedHousingColour");
			                      
			// Ask the view model which housing days are recurring so they are marked
			calendarView.IsDayMarkedDelegate = (day) => { return ViewModel.IsHousingRecurring(day); };

			// Full width from the top of the scrolled content; the height comes from
			// CustomCalendarViewHeightRequest rather than from the parent.
			container.Children.Add(calendarView,
				Constraint.RelativeToParent((p) => { return 0; }),
				Constraint.RelativeToParent((p) => { return 0; }),
				Constraint.RelativeToParent((p) => { return p.Width; }),
				Constraint.RelativeToParent((p) => { return CustomCalendarViewHeightRequest; })
			);

			// Android only: grey rules drawn over the calendar, one 40 below its top, six more
			// below that and one at its bottom edge.
			if(Device.OS == TargetPlatform.Android)
			{
				container.Children.Add(LayoutExtensions.GreyLine(),
					Constraint.RelativeToParent((p) => { return 0; }), 
					Constraint.RelativeToView(calendarView, (p,v) => { return v.Y + 40; }),
					Constraint.RelativeToParent((p) => { return p.Width; })
				);

				for (int i = 0; i < 6; i++) 
				{
					// Copied into a local because every lambda would otherwise share the loop
					// variable and read its final value 6, putting all six lines at Y+360; with
					// the copy they land at Y+60, Y+110 and so on up to Y+310.
					int extra = 50 * i;
					container.Children.Add(LayoutExtensions.GreyLine(),
						Constraint.RelativeToParent((p) => { return 0; }), 
						Constraint.RelativeToView(calendarView, (p,v) => { return v.Y + 40 + 20 + extra; }),
						Constraint.RelativeToParent((p) => { return p.Width; })
					);
				}

				container.Children.Add(LayoutExtensions.GreyLine(),
					Constraint.RelativeToParent((p) => { return 0; }), 
					Constraint.RelativeToView(calendarView, (p,v) => { return v.Y + v.Height; }),
					Constraint.RelativeToParent((p) => { return p.Width; })
				);

			}

			Label summaryLabel = new Label{
				Text = "Currently assigning housing dates for",
				TextColor = Colours.DarkText,
				FontFamily = FontFamily.Light,
				FontSize = FontSize.Medium
			};

			// Centred by x = (parent width − label width) / 2, which depends on the label's
			// measured width.
			container.Children.Add(summaryLabel,
				xConstraint: Constraint.RelativeToParent((p) => { return (p.Width - summaryLabel.Width) * 0.5; }), 
				yConstraint: Constraint.RelativeToView(calendarView, (p, v) => { return v.Y + v.Height + 10; })
			);

			container.UpdateConstraints (summaryLabel);

			Label childNameLabel = new Label{
				Text = "Any Child",
				TextColor = Colours.DarkText,
				FontFamily = FontFamily.Condensed,
				FontSize = FontSize.MediumLarge,
				HorizontalTextAlignment = TextAlignment.Center
			};

			// The binding replaces the "Any Child" placeholder text once the context supplies
			// SelectedChildName.
			childNameLabel.SetBinding (Label.TextProperty, "SelectedChildName");

			container.Children.Add(childNameLabel,
				xConstraint: Constraint.RelativeToParent((p) => { return (p.Width - childNameLabel.Width) * 0.5; }), 
				yConstraint: Constraint.RelativeToView(summaryLabel, (p, v) => { return v.Y + v.Height + 10; })
			);

			container.UpdateConstraints (childNameLabel);
			
			profileStackChildren = new StackLayout {
				Orientation = StackOrientation.Horizontal
			};

			// Filled with the children's icons in OnAppearing
			container.Children.Add(profileStackChildren,
				xConstraint: Constraint.RelativeToParent((p) => { return (p.Width - profileStackChildren.Width) * 0.5; }), 
				yConstraint: Constraint.RelativeToView(childNameLabel, (p, v) => { return v.Y + v.Height; })
			);

			container.UpdateConstraints (profileStackChildren);

			btnAddRepeatingEvent = RoundedButton("Add Repeating Event", 220, "AddRepeatingEvent");

			container.Children.Add(btnAddRepeatingEvent,
				xConstraint: Constraint.RelativeToParent((p) => { return (p.Width - btnAddRepeatingEvent.Width) * 0.5; }), 
				yConstraint: Constraint.RelativeToView(profileStackChildren, (p, v) => { return v.Y + v.Height + 10; })
			);

			container.UpdateConstraints (btnAddRepeatingEvent);

			// Hint shown over the children icons
			hintChildIconLayout = OnboardingHintLayout("ChildIconHintText", "ShowChildIconHint", true);

			// Starts at 10% of the width and spans 85% of it, at a constant offset of 276 from the
			// top rather than relative to the avatar row.
			container.Children.Add(hintChildIconLayout,
				xConstraint: Constraint.RelativeToParent((p) => { return p.Width * 0.1f;}),
				yConstraint: Constraint.RelativeToParent((p) => { return 276; }),
				widthConstraint: Constraint.RelativeToParent((p) => { return p.Width * 0.85f; }),
				heightConstraint: Constraint.RelativeToParent((p) => { return 120; })
			);

			// Outer container so that we can put the tick icon hint above the scroll view
			RelativeLayout calendarContainer = new RelativeLayout ();

			var scrollView = new XLabs.Forms.Controls.ExtendedScrollView {
				Content = container
			};

			// The scroll view fills the outer container, so the whole page scrolls as one.
			calendarContainer.Children.Add (scrollView,
				xConstraint: Constraint.Constant (0),
				yConstraint: Constraint.Constant (0),
				widthConstraint: Constraint.RelativeToParent ((p) => {
					return p.Width;
				}),
				heightConstraint: Constraint.RelativeToParent ((p) => {
					return p.Height;
				})
			);

			hintTickIconLayout = OnboardingHintLayout("TickIconHintText", "ShowTickIconHint", false);
			// Right-aligned with a 10 unit margin, using the hint's own laid-out width; it is half
			// the parent's width and 120 high.
			calendarContainer.Children.Add(hintTickIconLayout, 
				xConstraint: Constraint.RelativeToParent((p) => { return p.Width - hintTickIconLayout.Width - 10; }),
				yConstraint: Constraint.RelativeToParent((p) => { return 0; }),
				widthConstraint: Constraint.RelativeToParent((p) => { return p.Width * 0.5f; }),
				heightConstraint: Constraint.RelativeToParent((p) => { return 120; })
			);
			calendarContainer.UpdateConstraints (hintTickIconLayout);

			Content = calendarContainer;

			#endregion Initialization

			var toolbarDone = new ToolbarItem {
				Icon = "save.png"
			};
                                               
			// The save icon runs the view model's Save command through the binding.
			toolbarDone.SetBinding (MenuItem.CommandProperty, "Save");

			ToolbarItems.Add (toolbarDone);
		}


		#region Events

		protected override void OnBindingContextChanged ()
		{
			base.OnBindingContextChanged ();

			// Set after the base call, so it reapplies every time the binding context changes.
			btnAddRepeatingEvent.BackgroundColor = Colours.Mustard;
		}

		protected override async void OnAppearing ()
		{
			base.OnAppearing ();

			// Each hint gets one tap recogniser that fades it out over 250 ms and then hides it;
			// the Any check stops a second recogniser being added on later appearances.
			if (ViewModel.ShowTickIconHint) {
			
				if (!hintTickIconLayout.GestureRecognizers.Any ()) {
					hintTickIconLayout.GestureRecognizers.Add(new TapGestureRecognizer { 
						NumberOfTapsRequired = 1, 
						Command = StraightJacket.PrimaryUIAction (async ()=>{
							await hintTickIconLayout.FadeTo(0, 250);
							hintTickIconLayout.IsVisible = false;
						}, false)
					});
				}

				// Awaited, so the child hint only starts fading in after this fade ends.
				await hintTickIconLayout.FadeTo (1, 250);

			}

			if (ViewModel.ShowChildIconHint) {

				if (!hintChildIconLayout.GestureRecognizers.Any ()) {
					hintChildIconLayout.GestureRecognizers.Add(new TapGestureRecognizer { 
						NumberOfTapsRequired = 1, 
						Command = StraightJacket.PrimaryUIAction (async ()=>{
							await hintChildIconLayout.FadeTo(0, 250);
							hintChildIconLayout.IsVisible = false;
						}, false)
					});
				}

				await hintChildIconLayout.FadeTo (1, 250);

			}
				
			// Yields once before the avatars are built, after any hint fades have finished.
			await Task.Delay (1);

			// ViewModel and Children are checked for null here, but the hint checks above already
			// read ViewModel.
			if (profileStackChildren.Children.Count < 1 && ViewModel != null && ViewModel.Children != null) {
				
				foreach (var child in ViewModel.Children) {
					
					var imageChild = new ExtendedCircleImage {
						Aspect = Aspect.AspectFit,
						Source = child.AvatarUri,
						BorderColor = child.BorderColour,
						BorderWidth = Device.OnPlatform<int>(2, 10, 2),
						WidthRequest = 50,
						HeightRequest = 50
					};

					// The selected child is fully opaque and the others are dimmed to 0.4; this
					// runs only when the row is built.
					imageChild.Opacity = child.UserID == ViewModel.SelectedChildID ? 1.0f : 0.4f;

					profileStackChildren.Children.Add (imageChild);
					// Yielding after each avatar lets each one appear in turn instead of all at
					// once.
					await Task.Delay (1);

				}
			}
		}

		protected override void OnDisappearing ()
		{
			// Reset to transparent so that the next OnAppearing fades from 0 to 1 again.
			hintTickIconLayout.Opacity = 0f;
			hintChildIconLayout.Opacity = 0f;

			base.OnDisappearing ();
		}

		void Calendar_MonthChanged (object sender, DateTime e)
		{
			Logger.Debug ("EditHousingPage", "Calendar_MonthChanged {0}", e);
			// Tells the view model which month the calendar now shows.
			ViewModel.SelectedMonth = e;
		}

		async void Calendar_DateSelected (object sender, DateTime e)
		{
			Logger.Debug ("EditHousingPage", "Calendar_DateSelected {0}", e);
			// The view model decides what a tap on a date means; this handler only logs and awaits
			// it.
			await ViewModel.ValidateCustomDate(e);
		}

		#endregion


		#region Private Methods

		/// <summary>
		/// The range runs from the first day of the month twelve months before now to the last day
		/// of the month twelve months after, taken from DateTime.Now when the page is built.
		/// </summary>
		private static CustomCalendarView CreateCustomCalendarView()
    {
			return new CustomCalendarView
      {
				MinDate = CustomCalendarView.FirstDayOfMonth(DateTime.Now.AddMonths(-12)),
            MaxDate = CustomCalendarView.LastDayOfMonth(DateTime.Now.AddMonths(12)),

            SelectionBackgroundStyle = CustomCalendarView.BackgroundStyle.CircleFill,
            SelectedDateBackgroundColor = Colours.Blue,
				SelectedDateForegroundColor = Color.White,

            SelectionDatesBackgroundStyle = CustomCalendarView.BackgroundStyle.CircleFill,
            SelectedDatesBackgroundColor = Colours.DiarySelectedBackgroundGrey,
            SelectedDatesForegroundColor = Colours.DarkText,
            SelectedDatesInactiveBackgroundColor = Colours.DiaryBackground,
            SelectedDatesInactiveForegroundColor = Colours.LightGrey,

            TodayBackgroundStyle = CustomCalendarView.BackgroundStyle.CircleFill,
            TodayDateBackgroundColor = Colours.DiaryTodayBackgroundGrey,
            TodayDateForegroundColor = Color.White,

            NavigationArrowsColor = Colours.LightGreyLine,
            ShowNavigationArrows = true,

            MonthTitleFont = Font.SystemFontOfSize(NamedSize.Large),
            MonthTitleBackgroundColor = Color.White,
            MonthTitleForegroundColor = Colours.DarkText,

            DayOfWeekLabelBackgroundColor = Colours.DiaryBackground,
            DayOfWeekLabelForegroundColor = Colours.DarkText,
				DayOfWeekLabelFont = Font.SystemFontOfSize(NamedSize.Small),

            HighlightedDateBackgroundColor = Colours.DiaryBackground,
            HighlightedDateForegroundColor = Colours.LightGrey,

            InactiveDateBackgroundColor = Colours.DiaryBackground,
            InactiveDateForegroundColor = Colours.LightGrey,

            DateLabelFont = Font.SystemFontOfSize(NamedSize.Large),
            DateBackgroundColor = Colours.DiaryBackground,
            DateForegroundColor = Colours.DarkText,
            TextColor = Colours.DarkText,

				EnableDayOfWeekSelection = true,
            DateSeparatorColor = Colours.LightGrey,
				BackgroundColor = Colours.DiaryBackground,

            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
		}

		#endregion
	}
}
