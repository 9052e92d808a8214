/*
 * Declares attached properties that let any element carry glyph settings: width, height, content,
 * the side it docks to and its margin. The class only stores these values and registers no change
 * callbacks. Other XAML reads them through the Get methods or bindings. Each property has a
 * default, so an element that never sets one still reads a usable value.
 */
using System.Windows;
using System.Windows.Controls;

namespace StartupStar.View.Extensions
{
    public static class GlyphManager
    {
        #region DependencyProperty for GlyphWidth
        /// <summary>
        /// Defaults to 16 so an unset element still gets a square glyph together with the matching
        /// height default; the value is stored as a double.
        /// </summary>
        public static readonly DependencyProperty GlyphWidthProperty = DependencyProperty.RegisterAttached("GlyphWidth", typeof(double), typeof(GlyphManager), new PropertyMetadata(16d));
        public static double GetGlyphWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(GlyphWidthProperty);
        }

        public static void SetGlyphWidth(DependencyObject obj, double value)
        {
            obj.SetValue(GlyphWidthProperty, value);
        }
        #endregion
        #region DependencyProperty for GlyphHeight
        /// <summary>
        /// Defaults to 16, matching the width default, so both sides agree unless one is set.
        /// </summary>
        public static readonly DependencyProperty GlyphHeightProperty = DependencyProperty.RegisterAttached("GlyphHeight", typeof(double), typeof(GlyphManager), new PropertyMetadata(16d));
        public static double GetGlyphHeight(DependencyObject obj)
        {
            return (double)obj.GetValue(GlyphHeightProperty);
        }

        public static void SetGlyphHeight(DependencyObject obj, double value)
        {
            obj.SetValue(GlyphHeightProperty, value);
        }
        #endregion
        #region DependencyProperty for GlyphTemplate
        /// <summary>
        /// Typed as object with a null default and no callback, so any content, template or null
        /// can be stored; how it is used is up to the code that reads it.
        /// </summary>
        public static readonly DependencyProperty GlyphTemplateProperty = DependencyProperty.RegisterAttached("GlyphTemplate", typeof(object), typeof(GlyphManager), new PropertyMetadata(null));
        public static object GetGlyphTemplate(DependencyObject obj)
        {
            return obj.GetValue(GlyphTemplateProperty);
        }

        public static void SetGlyphTemplate(DependencyObject obj, object value)
        {
            obj.SetValue(GlyphTemplateProperty, value);
        }
        #endregion
        #region DependencyProperty for GlyphDock
        /// <summary>
        /// Defaults to Dock.Left, so a glyph sits before the content unless another side is chosen.
        /// </summary>
        public static readonly DependencyProperty GlyphDockProperty = DependencyProperty.RegisterAttached("GlyphDock", typeof(Dock), typeof(GlyphManager), new PropertyMetadata(Dock.Left));

        public static Dock GetGlyphDock(DependencyObject obj)
        {
            return (Dock)obj.GetValue(GlyphDockProperty);
        }

        public static void SetGlyphDock(DependencyObject obj, Dock value)
        {
            obj.SetValue(GlyphDockProperty, value);
        }
        #endregion
        #region DependencyProperty for GlyphMargin
        /// <summary>
        /// Defaults to a zero Thickness on all four sides.
        /// </summary>
        public static readonly DependencyProperty GlyphMarginProperty = DependencyProperty.RegisterAttached("GlyphMargin", typeof(Thickness), typeof(GlyphManager), new PropertyMetadata(new Thickness(0)));

        public static Thickness GetGlyphMargin(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(GlyphMarginProperty);
        }

        public static void SetGlyphMargin(DependencyObject obj, Thickness value)
        {
            obj.SetValue(GlyphMarginProperty, value);
        }
        #endregion

    }
}
