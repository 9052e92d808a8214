using System.Windows;
using System.Windows.Controls;

namespace LordaNia.WPF
{
    /// <summary>
    /// Attached properties for XAML: Key shows the translation of a key as a TextBlock's Text or a
    /// ContentControl's Content. It is a resource reference into the language dictionaries, so it
    /// follows each language change.
    /// </summary>
    public static class Language
    {
        public static readonly DependencyProperty KeyProperty = DependencyProperty.RegisterAttached(
            "Key", typeof(string), typeof(Language), new PropertyMetadata(null, OnKeyChanged));

        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.RegisterAttached(
            "Visibility", typeof(Visibility), typeof(Language), new PropertyMetadata(System.Windows.Visibility.Visible, OnVisibilityChanged));

        public static string GetKey(DependencyObject element) => (string)element.GetValue(KeyProperty);

        public static void SetKey(DependencyObject element, string value) => element.SetValue(KeyProperty, value);

        public static Visibility GetVisibility(DependencyObject element) => (Visibility)element.GetValue(VisibilityProperty);

        public static void SetVisibility(DependencyObject element, Visibility value) => element.SetValue(VisibilityProperty, value);

        private static void OnKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var property = d is TextBlock ? TextBlock.TextProperty : d is ContentControl ? ContentControl.ContentProperty : null;
            if (property != null && d is FrameworkElement element)
                element.SetResourceReference(property, e.NewValue);
        }

        /// <summary>Sets the element's own Visibility.</summary>
        private static void OnVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement element)
                element.Visibility = (Visibility)e.NewValue;
        }
    }
}
