/*
 * Builds a two-mode diary screen whose children are all positioned by relative constraints. In the
 * events mode a calendar sits above a banner and a repeated event list; in the housing mode a
 * non-interactive calendar that marks recurring days sits above child and parent avatar pickers.
 * Both scroll views share one content layout with a 40-unit strip of two toggle buttons at the
 * bottom. ToggleButtons is the single switch that swaps the visible scroll view, the title, the
 * toolbar, the ViewModel flag and the hint fades. OnAppearing wires the tap-to-dismiss hints once
 * and then reapplies the mode stored in the ViewModel.
 */
using System;
using System.Runtime;
using System.Threading.Tasks;
using Newtonsoft.Json.Bson;
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace MimeTro.Core
{
	/// <summary>
	/// Page bound to a DiaryViewModel through BaseView; binding paths used below such as
	/// "SelectedDate" and "SelectedHousingDates" resolve against that model.
	/// </summary>
	public class DiaryPage : BaseView<DiaryViewModel>
	{
		/// <summary>
		/// Kept as a field because the scroll-snapping logic measures its Height to decide where to
		/// snap.
		/// </summary>
		CustomCalendarView calendarEvents;
		RepeaterView<DiaryEventItemModel> eventsRepeater;
		/// <summary>
		/// Scroll view for the events mode; its Scrolled event drives the snap-to-calendar or
		/// snap-to-list behaviour.
		/// </summary>
		ExtendedScrollView eventScrollView;

		/// <summary>
		/// Scroll view for the housing mode; it is added to the content layout before the events
		/// view, so it starts underneath and is also made transparent until ToggleButtons shows it.
		/// </summary>
		ExtendedScrollView housingScrollView;

		/// <summary>
		/// The four hint layouts are faded in and out by OnAppearing, OnDisappearing and
		/// ToggleButtons; the add and tabs hints belong to the events mode, the edit and user hints
		/// to the housing mode.
		/// </summary>
		readonly RelativeLayout hintAddIconLayout;
		readonly RelativeLayout hintTabsLayout;
		readonly RelativeLayout hintEditIconLayout;
		readonly RelativeLayout hintUserIconLayout;
		readonly RelativeLayout bannerLayout;

        /// <summary>
        /// Root layout holding both scroll views, the toggle strip and the hints; ConfigureButtons
        /// adds to it, so it must exist before that call.
        /// </summary>
        RelativeLayout contentLayout;

		/// <summary>
		/// Bottom toggle buttons; ToggleButtons recolours both on every switch so exactly one looks
		/// active.
		/// </summary>
		ExtendedButton toggleEvents;
		ExtendedButton toggleHousing;

		/// <summary>
		/// ScrollY from the previous Scrolled event, used to get the scroll direction and step
		/// size.
		/// </summary>
		double lastScrollY;
		/// <summary>
		/// Set while a programmatic ScrollToAsync is running so the Scrolled events it raises are
		/// ignored instead of triggering another snap.
		/// </summary>
		bool isScrolling;

		/// <summary>
		/// Fixed identifier for this page, returned as "diary".
		/// </summary>
		public override string ID
		{
			get { return "diary"; }
		}

		/// <summary>
		/// Builds every view up front; nothing is rebuilt later, only shown, hidden or faded.
		/// </summary>
		public DiaryPage()
		{
			Title = "Diary: Events";

			// Both calendars forward MonthChanged to the same ViewModel method, so the model is
			// told about a month change whichever mode is on screen.
			calendarEvents = EventsCalendarView();
			calendarEvents.MonthChanged += (sender, e) =>
			{
				Logger.Debug("DiaryPage", "MonthChanged {0} EVENTS!", e);
				ViewModel.MonthChanged(e);
			};
			// The single selected day and the set of days with events come from the ViewModel
			// through bindings.
			calendarEvents.SetBinding(CustomCalendarView.SelectedDateProperty, "SelectedDate");
			calendarEvents.SetBinding(CustomCalendarView.SelectedDatesProperty, "SelectedEventDates");

			var calendarHousing = HousingCalendarView();
			calendarHousing.MonthChanged += (sender, e) =>
			{
				Logger.Debug("DiaryPage", "MonthChanged {0} HOUSING!", e);
				ViewModel.MonthChanged(e);
			};
			// The housing calendar asks the ViewModel per date whether a day is marked, using the
			// recurring housing rule rather than a bound list.
			calendarHousing.IsDayMarkedDelegate = (DateTime arg) => ViewModel.IsHousingRecurring(arg);
			calendarHousing.SetBinding(CustomCalendarView.SelectedDatesProperty, "SelectedHousingDates");
			calendarHousing.SetBinding(CustomCalendarView.SelectedDatesBackgroundColorProperty, "SelectedHousingColour");

			eventsRepeater = new RepeaterView<DiaryEventItemModel>();
			// The list of events is rendered by the repeater with one DiaryEventViewCell per item
			// in vm.Events.
			eventsRepeater.SetBinding<DiaryViewModel>(RepeaterView<DiaryEventItemModel>.ItemsSourceProperty, vm => vm.Events);
			eventsRepeater.ItemTemplate = new DataTemplate(typeof (DiaryEventViewCell));

		    // create 2 layouts side by side, each containing relative layout
            // which contains an avatar and name
		    RelativeLayout leftPickerLayout = new RelativeLayout();
            RelativeLayout rightPickerLayout = new RelativeLayout();

            Label leftAvatarLabel = new Label()
            {
                Text = "Any Child",
                TextColor = Colours.DarkText,
                FontFamily = FontFamily.Condensed,
                FontSize = FontSize.MediumLarge,
                XAlign = TextAlignment.Center
            };
			// The binding replaces the "Any Child" placeholder text whenever SelectedChild
			// provides a first name.
			leftAvatarLabel.SetBinding(Label.TextProperty, "SelectedChild.FirstName");

		    Label rightAvatarLabel = new Label()
		    {
		        Text = "Me",
		        TextColor = Colours.DarkText,
		        FontFamily = FontFamily.Condensed,
		        FontSize = FontSize.MediumLarge,
		        XAlign = TextAlignment.Center
		    };
		    rightAvatarLabel.SetBinding(Label.TextProperty, "SelectedParent.FirstName");

		    Label leftDescLabel = new Label()
		    {
		        Text = "Show when",
		        TextColor = Colours.LightGrey,
		        FontSize = FontSize.Small
		    };

		    Label rightDescLabel = new Label()
		    {
		        Text = "stays with",
		        TextColor = Colours.LightGrey,
		        FontSize = FontSize.Small
		    };
            
            // Description label sits at 10,10 and the name label goes 5 units below its bottom, so
            // the name moves if the description's height changes.
            leftPickerLayout.Children.Add(leftDescLabel, x: () => 10, y: () => 10);
            leftPickerLayout.Children.Add(leftAvatarLabel, 
                xConstraint: Constraint.RelativeToParent(p => 10),
                yConstraint: Constraint.RelativeToView(leftDescLabel, (p, v) => v.Y + v.Height + 5));

            rightPickerLayout.Children.Add(rightDescLabel, x: () => 10, y: () => 10);
            rightPickerLayout.Children.Add(rightAvatarLabel,
                xConstraint: Constraint.RelativeToParent(p => 10),
                yConstraint: Constraint.RelativeToView(rightDescLabel, (p, v) => v.Y + v.Height + 5));
            
            ExtendedCircleImage leftPickerImage = AvatarCircleImage();
		    leftPickerImage.SetBinding(Image.SourceProperty, "SelectedChild.AvatarImage");
            leftPickerImage.SetBinding(ExtendedCircleImage.BorderColorProperty, "SelectedChild.BorderColour");

		    // Tapping the child avatar records an analytics event and asks the ViewModel to move
		    // to the next child; the parent avatar below does the same for parents.
		    leftPickerImage.GestureRecognizers.Add(new TapGestureRecognizer()
		    {
		        Command = StraightJacket.PrimaryUIAction(() =>
		        {
		             App.Instance.Analytics.TrackEvent("diary", "tap-child"); 
                    ViewModel.NextChild();
                }),
		        NumberOfTapsRequired = 1
		    });

            ExtendedCircleImage rightPickerImage = AvatarCircleImage();
            rightPickerImage.SetBinding(Image.SourceProperty, "SelectedParent.AvatarImage");
		    rightPickerImage.SetBinding(ExtendedCircleImage.BorderColorProperty, "SelectedParent.BorderColour");

            rightPickerImage.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = StraightJacket.PrimaryUIAction(() =>
                {
                    App.Instance.Analytics.TrackEvent("diary", "tap-parent");
                    ViewModel.NextParent();
                }),
                NumberOfTapsRequired = 1
            });

            // Each avatar sits 70 units in from the right edge of its half-width picker layout, at
            // the top.
            leftPickerLayout.Children.Add(
                leftPickerImage, 
                Constraint.RelativeToParent(p => p.Width - 70),
                Constraint.RelativeToParent(p => 0));
            rightPickerLayout.Children.Add(
                rightPickerImage,
                Constraint.RelativeToParent(p => p.Width - 70),
                Constraint.RelativeToParent(p => 0));

            // Housing mode content: the housing calendar spans the full width at the top, and the
            // pickers are placed 20 units below its bottom.
            var tabsLayout = new RelativeLayout();
			tabsLayout.Children.Add(calendarHousing, 
				Constraint.Constant(0), 
				Constraint.Constant(0), 
				Constraint.RelativeToParent(p => p.Width));

			// On iOS, separator lines are drawn over the calendar: one at 40 below its top, six
			// row lines, and one at its bottom edge.
			if (Device.OS == TargetPlatform.iOS)
			{
				tabsLayout.Children.Add(LayoutExtensions.Line(Colours.LightGreyLine),
					Constraint.RelativeToParent(p => 0),
					Constraint.RelativeToView(calendarHousing, (p, v) => v.Y + 40),
					Constraint.RelativeToParent(p => p.Width));

				for (int i = 0; i < 6; i++)
				{
					// Copied into a variable declared inside the loop so each constraint lambda
					// captures its own offset; capturing the shared loop counter i would make
					// every line use its final value. For i = 5 the line lands at 40 + 20 + 250 =
					// 310 below the calendar top.
					int yOffset = 50 * i;
					tabsLayout.Children.Add(LayoutExtensions.Line(Colours.LightGreyLine),
						Constraint.RelativeToParent(p => 0),
						Constraint.RelativeToView(calendarHousing, (p, v) => v.Y + 40 + 20 + yOffset),
						Constraint.RelativeToParent(p => p.Width));
				}
				tabsLayout.Children.Add(LayoutExtensions.Line(Colours.LightGreyLine),
					Constraint.RelativeToParent(p => 0),
					Constraint.RelativeToView(calendarHousing, (p, v) => v.Y + v.Height),
					Constraint.RelativeToParent(p => p.Width));
			}

			// The two pickers split the width: left starts at x 10 with half the width, right
			// starts at the midpoint with half the width.
			tabsLayout.Children.Add(leftPickerLayout,
				Constraint.RelativeToParent(p => 10), Constraint.RelativeToView(calendarHousing, (p, v) => v.Y + v.Height + 20),
				Constraint.RelativeToParent(p => p.Width * 0.5));

			tabsLayout.Children.Add(rightPickerLayout,
				Constraint.RelativeToParent(p => p.Width * 0.5), Constraint.RelativeToView(calendarHousing, (p, v) => v.Y + v.Height + 20),
				Constraint.RelativeToParent(p => p.Width * 0.5));

			// Events mode content: calendar at the top, then the banner, then the event list.
			var eventsLayout = new RelativeLayout { VerticalOptions = LayoutOptions.FillAndExpand };

			eventsLayout.Children.Add(calendarEvents,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent(p => p.Width));

			// Same iOS-only separator grid as the housing calendar, traced against the events
			// calendar.
			if (Device.OS == TargetPlatform.iOS)
			{
				eventsLayout.Children.Add(LayoutExtensions.GreyLine(),
					Constraint.RelativeToParent(p => 0),
					Constraint.RelativeToView(calendarEvents, (p, v) => v.Y + 40),
					Constraint.RelativeToParent(p => p.Width));
				for (int i = 0; i < 6; i++) 
				{
					int yOffset = 50 * i;
					eventsLayout.Children.Add(LayoutExtensions.GreyLine(),
						Constraint.RelativeToParent(p => 0),
						Constraint.RelativeToView(calendarEvents, (p, v) => v.Y + 40 + 20 + yOffset),
						Constraint.RelativeToParent(p => p.Width));
				}

				eventsLayout.Children.Add(LayoutExtensions.GreyLine(),
					Constraint.RelativeToParent(p => 0),
					Constraint.RelativeToView(calendarEvents, (p, v) => v.Y + v.Height),
					Constraint.RelativeToParent(p => p.Width));
			}

            // The banner's text and visibility come from the ViewModel paths "BannerText" and
            // "ShowBanner" and it is placed directly under the calendar.
            bannerLayout = BannerLayout("BannerText", "ShowBanner", 100);
			eventsLayout.Children.Add(bannerLayout,
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToView(calendarEvents, (p, v) => v.Y + v.Height),
                Constraint.RelativeToParent(p => p.Width));
            
            // The list starts 15 units below the banner when the banner is visible, and at the
            // banner's own Y when it is hidden, so a hidden banner leaves no gap.
            eventsLayout.Children.Add(eventsRepeater,
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToView(bannerLayout, (p, v) => v.IsVisible ? v.Y + v.Height + 15 : v.Y),
                Constraint.RelativeToParent(p => p.Width));

			eventScrollView = new ExtendedScrollView
			{
				Content = eventsLayout
			};
			// Only the events scroll view snaps; the housing scroll view has no Scrolled handler.
			eventScrollView.Scrolled += ScrollView_Scrolled;

			housingScrollView = new ExtendedScrollView
			{
				Content = tabsLayout
			};
			// Starts transparent; ToggleButtons later sets both opacity and IsVisible together.
			housingScrollView.Opacity = 0;

            contentLayout = new RelativeLayout();
            // Both scroll views fill the width and stop 40 units above the bottom, which leaves
            // room for the toggle strip.
            contentLayout.Children.Add(housingScrollView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => p.Height - 40));

            contentLayout.Children.Add(eventScrollView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => p.Height - 40));

			// Buttons and toolbar are configured before the hints are added, so the hints are
			// added later and drawn above the toggle strip; ConfigureToolbar with no argument
			// starts in events mode.
			ConfigureButtons();
            ConfigureToolbar();

            // Right-aligned hint: x is the parent width minus the hint's own width minus 10, so
            // for a 375-wide parent and a 187.5-wide hint x is 177.5.
            hintAddIconLayout = OnboardingHintLayout("AddIconHintText", "ShowAddIconHint", false);
            contentLayout.Children.Add(hintAddIconLayout,
                Constraint.RelativeToParent(p => p.Width - hintAddIconLayout.Width - 10),
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => p.Width * 0.5),
                Constraint.RelativeToParent(p => 120));
            // The x constraint depends on the hint's own Width, so its constraints are refreshed
            // right after it is added.
            contentLayout.UpdateConstraints(hintAddIconLayout);

            hintEditIconLayout = OnboardingHintLayout("EditIconHintText", "ShowEditIconHint", false);
            contentLayout.Children.Add(hintEditIconLayout,
                Constraint.RelativeToParent(p => p.Width - hintEditIconLayout.Width - 10),
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => p.Width * 0.6f),
                Constraint.RelativeToParent(p => 100));
            contentLayout.UpdateConstraints(hintEditIconLayout);

            // Tabs hint sits 140 units above the bottom, just above the 40-unit toggle strip.
            hintTabsLayout = OnboardingHintLayout("TabsHintText", "ShowTabsHint", true);
			contentLayout.Children.Add(hintTabsLayout,
				Constraint.RelativeToParent(p => p.Width * 0.3f),
				Constraint.RelativeToParent(p => p.Height - 140),
				Constraint.RelativeToParent(p => p.Width * 0.65f),
				Constraint.RelativeToParent(p => 100));

            // User icon hint is pinned at a fixed y of 276 from the top.
            hintUserIconLayout = OnboardingHintLayout("UserIconHintText", "ShowUserIconHint", true);
            contentLayout.Children.Add(hintUserIconLayout,
                Constraint.RelativeToParent(p => p.Width * 0.1f),
                Constraint.RelativeToParent(p => 276),
                Constraint.RelativeToParent(p => p.Width * 0.85f),
                Constraint.RelativeToParent(p => 120));
            
            Content = contentLayout;
		}

        /// <summary>
        /// Each block adds a tap recognizer only if none is present yet, so repeated appearances do
        /// not stack duplicate handlers.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The banner's tap runs the ViewModel's HideBanner command, then the banner fades in
            // over 250 ms.
            if (ViewModel.ShowBanner)
            {
                if (bannerLayout.GestureRecognizers.None())
                {
                    bannerLayout.GestureRecognizers.Add(new TapGestureRecognizer { NumberOfTapsRequired = 1, Command = ViewModel.HideBanner });
                }

                await bannerLayout.FadeTo(1, 250);
            }

            // Tapping a hint fades it out and then sets IsVisible to false so it no longer takes
            // taps.
            if (ViewModel.ShowAddIconHint)
            {
                if (hintAddIconLayout.GestureRecognizers.None())
                {
                    hintAddIconLayout.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 1,
                        Command = StraightJacket.PrimaryUIAction(async () =>
                        {
                            await hintAddIconLayout.FadeTo(0, 250);
                            hintAddIconLayout.IsVisible = false;
                        })
                    });
                }

                await hintAddIconLayout.FadeTo(1, 250);
            }

            // The steps are awaited one after another, so the tabs hint starts fading in only
            // after the add icon hint has finished.
            if (ViewModel.ShowTabsHint)
            {
                if (hintTabsLayout.GestureRecognizers.None())
                {
                    hintTabsLayout.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 1,
                        Command = StraightJacket.PrimaryUIAction(async () =>
                        {
                            await hintTabsLayout.FadeTo(0, 250);
                            hintTabsLayout.IsVisible = false;
                        })
                    });
                }
                await hintTabsLayout.FadeTo(1, 250);
            }

            // The edit and user hints only get their tap handler here; whether they fade in is
            // decided by ToggleButtons from the current mode.
            if (ViewModel.ShowEditIconHint && hintEditIconLayout.GestureRecognizers.None())
            {
                hintEditIconLayout.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1,
                    Command = StraightJacket.PrimaryUIAction(async () =>
                    {
                        await hintEditIconLayout.FadeTo(0, 250);
                        hintEditIconLayout.IsVisible = false;
                    })
                });
            }

            if (ViewModel.ShowUserIconHint && hintUserIconLayout.GestureRecognizers.None())
            {
                hintUserIconLayout.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1,
                    Command = StraightJacket.PrimaryUIAction(async () =>
                    {
                        await hintUserIconLayout.FadeTo(0, 250);
                        hintUserIconLayout.IsVisible = false;
                    })
                });
            }

            // Reapplies the mode saved in the ViewModel, which also fades each hint to match that
            // mode.
            await ToggleButtons(ViewModel.IsHousingVisible);
        }

        /// <summary>
        /// Opacity is reset to zero so the hints fade in again the next time the page appears.
        /// </summary>
        protected override void OnDisappearing()
        {
            hintAddIconLayout.Opacity = 0;
            hintTabsLayout.Opacity = 0;
            hintEditIconLayout.Opacity = 0;
            hintUserIconLayout.Opacity = 0;
            base.OnDisappearing();
        }
        
		/// <summary>
		/// Snaps the events view to either the calendar or the list when the user scrolls slowly
		/// into the calendar region.
		/// </summary>
		async void ScrollView_Scrolled(ScrollView scrollView, Rectangle bounds)
		{
			// When this returns early, lastScrollY is not updated for that event.
			if (isScrolling)
				return;

				var y = scrollView.ScrollY;
                var direction = scrollView.ScrollY > lastScrollY ? "down" : "up";
				
                var diff = scrollView.ScrollY - lastScrollY;
                // Only moves of at least 5 and under 15 units count; a fling of 20 or more, or
                // jitter under 5, leaves the position alone.
                if (Math.Abs(diff) >= 5 && Math.Abs(diff) < 15)
				{
					// Example with a 400-high calendar: moving from ScrollY 210 to 220 is a
					// 10-unit downward step past the halfway mark of 200, so the list is scrolled
					// to the top.
					if (direction == "down" && y > calendarEvents.Height/2 && y < calendarEvents.Height)
					{
						isScrolling = true;
						await eventScrollView.ScrollToAsync(eventsRepeater, ScrollToPosition.Start, true);
						isScrolling = false;
					}
					else if (direction == "up" && y < calendarEvents.Height/2 && y > 0)
					{
						// Moving upward into the top half of the calendar, but not at 0, scrolls
						// back to the calendar's start.
						isScrolling = true;
						await eventScrollView.ScrollToAsync(calendarEvents, ScrollToPosition.Start, true);
						isScrolling = false;
					}
				}
            // Recorded on every handled event, whether or not a snap happened, so the next step is
            // measured from here.
            lastScrollY = scrollView.ScrollY;
		}

		/// <summary>
		/// Events starts active and housing inactive, matching the default mode set by the
		/// constructor.
		/// </summary>
		void ConfigureButtons()
		{
			toggleEvents = ToggleExtendedButton("Special Events", isActive: true);
			toggleEvents.Clicked += (sender, e) =>
			{
				ToggleButtons(enableHousing: false);
			};

			toggleHousing = ToggleExtendedButton("Housing Events", isActive: false);
			toggleHousing.Clicked += (sender, e) =>
			{
				ToggleButtons(enableHousing: true);
			};

			// The two buttons each take half the width of a 40-high strip along the bottom of the
			// content layout.
			contentLayout.Children.Add(toggleEvents,
				Constraint.RelativeToParent(p => 0),
				Constraint.RelativeToParent(p => p.Height - 40),
				Constraint.RelativeToParent(p => p.Width * 0.5),
				Constraint.RelativeToParent(p => 40));

			contentLayout.Children.Add(toggleHousing,
				Constraint.RelativeToParent(p => p.Width * 0.5),
				Constraint.RelativeToParent(p => p.Height - 40),
				Constraint.RelativeToParent(p => p.Width * 0.5),
				Constraint.RelativeToParent(p => 40));

			// A 0.5-wide grey divider at the midpoint separates the two buttons.
			contentLayout.Children.Add(LayoutExtensions.GreyLine(),
                Constraint.RelativeToParent(p => p.Width * 0.5),
                Constraint.RelativeToParent(p => p.Height - 40),
                Constraint.RelativeToParent(p => 0.5),
                Constraint.RelativeToParent(p => 40));
		}

        /// <summary>
        /// The title and toolbar follow the mode; housing shows an edit button, events shows an add
        /// button.
        /// </summary>
        void ConfigureToolbar(bool enableHousing = false)
        {
            Title = enableHousing ? "Diary: Housing" : "Diary: Events";
            // Cleared first so switching modes repeatedly never accumulates toolbar items.
            ToolbarItems.Clear();

            if (enableHousing)
            {
                // Users of type Children get no edit button in housing mode; for others it opens
                // housing editing for the SelectedChild.
                if (AppContext.Current.User.UserType != UserType.Children)
                {
                    var editHousingToolbarButton = new ToolbarItem { Icon = "edit_pencil.png" };
                    editHousingToolbarButton.SetBinding<DiaryViewModel>(MenuItem.CommandProperty, vm => vm.NavigateToEditHousing);
                    editHousingToolbarButton.SetBinding<DiaryViewModel>(MenuItem.CommandParameterProperty, vm => vm.SelectedChild);
                    ToolbarItems.Add(editHousingToolbarButton);
                }
            }
            else
            {
                var createEventToolbarButton = new ToolbarItem { Icon = "add.png" };
                createEventToolbarButton.SetBinding<DiaryViewModel>(MenuItem.CommandProperty, vm => vm.NavigateToEditDiaryEvent);
                ToolbarItems.Add(createEventToolbarButton);
            }
        }

		/// <summary>
		/// Switches the page between events mode and housing mode; it is called from both toggle
		/// buttons and at the end of OnAppearing.
		/// </summary>
		private async Task ToggleButtons(bool enableHousing)
		{
			toggleEvents.BackgroundColor = ToggleBackgroundColor(!enableHousing);
			toggleEvents.TextColor = ToggleTextColor(!enableHousing);
			toggleHousing.BackgroundColor = ToggleBackgroundColor(enableHousing);
			toggleHousing.TextColor = ToggleTextColor(enableHousing);

            ConfigureToolbar(enableHousing);
            
			// IsVisible and Opacity are set together because the housing view was created at
			// Opacity 0 and would otherwise stay invisible after being shown.
			eventScrollView.IsVisible = !enableHousing;
			eventScrollView.Opacity = eventScrollView.IsVisible ? 1 : 0;
			housingScrollView.IsVisible = enableHousing;
			housingScrollView.Opacity = housingScrollView.IsVisible ? 1 : 0;
            
			// The mode is stored on the ViewModel, which OnAppearing later reads back through
			// IsHousingVisible.
			ViewModel.EnableHousing = enableHousing;

		    App.Instance.Analytics.TrackEvent("diary", enableHousing ? "tap-housing" : "tap-events");

            // Waits 200 ms after the swap before fading the hints.
            await Task.Delay(200);

		    // Events-mode hints fade to 1 only outside housing mode and housing-mode hints only
		    // inside it, each still gated by its ViewModel flag. WhenAny completes as soon as the
		    // first 250 ms fade finishes; the others keep running.
		    await Task.WhenAny(
		        hintAddIconLayout.FadeTo(ViewModel.ShowAddIconHint && !enableHousing ? 1 : 0, 250),
		        hintTabsLayout.FadeTo(ViewModel.ShowTabsHint && !enableHousing ? 1 : 0, 250),
		        hintEditIconLayout.FadeTo(ViewModel.ShowEditIconHint & enableHousing ? 1 : 0, 250),
		        hintUserIconLayout.FadeTo(ViewModel.ShowUserIconHint & enableHousing ? 1 : 0, 250));
		}

		/// <summary>
		/// Picks the active or inactive colours and passes them to the three-argument overload to
		/// build the button.
		/// </summary>
		static ExtendedButton ToggleExtendedButton(string text, bool isActive)
		{
			var color = ToggleBackgroundColor(isActive);
			var textColor = ToggleTextColor(isActive);

			return ToggleExtendedButton(text, color, textColor);
		}

        #region Calendar view

		/// <summary>
		/// Active buttons use the active diary background; inactive ones use the inactive
		/// background.
		/// </summary>
		static Color ToggleBackgroundColor(bool enable)
		{
			return enable ? Colours.DiaryToggleActiveBackground : Colours.DiaryToggleInactiveBackground;
		}

		/// <summary>
		/// Active text is white; inactive text uses the inactive diary colour.
		/// </summary>
		static Color ToggleTextColor(bool enable)
		{
			return enable ? Color.White : Colours.DiaryToggleInactiveText;
		}

		/// <summary>
		/// Events calendar: single selected day drawn as a blue filled circle, days with events
		/// drawn with a dot style, and weekends shown in the light highlight colours.
		/// </summary>
		static CustomCalendarView EventsCalendarView()
		{
			// The range runs from the first day of the month twelve months before now to the last
			// day of the month twelve months after now, and is computed once when the page is
			// built.
			var calendarView = new CustomCalendarView
			{
				MinDate = CustomCalendarView.FirstDayOfMonth(DateTime.Now.AddMonths(-12)),
				MaxDate = CustomCalendarView.LastDayOfMonth(DateTime.Now.AddMonths(12)),
				SelectionBackgroundStyle = CustomCalendarView.BackgroundStyle.CircleFill,
				SelectedDateBackgroundColor = Colours.Blue,
				SelectedDateForegroundColor = Color.White,
				SelectionDatesBackgroundStyle = CustomCalendarView.BackgroundStyle.CircleDot,
				SelectedDatesBackgroundColor = Colours.DiaryBackground,
				SelectedDatesForegroundColor = Colours.DarkText,
				SelectedDatesInactiveBackgroundColor = Colours.DiaryBackground,
				SelectedDatesInactiveForegroundColor = Colours.LightGrey,
				TodayBackgroundStyle = CustomCalendarView.BackgroundStyle.CircleFill,
				TodayDateBackgroundColor = Colours.DiaryTodayBackgroundGrey,
				TodayDateForegroundColor = Color.White,
				NavigationArrowsColor = Colours.LightGreyLine,
				ShowNavigationArrows = true,
				MonthTitleFont = Font.SystemFontOfSize(NamedSize.Medium),
				MonthTitleBackgroundColor = Color.White,
				MonthTitleForegroundColor = Colours.DarkText,
				DayOfWeekLabelBackgroundColor = Colours.DiaryBackground,
				DayOfWeekLabelForegroundColor = Colours.LightGrey,
				DayOfWeekLabelFont = Font.SystemFontOfSize(NamedSize.Micro),
				HighlightedDaysOfWeek = new[] { DayOfWeek.Saturday, DayOfWeek.Sunday },
				ShouldHighlightDaysOfWeekLabels = true,
				HighlightedDateBackgroundColor = Colours.DiaryBackground,
				HighlightedDateForegroundColor = Colours.LightGrey,
				InactiveDateBackgroundColor = Colours.DiaryBackground,
				InactiveDateForegroundColor = Colours.LightGrey,
				DateLabelFont = Font.SystemFontOfSize(NamedSize.Medium),
				DateBackgroundColor = Colours.DiaryBackground,
				DateForegroundColor = Colours.DarkText,
				TextColor = Colours.DarkText,
				DateSeparatorColor = Colours.LightGrey,
			};

			calendarView.BackgroundColor = Colours.DiaryBackground;
			calendarView.HorizontalOptions = LayoutOptions.FillAndExpand;
			calendarView.VerticalOptions = LayoutOptions.FillAndExpand;
			// Both calendars use the same height request; the iOS separator offsets and the
			// scroll-snap thresholds all assume this shared height.
			calendarView.HeightRequest = CustomCalendarViewHeightRequest;

			return calendarView;
		}

		/// <summary>
		/// Housing calendar: same range and layout as the events calendar, but marked days use a
		/// grey filled circle and EnableInteractions is false, so the user views days here rather
		/// than picking them.
		/// </summary>
		static CustomCalendarView HousingCalendarView()
		{
			var calendarView = new CustomCalendarView
			{
				MinDate = CustomCalendarView.FirstDayOfMonth(DateTime.Now.AddMonths(-12)),
				MaxDate = CustomCalendarView.LastDayOfMonth(DateTime.Now.AddMonths(12)),
				SelectionBackgroundStyle = CustomCalendarView.BackgroundStyle.CircleFill,
				SelectedDateBackgroundColor = Colours.DiarySelectedBackgroundGrey,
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
				MonthTitleFont = Font.SystemFontOfSize(NamedSize.Medium),
				MonthTitleBackgroundColor = Color.White,
				MonthTitleForegroundColor = Colours.DarkText,
				DayOfWeekLabelBackgroundColor = Colours.DiaryBackground,
				DayOfWeekLabelForegroundColor = Colours.LightGrey,
				DayOfWeekLabelFont = Font.SystemFontOfSize(NamedSize.Micro),
				HighlightedDaysOfWeek = new[] { DayOfWeek.Saturday, DayOfWeek.Sunday },
				ShouldHighlightDaysOfWeekLabels = true,
				HighlightedDateBackgroundColor = Colours.DiaryBackground,
				HighlightedDateForegroundColor = Colours.LightGrey,
				InactiveDateBackgroundColor = Colours.DiaryBackground,
				InactiveDateForegroundColor = Colours.LightGrey,
				DateLabelFont = Font.SystemFontOfSize(NamedSize.Medium),
                DateBackgroundColor = Colours.DiaryBackground,
                DateForegroundColor = Colours.DarkText,
                TextColor = Colours.DarkText,
				DateSeparatorColor = Colours.LightGrey,
				EnableInteractions = false
			};

			// Same background, fill options and height as the events calendar, so the two modes
			// line up when switched.
			calendarView.BackgroundColor = Colours.DiaryBackground;
			calendarView.HorizontalOptions = LayoutOptions.FillAndExpand;
			calendarView.VerticalOptions = LayoutOptions.FillAndExpand;
			calendarView.HeightRequest = CustomCalendarViewHeightRequest;

			return calendarView;
		}

        #endregion
	}
}
