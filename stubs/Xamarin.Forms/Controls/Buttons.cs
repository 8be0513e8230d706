// Stand-in for Xamarin.Forms: buttons, switches, activity indicators and boxes.
using System;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class Button : View
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(Button), null,
            propertyChanging: (b, o, n) => { if (o is ICommand c) c.CanExecuteChanged -= ((Button)b).OnCanExecuteChanged; },
            propertyChanged: (b, o, n) => ((Button)b).OnCommandChanged());
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(Button), null,
            propertyChanged: (b, o, n) => ((Button)b).OnCanExecuteChanged(b, EventArgs.Empty));
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Button), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Button), Color.Default);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(Button), null);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(Button), -1d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(Button), FontAttributes.None);
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create("BorderWidth", typeof(double), typeof(Button), 0d);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create("BorderColor", typeof(Color), typeof(Button), Color.Default);
        public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create("BorderRadius", typeof(int), typeof(Button), 5);
        public static readonly BindableProperty ImageProperty = BindableProperty.Create("Image", typeof(FileImageSource), typeof(Button), null);

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public int BorderRadius { get => (int)GetValue(BorderRadiusProperty); set => SetValue(BorderRadiusProperty, value); }
        public FileImageSource Image { get => (FileImageSource)GetValue(ImageProperty); set => SetValue(ImageProperty, value); }

        /// <summary>
        /// Only Clicked is raised here; the Xamarin.Forms button also has Pressed and Released
        /// events, which this stub lacks.
        /// </summary>
        public event EventHandler Clicked;

        // A tap on the button (the console platform calls it): runs the command, then raises Clicked.
        public void SendClicked()
        {
            var cmd = Command;
            var parameter = CommandParameter;
            if (cmd != null && cmd.CanExecute(parameter)) cmd.Execute(parameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }

        void OnCommandChanged()
        {
            var cmd = Command;
            if (cmd == null) { IsEnabled = true; return; }
            cmd.CanExecuteChanged += OnCanExecuteChanged;
            OnCanExecuteChanged(this, EventArgs.Empty);
        }

        // As in Xamarin.Forms, the command's CanExecute decides whether the button is enabled.
        void OnCanExecuteChanged(object sender, EventArgs e)
        {
            var cmd = Command;
            if (cmd != null) IsEnabled = cmd.CanExecute(CommandParameter);
        }
    }

    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create("IsToggled", typeof(bool), typeof(Switch), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));

        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }

        public event EventHandler<ToggledEventArgs> Toggled;
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create("IsRunning", typeof(bool), typeof(ActivityIndicator), false);
        public static readonly BindableProperty ColorProperty = BindableProperty.Create("Color", typeof(Color), typeof(ActivityIndicator), Color.Default);

        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    /// <summary>
    /// BoxView has no properties of its own here, unlike Xamarin.Forms, whose BoxView has a Color
    /// property for its fill.
    /// </summary>
    public class BoxView : View
    {
    }
}
