/*
 * Defines a list row that pairs a circular avatar with a message card, both placed by relative
 * constraints and filled by bindings on the row's context. Row height is bound from the model.
 * When the context changes to a model flagged IsAvatarReversed, the avatar and card are shifted
 * horizontally by fractions of the screen width.
 */
namespace MimeTro.Core
{
  using Xamarin.Forms;

  public class MessageViewCell : ViewCell
  {
    private readonly ExtendedCircleImage avatarImage;
    private readonly MessageFrame messageFrame;

    public MessageViewCell()
    {
      this.avatarImage = new ExtendedCircleImage
      {
        Aspect = Aspect.AspectFill,
        BorderColor = Color.White,
        BorderWidth = 2
      };
      this.avatarImage.SetBinding(Image.SourceProperty, "AvatarImage");
      this.avatarImage.SetBinding(ExtendedCircleImage.BorderColorProperty, "BorderColour");

      this.messageFrame = new MessageFrame { Padding = 0, HasShadow = false };

      var layout = new RelativeLayout
      {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand
      };

      layout.Children.Add(this.avatarImage, Constraint.RelativeToParent(p => 10), Constraint.RelativeToParent(p => 10), Constraint.RelativeToParent(p => p.Width * 0.1), Constraint.RelativeToParent(p => p.Width * 0.1));
      // The card starts 20 units to the right of the avatar. For example, with a parent 400 wide
      // the avatar is at X 10 with width 40, so the card's X is 10 + 40 + 20 = 70 and its width is
      // 280.
      layout.Children.Add(this.messageFrame, Constraint.RelativeToView(this.avatarImage, (p, v) => v.X + v.Width + 20), Constraint.RelativeToParent(p => 10), Constraint.RelativeToParent(p => p.Width * 0.7), Constraint.RelativeToParent(p => p.Height - 20));

      layout.SetBinding(VisualElement.HeightRequestProperty, "LayoutHeightRequest");

      this.View = layout;
    }

    protected override void OnTapped()
    {
      base.OnTapped();
      this.View.Focus();
    }

    protected override void OnBindingContextChanged()
    {
      base.OnBindingContextChanged();
      // A context that is not a MessageItemModel arrives as null and leaves the positions as they
      // are.
      this.ConfigureAvatar(this.View.BindingContext as MessageItemModel);
    }

    protected void ConfigureAvatar(MessageItemModel model)
    {
      if (model == null || !model.IsAvatarReversed)
      {
        return;
      }

      // The offsets are added to the current translation rather than assigned. On a 400-wide
      // screen the avatar moves 324 right and the card 40 left.
      this.avatarImage.TranslationX += Screen.Width * 0.81f;
      this.messageFrame.TranslationX -= Screen.Width * 0.1f;
    }
  }
}
