/*
 * Backs the end-repeat picker. Configure copies the caller's end date into a local field and
 * selects "On date" or "None". After that, every change to Repeat or EndRecurring pushes the
 * effective end back to the caller. With "None" or an empty choice the effective end is
 * BaseViewModel.EndOfTime, meaning no end; otherwise it is the picked date.
 */
using System;

using Xamarin.Forms;

using MimeTro.Core;

namespace MimeTro.Core
{
    public class EndRepeatViewModel : BaseViewModel
    {
        readonly ILogger logger = Logger.Create("EndRepeatViewModel");
        public readonly string[] RepeatValues = new string[] { "None", "On date" };

        public DateTime MaxDate { get; } = DateTime.Today.AddYears(10);

        string repeat;
        public string Repeat { 
            get { return repeat; } 
            set { 
                SetProperty(ref repeat, value);

                UpdateEndRepeat();
            } 
        }

        DateTime endRecurring;

        public DateTime EndRecurring { 
            get { return InternalEndRecurring; }
            set { 
                SetProperty(ref endRecurring, value);

                UpdateEndRepeat();
            } 
        }

        DateTime InternalEndRecurring
        {
            get
            {
                return IsRepeatNone ? BaseViewModel.EndOfTime : endRecurring;
            }
        }

        void UpdateEndRepeat()
        {
            if (endRepeatViewModel != null)
            {
                endRepeatViewModel.EndRecurring = InternalEndRecurring;
            }
        }

        public bool IsRepeatNone
        {
            get { return repeat == null || repeat.Length < 1 || string.Equals(repeat, RepeatValues[0]); }
        }

        DateTime minDate;
        public DateTime MinDate { 
            get { return minDate; } 
            set {
                SetProperty(ref minDate, value);
            }
        }

        IEndRepeatViewModel endRepeatViewModel;
        public void Configure(IEndRepeatViewModel viewModel)
        {
            endRepeatViewModel = viewModel;
			// The earliest end that can be picked is the series start, or today when the start is
			// already past.
			MinDate = viewModel.StartDate < DateTime.Today ? DateTime.Today : viewModel.StartDate;

            bool isRecurringEndSet = viewModel.EndRecurring < BaseViewModel.EndOfTime;

            // Assigns the field directly, then sets Repeat, whose setter makes the single push of
            // the effective end back to the caller; an unset end starts the picker at MinDate.
            endRecurring = isRecurringEndSet ? viewModel.EndRecurring : MinDate;
            Repeat = isRecurringEndSet ? RepeatValues[1] : RepeatValues[0];

            logger.Debug("#Configure End Recurring: {0}; Min Date: {1}", EndRecurring, MinDate);
        }
    }
}
