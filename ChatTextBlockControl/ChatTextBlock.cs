/*
 * Defines a templated chat-message control with no drawing code of its own. It exposes dependency
 * properties for the message content and for the timestamp's text, visibility, style and font
 * size. It also exposes the visibility of four corner arrows. A default style, looked up by the
 * control's type, is expected to bind to these properties and draw them, while layout passes
 * through to the base Control unchanged.
 */
using System.Windows;
using System.Windows.Controls;

namespace ChatTextBlockControl
{
    public class ChatTextBlock : Control
    {
        #region DependencyProperties
        /// <summary>
        /// Registered with no metadata, so its default is null and a change raises no
        /// property-changed callback.
        /// </summary>
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            "Content",
            typeof(object),
            typeof(ChatTextBlock),
            null);

        /// <summary>
        /// Typed as object, so anything from a plain string to an element can be stored; how it is
        /// shown depends on the template.
        /// </summary>
        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public static readonly DependencyProperty TimestampTextProperty = DependencyProperty.Register(
            "TimestampText",
            typeof(string),
            typeof(ChatTextBlock),
            null);

        public string TimestampText
        {
            get { return (string)GetValue(TimestampTextProperty); }
            set { SetValue(TimestampTextProperty, value); }
        }

        /// <summary>
        /// With no metadata the default is the enum's zero value, Visible, so the timestamp shows
        /// unless this is set, unlike the four arrows, which default to Collapsed.
        /// </summary>
        public static readonly DependencyProperty TimestampVisibilityProperty = DependencyProperty.Register(
            "TimestampVisibility",
            typeof(Visibility),
            typeof(ChatTextBlock),
            null);

        public Visibility TimestampVisibility
        {
            get { return (Visibility)GetValue(TimestampVisibilityProperty); }
            set { SetValue(TimestampVisibilityProperty, value); }
        }

        public static readonly DependencyProperty TimestampStyleProperty = DependencyProperty.Register(
            "TimestampStyle",
            typeof(Style),
            typeof(ChatTextBlock),
            null);

        public Style TimestampStyle
        {
            get { return (Style)GetValue(TimestampStyleProperty); }
            set { SetValue(TimestampStyleProperty, value); }
        }

        /// <summary>
        /// Nullable, so its default is null rather than 0, and a template binding to it receives
        /// null until a size is assigned.
        /// </summary>
        public static readonly DependencyProperty TimestampFontSizeProperty = DependencyProperty.Register(
            "TimestampFontSize",
            typeof(double?),
            typeof(ChatTextBlock),
            null);

        public double? TimestampFontSize
        {
            get { return (double?)GetValue(TimestampFontSizeProperty); }
            set { SetValue(TimestampFontSizeProperty, value); }
        }

        /// <summary>
        /// The four arrow properties are the only ones here with an explicit default, Collapsed, so
        /// a message shows no arrow until a caller turns one on by setting it to Visible.
        /// </summary>
        public static readonly DependencyProperty TopLeftArrowVisibilityProperty = DependencyProperty.Register(
            "TopLeftArrowVisibility",
            typeof(Visibility),
            typeof(ChatTextBlock),
            new PropertyMetadata(Visibility.Collapsed));

        [System.ComponentModel.Description("Visibility of top left arrow. Default collapsed.")]
        public Visibility TopLeftArrowVisibility
        {
            get { return (Visibility)GetValue(TopLeftArrowVisibilityProperty); }
            set { SetValue(TopLeftArrowVisibilityProperty, value); }
        }

        public static readonly DependencyProperty TopRightArrowVisibilityProperty = DependencyProperty.Register(
            "TopRightArrowVisibility",
            typeof(Visibility),
            typeof(ChatTextBlock),
            new PropertyMetadata(Visibility.Collapsed));

        [System.ComponentModel.Description("Visibility of top right arrow. Default collapsed.")]
        public Visibility TopRightArrowVisibility
        {
            get { return (Visibility)GetValue(TopRightArrowVisibilityProperty); }
            set { SetValue(TopRightArrowVisibilityProperty, value); }
        }

        public static readonly DependencyProperty BottomLeftArrowVisibilityProperty = DependencyProperty.Register(
            "BottomLeftArrowVisibility",
            typeof(Visibility),
            typeof(ChatTextBlock),
            new PropertyMetadata(Visibility.Collapsed));

        [System.ComponentModel.Description("Visibility of bottom left arrow. Default collapsed.")]
        public Visibility BottomLeftArrowVisibility
        {
            get { return (Visibility)GetValue(BottomLeftArrowVisibilityProperty); }
            set { SetValue(BottomLeftArrowVisibilityProperty, value); }
        }

        public static readonly DependencyProperty BottomRightArrowVisibilityProperty = DependencyProperty.Register(
            "BottomRightArrowVisibility",
            typeof(Visibility),
            typeof(ChatTextBlock),
            new PropertyMetadata(Visibility.Collapsed));

        [System.ComponentModel.Description("Visibility of bottom right arrow. Default collapsed.")]
        public Visibility BottomRightArrowVisibility
        {
            get { return (Visibility)GetValue(BottomRightArrowVisibilityProperty); }
            set { SetValue(BottomRightArrowVisibilityProperty, value); }
        }
        #endregion

        public ChatTextBlock()
        {
            // Makes the framework look up the default style keyed by this exact type; without it
            // no template is applied and none of these properties would be rendered.
            DefaultStyleKey = typeof(ChatTextBlock);
        }

        /// <summary>
        /// Returns whatever the base arrange pass returns, so the final size is decided entirely by
        /// the applied template's elements.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// Delegates measuring to the base Control as well, so the desired size also comes from the
        /// template.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            return base.MeasureOverride(availableSize);
        }
    }
}
