/*
 * Turns a markup string in Text into TextBlock inlines: bold, italic, underlined, hyperlinked and
 * style-keyed runs, plus line breaks. Each Text change clears Inlines and rewrites the bracket
 * shorthand and tag aliases into XML tags. The result is parsed under a <text> root and flattened
 * into a queue of formatted items, and each item becomes a Run, Underline, Hyperlink or LineBreak.
 * Style keys not found before the block is loaded are kept in the run's Tag and looked up again on
 * Loaded. Clicked links go to NavigateToUriCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

namespace PritaNix.Controls.TextBlocks
{
    /// <summary>
    /// Tells design tools that HyperlinkStyle holds a style targeting Hyperlink.
    /// </summary>
    [StyleTypedProperty(Property = "HyperlinkStyle", StyleTargetType = typeof(Hyperlink))]
    public class FormattedTextBlock : TextBlock
    {
        /// <summary>
        /// Dependency property for the Text property
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(FormattedTextBlock), new FrameworkPropertyMetadata(null, OnTextChanged));

        /// <summary>
        /// The default value is one OpenUrlCommand instance held in the metadata, so every block
        /// that does not set the property shares it; Link_RequestNavigate passes it the link's Uri.
        /// </summary>
        public static readonly DependencyProperty NavigateToUriCommandProperty = DependencyProperty.Register("NavigateToUriCommand", typeof(ICommand), typeof(FormattedTextBlock), new PropertyMetadata(new AbCommons.Commands.OpenUrlCommand()));

        /// <summary>
        /// Applied to each generated Hyperlink when it is built, and again on Loaded when it is not
        /// null.
        /// </summary>
        public static readonly DependencyProperty HyperlinkStyleProperty = DependencyProperty.Register("HyperlinkStyle", typeof(Style), typeof(FormattedTextBlock), new PropertyMetadata(null));


        /// <summary>
        /// Gets or sets the text content
        /// </summary>
        public string Text
        {
            // This is a distinct property from the one on TextBlock; its value only drives the
            // Inlines rebuild in OnTextChanged.
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ICommand NavigateToUriCommand
        {
            get => (ICommand)GetValue(NavigateToUriCommandProperty);
            set => SetValue(NavigateToUriCommandProperty, value);
        }

        public Style HyperlinkStyle
        {
            get => (Style)GetValue(HyperlinkStyleProperty);
            set => SetValue(HyperlinkStyleProperty, value);
        }


        /// <summary>
        /// Subscribing here hooks Loaded once per instance. Loaded can fire more than once, and
        /// OnLoaded clears each Tag it resolves so keys are not looked up twice.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Invoked when the <see cref="Text"/> property changes.
        /// </summary>
        /// <param name="d">TextBlock</param>
        /// <param name="e">Event data for the event.</param>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = (FormattedTextBlock)d;

            if (textBlock == null)
                return;

            // Inlines are cleared before the null check, so setting Text to null or empty leaves
            // the block empty.
            textBlock.Inlines.Clear();

            if (!(e.NewValue is string newText) || string.IsNullOrEmpty(newText))
                return;

            newText = UnsimplifyMarkup(newText);

            // Items come out in document order, each carrying the formatting of every tag around
            // it.
            var items = CollectItems(textBlock, newText);

            GenerateRunsFromItems(textBlock, items);
        }

        private static void GenerateRunsFromItems(FormattedTextBlock textBlock, Queue<FormattedTextItem> items)
        {
            // The queue is drained front to back, so inlines appear in the same order as the text.
            while (items.Count > 0)
            {
                var item = items.Dequeue();

                if (item.IsBreak)
                {
                    textBlock.Inlines.Add(new LineBreak());
                }
                else
                {
                    var run = new Run(item.Content);

                    if (item.IsBold)
                    {
                        run.FontWeight = FontWeights.Bold;
                    }

                    if (item.IsItalic)
                    {
                        run.FontStyle = FontStyles.Italic;
                    }

                    if (!string.IsNullOrEmpty(item.StyleKey))
                    {
                        // Before the block is in an element tree, resource lookup may find nothing
                        // that a later lookup would.
                        var style = (Style)textBlock.TryFindResource(item.StyleKey);
                        if (style == null && !textBlock.IsLoaded)
                        {
                            //If not found, attempt to resolve during OnLoaded
                            run.Tag = item.StyleKey;
                        }

                        // When the lookup fails the run gets a null Style here, and the key kept
                        // in Tag lets OnLoaded try again. Once the block is loaded, a missing key
                        // is not retried.
                        run.Style = style;
                    }

                    // Underline is checked before Url, so an item that is both underlined and
                    // inside an a tag becomes underlined text without a Hyperlink.
                    if (item.IsUnderlined)
                    {
                        // The underline pen takes the block's Foreground brush at build time;
                        // assigning a new Foreground later does not reach it.
                        var td = new TextDecoration
                        {
                            Pen = new Pen
                            {
                                Brush = textBlock.Foreground
                            }
                        };

                        var underline = new Underline(run)
                        {
                            TextDecorations = new TextDecorationCollection() { td }
                        };

                        textBlock.Inlines.Add(underline);
                    }
                    else if (!string.IsNullOrEmpty(item.Url))
                    {
                        try
                        {
                            // RelativeOrAbsolute also accepts relative strings such as the "#"
                            // given to an a tag without href.
                            Hyperlink h = new Hyperlink(run)
                            {
                                Style = textBlock.HyperlinkStyle,
                                NavigateUri = new Uri(item.Url, UriKind.RelativeOrAbsolute)
                            };
                            h.RequestNavigate += textBlock.Link_RequestNavigate;

                            textBlock.Inlines.Add(h);
                        }
                        catch (UriFormatException)
                        {
                            textBlock.Inlines.Add(run);
                        }
                    }
                    else
                    {
                        textBlock.Inlines.Add(run);
                    }
                }
            }
        }

        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            var textBlock = (FormattedTextBlock)sender;
            // A Run wrapped in an Underline or Hyperlink keeps its Tag on the inner Run, which is
            // resolved in its place.
            foreach (var inline in textBlock.Inlines)
            {
                // Each generated Span wraps exactly one Run, so FirstInline reaches it; a null
                // FirstInline falls back to the inline itself.
                var target = (inline as Span)?.Inlines.FirstInline ?? inline;
                var key = target.Tag as string;
                if (key != null)
                {
                    // If the key still finds nothing, the style becomes null, and clearing Tag
                    // stops later Loaded events from looking again.
                    target.Style = (Style)textBlock.TryFindResource(key);
                    target.Tag = null;
                }

                // Reapplying picks up a HyperlinkStyle set after Text was built; a null style
                // leaves each link's current style.
                if (inline is Hyperlink link)
                {
                    if (textBlock.HyperlinkStyle != null)
                    {
                        link.Style = textBlock.HyperlinkStyle;
                    }
                }
            }
        }

        /// <summary>
        /// Bracket syntax is converted only when the text contains "[/" or "/]". Doubled brackets
        /// survive as literal ones through the temporary triple-angle placeholders. For example,
        /// "[b]Hi[/b] [[x]]" becomes "&lt;b&gt;Hi&lt;/b&gt; [x]".
        /// </summary>
        private static string UnsimplifyMarkup(string text)
        {
            //Unsimplify
            if (text.Contains("[/") || text.Contains("/]"))
            {
                text = text.Replace("[[", "<<<")
                        .Replace("]]", ">>>")
                        .Replace('[', '<')
                        .Replace(']', '>')
                        .Replace("<<<", "[")
                        .Replace(">>>", "]");
            }

            // Makes <br> self-closing, which the XML parser requires.
            text = Regex.Replace(text, "<br>", "<br/>", RegexOptions.IgnoreCase);

            // A bare ampersand is escaped so it does not break parsing, while entities such as
            // "&lt;" and "&#65;" stay intact. For example, "A & B" becomes "A &amp; B".
            text = Regex.Replace(text, "&(?!#?\\w+;)", "&amp;");

            text = Regex.Replace(text, "<(/?)url", "<$1a", RegexOptions.IgnoreCase);

            text = Regex.Replace(text, "<(/?)style", "<$1s", RegexOptions.IgnoreCase);
            // style becomes s, and the s= form moves its value into a key attribute, so
            // "[style=Title]x[/style]" ends as <s key="Title">x</s>; quotes around the value are
            // optional.
            text = Regex.Replace(text, "<s=\"?([^\">]+)\"?>", "<s key=\"$1\">", RegexOptions.IgnoreCase);

            text = Regex.Replace(text, "<a=\"?([^\">]+)\"?>", "<a href=\"$1\">", RegexOptions.IgnoreCase);

            return text;
        }

        void Link_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // With a command set, the command receives the Uri and the event is marked handled.
            // With no command, the event is left unhandled and keeps routing.
            if (this.NavigateToUriCommand != null)
            {
                this.NavigateToUriCommand.Execute(e.Uri);
                e.Handled = true;
            }
        }

        private static Queue<FormattedTextItem> CollectItems(FormattedTextBlock textBlock, string newText)
        {
            var items = new Queue<FormattedTextItem>();

            try
            {
                // Whitespace is kept, so a space alone between two tags still separates them.
                var document = new XmlDocument { PreserveWhitespace = true };
                // The <text> wrapper gives plain text, or several top-level tags, the single root
                // element LoadXml requires.
                document.LoadXml("<text>" + newText + "</text>");

                var root = document.SelectNodes("text");
                // The block's own bold, italic and underline settings seed the flags. Tags can
                // only switch formatting on, so nothing inside can remove it.
                SplitNodes(items, root, textBlock.FontWeight >= FontWeights.Bold, textBlock.FontStyle == FontStyles.Italic,
                    textBlock.TextDecorations.Any(td => td.Location == TextDecorationLocation.Underline));
            }
            catch (XmlException)
            {
                // Whilst not being wrapped in text - it is not valid XML if anything contains markup characters
                // such as the ampersand so Xml Parsing will throw an exception;
                // The text is shown as written, so the escapes added for parsing are undone.
                items.Enqueue(new FormattedTextItem(System.Net.WebUtility.HtmlDecode(newText), textBlock.FontWeight >= FontWeights.Bold, textBlock.FontStyle == FontStyles.Italic,
                    textBlock.TextDecorations.Any(td => td.Location == TextDecorationLocation.Underline)));
            }

            return items;
        }

        /// <summary>
        /// Visits sibling nodes in order; together with SplitNode's recursion, this yields a
        /// depth-first, document-order walk.
        /// </summary>
        private static void SplitNodes(Queue<FormattedTextItem> items, XmlNodeList nodes, bool isBold, bool isItalic, bool isUnderlined, string url = null, string styleKey = null)
        {
            foreach (XmlNode node in nodes)
            {
                SplitNode(items, node, isBold, isItalic, isUnderlined, url, styleKey);
            }
        }

        /// <summary>
        /// Formatting flags are passed by value, so a tag only affects its own descendants. Only
        /// text, whitespace and element nodes produce output.
        /// </summary>
        private static void SplitNode(Queue<FormattedTextItem> items, XmlNode node, bool isBold, bool isItalic, bool isUnderlined, string url = null, string styleKey = null)
        {
            switch (node.NodeType)
            {
                case XmlNodeType.Text:
                case XmlNodeType.Whitespace:
                case XmlNodeType.SignificantWhitespace:
                    // InnerText of a text node is already unescaped, so "&amp;" in the markup
                    // shows as "&".
                    items.Enqueue(new FormattedTextItem(node.InnerText, isBold, isItalic, isUnderlined, url, styleKey));
                    break;
                case XmlNodeType.Element:
                    // Only elements with content apply their tag, and an unknown element with
                    // content passes its text through with the inherited formatting. Empty
                    // elements add nothing unless named br, lt, gt, sl, ob or cb. The last five
                    // stand for the characters < > / [ ] and keep bold, italic and underline, but
                    // not the url or style key.
                    if (node.HasChildNodes)
                    {
                        if (node.Name.Equals("b", StringComparison.OrdinalIgnoreCase))
                            isBold = true;
                        else if (node.Name.Equals("i", StringComparison.OrdinalIgnoreCase))
                            isItalic = true;
                        else if (node.Name.Equals("u", StringComparison.OrdinalIgnoreCase))
                            isUnderlined = true;
                        else if (node.Name.Equals("a", StringComparison.OrdinalIgnoreCase))
                            url = node.Attributes["href"]?.Value ?? "#";
                        else if (node.Name.Equals("s", StringComparison.OrdinalIgnoreCase))
                        {
                            // An s without a key sets styleKey to null, so its content drops any
                            // outer style key.
                            styleKey = node.Attributes["key"]?.Value;
                        }

                        SplitNodes(items, node.ChildNodes, isBold, isItalic, isUnderlined, url, styleKey);
                    }
                    else if (node.Name.Equals("br", StringComparison.OrdinalIgnoreCase))
                        items.Enqueue(new FormattedTextItem(true));
                    else if (node.Name.Equals("lt", StringComparison.OrdinalIgnoreCase))
                        items.Enqueue(new FormattedTextItem("<", isBold, isItalic, isUnderlined));
                    else if (node.Name.Equals("gt", StringComparison.OrdinalIgnoreCase))
                        items.Enqueue(new FormattedTextItem(">", isBold, isItalic, isUnderlined));
                    else if (node.Name.Equals("sl", StringComparison.OrdinalIgnoreCase))
                        items.Enqueue(new FormattedTextItem("/", isBold, isItalic, isUnderlined));
                    else if (node.Name.Equals("ob", StringComparison.OrdinalIgnoreCase))
                        items.Enqueue(new FormattedTextItem("[", isBold, isItalic, isUnderlined));
                    else if (node.Name.Equals("cb", StringComparison.OrdinalIgnoreCase))
                        items.Enqueue(new FormattedTextItem("]", isBold, isItalic, isUnderlined));
                    break;
            }
        }

        /// <summary>
        /// One flattened piece of text with the formatting it inherited, or a line break.
        /// </summary>
        private sealed class FormattedTextItem
        {
            /// <summary>
            /// Break items carry empty content; passing false instead yields an empty, unformatted
            /// text item.
            /// </summary>
            public FormattedTextItem(bool isBreak = false)
            {
                Content = string.Empty;
                IsBreak = isBreak;
            }

            public FormattedTextItem(string content, bool isBold, bool isItalic, bool isUnderlined, string url = null, string styleKey = null)
            {
                Content = content;
                IsBold = isBold;
                IsItalic = isItalic;
                IsUnderlined = isUnderlined;

                Url = url;
                StyleKey = styleKey;
            }

            public string Content { get; }

            public bool IsBold { get; }

            public bool IsItalic { get; }

            public bool IsUnderlined { get; }

            public string Url { get; set; }

            public string StyleKey { get; set; }

            public bool IsBreak { get; }
        }

    }
}
