/*
 * Builds a white message card laid out by relative constraints. A 30-unit band runs across the top
 * and carries the sender's first name. The message text and an optional picture both sit 15 units
 * below that band. Every visible value comes from bindings, so the card stays blank until a
 * binding context with these property names is set.
 */
namespace MimeTro.Core
{
  using Xamarin.Forms;

  public class MessageFrame : Frame
  {
    public MessageFrame()
    {
      var layout = new RelativeLayout
      {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand,
        BackgroundColor = Color.White
      };

      var line = new BoxView { BackgroundColor = Colours.LightGreyLine };
      // The starting light grey is replaced by whatever BorderColour the binding context supplies.
      line.SetBinding(VisualElement.BackgroundColorProperty, "BorderColour");

      var firstNameLabel = new Label
      {
        FontFamily = FontFamily.Condensed,
        FontSize = FontSize.Medium,
        TextColor = Color.White,
        YAlign = TextAlignment.Center
      };
      firstNameLabel.SetBinding(Label.TextProperty, "FirstName");

      var messageLabel = new Label
      {
        FontFamily = FontFamily.Light,
        FontSize = FontSize.SmallMedium,
        TextColor = Colours.DarkText,
        LineBreakMode = LineBreakMode.WordWrap
      };
      messageLabel.SetBinding(Label.TextProperty, "Text");

      var frame = new StackLayout
      {
        Padding = 0,
        Spacing = 0,
        Children =
        {
          messageLabel
        }
      };

      var previewImage = new Image
      {
        BackgroundColor = Colours.Purple,
        Aspect = Aspect.AspectFit
      };
      previewImage.SetBinding(Image.SourceProperty, "PictureUri");
      previewImage.SetBinding(VisualElement.WidthRequestProperty, "PictureWidthRequest");
      previewImage.SetBinding(VisualElement.HeightRequestProperty, "PictureHeightRequest");
      previewImage.SetBinding(VisualElement.IsVisibleProperty, "HasPicture");

      layout.Children.Add(line, Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => 30));
      layout.Children.Add(firstNameLabel, Constraint.RelativeToParent(p => 15), Constraint.RelativeToParent(p => 6), Constraint.RelativeToParent(p => p.Width - 30), Constraint.RelativeToParent(p => 20));
      // The Y value is read from the band. With the band at Y 0 and height 30, the text starts at
      // 0 + 30 + 15 = 45. Width is the parent width minus 30, leaving 15 on each side. Height is
      // left open so the stack grows with its wrapped text.
      layout.Children.Add(frame, Constraint.RelativeToParent(p => 15), Constraint.RelativeToView(line, (p, v) => v.Y + v.Height + 15), Constraint.RelativeToParent(p => p.Width - 30), null);
      layout.UpdateConstraints(frame);

      // The picture uses the same origin as the text, so when HasPicture is true the two overlap.
      // Its size comes from the bound width and height requests rather than from constraints.
      layout.Children.Add(previewImage, Constraint.RelativeToParent(p => 15), Constraint.RelativeToView(line, (p, v) => v.Y + v.Height + 15), null, null);

      this.Content = layout;
    }
  }
}
