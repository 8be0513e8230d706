// Stand-in for Xamarin.Forms: text controls (Label, Entry, Editor) and keyboards.
using System;

namespace Xamarin.Forms
{
    public enum TextAlignment { Start = 0, Center = 1, End = 2 }

    /// <summary>
    /// HeadTruncation, which Xamarin.Forms defines with the value 3, is absent from this stub.
    /// </summary>
    public enum LineBreakMode { NoWrap = 0, WordWrap = 1, CharacterWrap = 2, TailTruncation = 4, MiddleTruncation = 5 }

    [Flags]
    public enum KeyboardFlags { None = 0, CapitalizeSentence = 1, All = -1 }

    public class Keyboard
    {
        readonly string name;

        internal Keyboard(string name, KeyboardFlags flags = KeyboardFlags.None) { this.name = name; Flags = flags; }

        public KeyboardFlags Flags { get; }

        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");

        public static Keyboard Create(KeyboardFlags flags) => new Keyboard("Custom", flags);

        public override string ToString() => Flags == KeyboardFlags.None ? name : $"{name} ({Flags})";
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string newTextValue) { NewTextValue = newTextValue; }
        public string NewTextValue { get; }
    }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Label), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Label), Color.Default);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(Label), null);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(Label), -1d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(Label), FontAttributes.None);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create("HorizontalTextAlignment", typeof(TextAlignment), typeof(Label), TextAlignment.Start);
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create("VerticalTextAlignment", typeof(TextAlignment), typeof(Label), TextAlignment.Start);
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create("LineBreakMode", typeof(LineBreakMode), typeof(Label), LineBreakMode.WordWrap);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public TextAlignment XAlign { get => HorizontalTextAlignment; set => HorizontalTextAlignment = value; }
        public TextAlignment YAlign { get => VerticalTextAlignment; set => VerticalTextAlignment = value; }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
    }

    public class InputView : View
    {
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create("Keyboard", typeof(Keyboard), typeof(InputView), Keyboard.Default,
            coerceValue: (b, v) => v ?? Keyboard.Default);

        internal InputView() { }

        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
    }

    /// <summary>
    /// In Xamarin.Forms, Entry also raises TextChanged when its Text changes. This stub's Entry has
    /// no such event, only Completed.
    /// </summary>
    public class Entry : InputView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Entry), null, BindingMode.TwoWay);
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create("Placeholder", typeof(string), typeof(Entry), null);
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create("IsPassword", typeof(bool), typeof(Entry), false);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Entry), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(Entry), -1d);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

        public event EventHandler Completed;

        // The person pressed return: raises Completed (the console platform calls it after typing).
        public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public class Editor : InputView
    {
        /// <summary>
        /// Only the new text reaches TextChanged here. Xamarin.Forms builds the arguments from the
        /// old and the new text and also exposes OldTextValue.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Editor), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Editor)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)n)));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Editor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(Editor), -1d);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

        public event EventHandler<TextChangedEventArgs> TextChanged;
    }
}
