/*
 * Adds attached behaviour to text elements. Trim detection measures a TextBlock's text with
 * FormattedText after layout and on each size change, and publishes the result in a read-only
 * IsTrimmed flag. With auto tooltips on, the tooltip shows the full text while trimmed and
 * otherwise goes back to the tooltip captured when the feature was enabled. Text casing copies the
 * uncased text into a hidden read-only property and rewrites the displayed text from it whenever
 * the text property changes. All state lives in attached properties on each element, not in static
 * fields.
 */
using PritaNix.Controls.TextBlocks;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace StartupStar.View.Extensions
{
    // https://stackoverflow.com/questions/5308687/applying-text-case-to-wpf-controls-like-textblock
    // https://stackoverflow.com/questions/821365/how-to-detect-textblock-text-trimming
    public static class TextBlockHelper
    {
        #region IsTrimDetectionEnabled Attached Property

        /// <summary>
        /// Setting true subscribes TextBlock_SizeChanged and false unsubscribes; the callback casts
        /// to TextBlock, so the target must be one.
        /// </summary>
        public static readonly DependencyProperty IsTrimDetectionEnabledProperty = DependencyProperty.RegisterAttached("IsTrimDetectionEnabled", typeof(bool), typeof(TextBlockHelper), new PropertyMetadata(false, OnIsTrimDetectionEnabledChanged));

        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        public static bool GetIsTrimDetectionEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsTrimDetectionEnabledProperty);
        }


        public static void SetIsTrimDetectionEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsTrimDetectionEnabledProperty, value);
        }

        #endregion

        #region AutoToolTipWhenTrimmed Attached Property

        /// <summary>
        /// Inherits, so setting it on a container reaches descendants; the change callback ignores
        /// any element that is not a TextBlock.
        /// </summary>
        public static readonly DependencyProperty AutoToolTipWhenTrimmedProperty = DependencyProperty.RegisterAttached("AutoToolTipWhenTrimmed", typeof(bool), typeof(TextBlockHelper), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits, OnAutoToolTipWhenTrimmedChanged));

        /// <summary>
        /// Holds the tooltip that was in place when auto tooltips were enabled; it is restored
        /// whenever the text is not trimmed.
        /// </summary>
        private static readonly DependencyPropertyKey _originalToolTipPropertyKey = DependencyProperty.RegisterAttachedReadOnly("OriginalToolTip", typeof(object), typeof(TextBlockHelper), new FrameworkPropertyMetadata(null));

        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        public static bool GetAutoToolTipWhenTrimmed(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoToolTipWhenTrimmedProperty);
        }


        public static void SetAutoToolTipWhenTrimmed(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoToolTipWhenTrimmedProperty, value);
        }

        private static object GetOriginalToolTip(DependencyObject obj)
        {
            return obj.GetValue(_originalToolTipPropertyKey.DependencyProperty);
        }

        #endregion

        #region IsTrimmed Read-only Attached Property

        /// <summary>
        /// Written only through this private key, from DetectTextTrimmed; styles and bindings read
        /// it through IsTrimmedProperty.
        /// </summary>
        private static readonly DependencyPropertyKey _isTrimmedPropertyKey = DependencyProperty.RegisterAttachedReadOnly("IsTrimmed", typeof(bool), typeof(TextBlockHelper), new PropertyMetadata(false));

        public static readonly DependencyProperty IsTrimmedProperty = _isTrimmedPropertyKey.DependencyProperty;

        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        public static bool GetIsTrimmed(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsTrimmedProperty);
        }

        /// <summary>
        /// Returns true when the text in the block's font would not fit the given or actual size;
        /// the optional arguments let a caller test other text or another size.
        /// </summary>
        public static bool NeedsTrim(TextBlock textBlock, string text = null, double? maxWidth = null, double? maxHeight = null)
        {
            // Before arrange the actual size is not settled, so the answer is false rather than a
            // measurement against a stale size.
            if (!textBlock.IsArrangeValid) return false;

            text = text ?? textBlock.Text;

            if (text == string.Empty) return false;

            maxWidth = maxWidth ?? textBlock.ActualWidth;
            maxHeight = maxHeight ?? textBlock.ActualHeight;

            var typeface = new Typeface(
                textBlock.FontFamily,
                textBlock.FontStyle,
                textBlock.FontWeight,
                textBlock.FontStretch);

            var formattedText = new FormattedText(
                text,
                Thread.CurrentThread.CurrentCulture,
                textBlock.FlowDirection,
                typeface,
                textBlock.FontSize,
                textBlock.Foreground,
                VisualTreeHelper.GetDpi(textBlock).PixelsPerDip);

            // Width available to the text is the block width minus horizontal padding plus 0.5 of
            // slack; for example, width 100 with padding 4 on each side gives 92.5.
            formattedText.MaxTextWidth = maxWidth.Value - textBlock.Padding.Left - textBlock.Padding.Right + 0.5;

            // MinWidth is the narrowest width the text can be laid out in, so if even that exceeds
            // the limit, wrapping cannot make it fit.
            if (formattedText.MinWidth > formattedText.MaxTextWidth) return true;

            // Height is measured with MaxTextWidth set, so wrapped lines count; it is rounded when
            // the block rounds its layout, so both sides are compared the same way.
            double maxFormattedTextHeight = textBlock.UseLayoutRounding ? Math.Round(formattedText.Height, 0) : formattedText.Height;
            double maxTextHeight = maxHeight.Value - textBlock.Padding.Top - textBlock.Padding.Bottom;
            
            // There seems to be a discrepancy of 0.5, ex. the text block may have a maxHeight of 8 but the text max height is 8.5.
            // So with textHeight - 0.5, it leaves some buffer. 
            if (maxFormattedTextHeight - maxTextHeight >= 0.5)
            {
                // For example, height 40 with padding 2 at the top and bottom gives 36; a text
                // height of 36.4 differs by 0.4 and is not trimmed, while 36.5 is.
                return true;
            }
            
            return false;
        }

        private static void OnIsTrimDetectionEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = (TextBlock)d;

            if (e.NewValue.Equals(true))
            {
                textBlock.SizeChanged += TextBlock_SizeChanged;
            }
            else
            {
                textBlock.SizeChanged -= TextBlock_SizeChanged;
            }
        }

        private static void OnAutoToolTipWhenTrimmedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = d as TextBlock;

            if (textBlock == null) return;

            // The current tooltip is captured before anything changes it, and detection is forced
            // on so size changes keep the result current.
            if (e.NewValue.Equals(true))
            {
                textBlock.SetValue(_originalToolTipPropertyKey, textBlock.ToolTip);
                textBlock.SetValue(IsTrimDetectionEnabledProperty, true);
            }

            // NeedsTrim answers false before arrange, so detection waits for the first
            // LayoutUpdated if layout has not yet run.
            if (textBlock.IsArrangeValid)
            {
                _ = DetectTextTrimmed(textBlock);
            }
            else
            {
                void handler(object sender, EventArgs ea)
                {
                    // A one-shot handler: it removes itself first, so later layout passes do not
                    // re-run detection through it.
                    textBlock.LayoutUpdated -= handler;

                    _ = DetectTextTrimmed(textBlock);
                }

                textBlock.LayoutUpdated += handler;
            }
        }
        
        /// <summary>
        /// Without a TextTrimming setting nothing is cut, so the flag is cleared without measuring.
        /// </summary>
        private static async Task DetectTextTrimmed(TextBlock textBlock)
        {
            if (textBlock.TextTrimming == TextTrimming.None)
            {
                textBlock.SetValue(_isTrimmedPropertyKey, false);
                return;
            }

            // The measurement is queued on the dispatcher at DataBind priority; the flag and
            // tooltip are set only after it completes.
            bool isTrimmed = await textBlock.Dispatcher.InvokeAsync(() =>
            {
                return NeedsTrim(textBlock);
            }, System.Windows.Threading.DispatcherPriority.DataBind);

            textBlock.SetValue(_isTrimmedPropertyKey, isTrimmed);

            // The tooltip shows the full text only while trimmed; otherwise the captured one is
            // restored, where auto tooltips captured one.
            if (isTrimmed && GetAutoToolTipWhenTrimmed(textBlock).Equals(true))
            {
                // While trimmed, the tooltip shows the whole text.
                textBlock.ToolTip = textBlock.Text;
            }
            else if (textBlock.ReadLocalValue(_originalToolTipPropertyKey.DependencyProperty) != DependencyProperty.UnsetValue)
            {
                textBlock.ToolTip = GetOriginalToolTip(textBlock);
            }
        }

        private static void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Each size change re-measures, since a resize can both cause and remove trimming.
            _ = DetectTextTrimmed((TextBlock)sender);
        }


        #endregion

        #region TextCase
        /// <summary>
        /// With Original, the text is left as written; with the other values, the text is rewritten
        /// from the stored uncased copy.
        /// </summary>
        public static readonly DependencyProperty TextCaseProperty =
            DependencyProperty.RegisterAttached(
                "TextCase", typeof(TextCase), typeof(TextBlockHelper),
                new PropertyMetadata(TextCase.Original, OnTextCaseChanged));

        /// <summary>
        /// Holds the uncased text that every casing starts from; only SetOriginalText writes it,
        /// and always with a string.
        /// </summary>
        private static readonly DependencyPropertyKey _originalTextPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly(
                "OriginalText", typeof(object), typeof(TextBlockHelper),
                new FrameworkPropertyMetadata(default(object)));

        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        [AttachedPropertyBrowsableForType(typeof(Run))]
        public static TextCase GetTextCase(DependencyObject obj)
        {
            return (TextCase)obj.GetValue(TextCaseProperty);
        }

        public static void SetTextCase(DependencyObject obj, TextCase value)
        {
            obj.SetValue(TextCaseProperty, value);
        }

        private static object GetOriginalText(DependencyObject obj)
        {
            return obj.GetValue(_originalTextPropertyKey.DependencyProperty);
        }

        private static void SetOriginalText(DependencyObject obj, string value)
        {
            obj.SetValue(_originalTextPropertyKey, value);
        }

        private static void OnTextCaseChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textProperty = GetTextProperty(d);
            var textDescriptor =
                DependencyPropertyDescriptor.FromProperty(
                    textProperty, d.GetType());

            // The text is captured only when leaving Original, so switching from upper to lower
            // case starts from the real text, not from the upper-cased one.
            if (TextCase.Original.Equals(e.OldValue))
            {
                SetOriginalText(d, (string)d.GetValue(textProperty));
            }

            // Going back to Original stops listening and writes the stored text back unchanged.
            if (TextCase.Original.Equals(e.NewValue))
            {
                textDescriptor.RemoveValueChanged(d, OnTextChanged);
                ApplyTextCase(d);
            }
            else
            {
                // Casing is applied before subscribing so that writing the cased text does not
                // fire OnTextChanged. A handler from an earlier casing is replaced, not added to.
                ApplyTextCase(d);
                textDescriptor.RemoveValueChanged(d, OnTextChanged);
                textDescriptor.AddValueChanged(d, OnTextChanged);
            }
        }

        private static void OnTextChanged(object sender, EventArgs e)
        {
            var obj = (DependencyObject)sender;
            var dp = GetTextProperty(obj);
            string newText = (string)obj.GetValue(dp);
            // The case-insensitive check separates this class's own writes from new text: stored
            // "Save" shown as "SAVE" matches, so the stored copy is kept, while new text "Open"
            // replaces it. Re-applying then writes the same value, which raises no further change.
            string oldText = (string)GetOriginalText(obj);

            // when the text changed but it wasn't us (when could this happen?)
            if (!string.Equals(newText, oldText, StringComparison.CurrentCultureIgnoreCase))
            {
                SetOriginalText(obj, (string)obj.GetValue(dp));
            }

            ApplyTextCase(obj);
        }

        private static void ApplyTextCase(DependencyObject obj)
        {
            var dp = GetTextProperty(obj);
            var textCase = GetTextCase(obj);
            var originalText = (string)GetOriginalText(obj);
            switch (textCase)
            {
                case TextCase.AllLower:
                    {
                        originalText = originalText.ToLower();
                        break;
                    }
                case TextCase.AllUpper:
                    {
                        originalText = originalText.ToUpper();
                        break;
                    }
            }
            // SetCurrentValue changes the shown value without replacing a binding or local value
            // on the text property.
            obj.SetCurrentValue(dp, originalText);
        }

        static DependencyProperty GetTextProperty(DependencyObject obj)
        {
            // FormattedTextBlock is tested before TextBlock, so its own TextProperty is used even
            // if it would also match TextBlock.
            if (obj is FormattedTextBlock)
            {
                return FormattedTextBlock.TextProperty;
            }
            if (obj is TextBlock)
            {
                return TextBlock.TextProperty;
            }
            if (obj is Run)
            {
                return Run.TextProperty;
            }
            // Any other element type makes the TextCase change callback throw.
            throw new NotSupportedException("Object must be TextBlock or Run.");
        }
        #endregion
    }
}
