/*
 * Holds one diary event's data for display and derives yes/no flags from its fields;
 * LayoutHeightRequest starts at zero unless set, separate from the default constant.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MimeTro.Core
{
  public class DiaryEventItemModel
  {
    public const double DefaultLayoutHeightRequest = 90.0;

    public int EventID { get; set; }
    public User Author { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string Location { get; set; }
    public string DateSummary { get; set; }
    public int CategoryID { get; set; }
    public string CategoryName { get; set; }
    public string CategoryUri { get; set; }
    public ImageSource CategoryImage { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public CalendarEventRecurring Recurring { get; set; }
    public List<UserModel> Invitees { get; set; }
    public double LayoutHeightRequest { get; set; }
    public bool HasLocation
    {
      get { return !String.IsNullOrWhiteSpace(Location); }
    }
    public bool HasDescription
    {
      get { return !String.IsNullOrWhiteSpace(Description); }
    }
    public bool CanEditEvent
    {
      get {
          // Any future start gives a negative difference and passes; a start 30 hours ago gives 30
          // > 24, so false.
          return DateTime.Now.Subtract(StartDate).TotalHours <= 24;
      }
    }
    public bool HasCategory
    {
      // A zero or negative ID counts as no category.
      get { return CategoryID > 0; }
    }
  }
}
