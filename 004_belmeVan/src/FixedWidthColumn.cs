/*
 * Lets a GridView column hold a preset width while the shared static flag hasitems is false, and
 * otherwise keep whatever width it is given (clamped to 0 when ActualWidth is negative). Width
 * coercion reads FixedWidth and hasitems, and any change to FixedWidth re-runs that coercion.
 */
using System.Windows;
using System.Windows.Controls;

namespace belmeVan
{
    public class FixedWidthColumn : GridViewColumn
    {
        public static readonly DependencyProperty FixedWidthProperty;

        /// <summary>
        /// Static, so one value governs every FixedWidthColumn; setting it does not re-coerce
        /// existing columns, so their Width must be reassigned afterwards for the change to show.
        /// </summary>
        public static bool hasitems { get; set; }

        static FixedWidthColumn()
        {
            FixedWidthColumn.FixedWidthProperty = DependencyProperty.Register("FixedWidth", typeof(double), typeof(FixedWidthColumn), new FrameworkPropertyMetadata(double.NaN, FixedWidthColumn.OnFixedWidthChanged));
            // Adds only the coercion callback to the inherited Width property for this type.
            GridViewColumn.WidthProperty.OverrideMetadata(typeof(FixedWidthColumn), new FrameworkPropertyMetadata(null, new CoerceValueCallback(FixedWidthColumn.OnCoerceWidth)));
        }
        private static object OnCoerceWidth(DependencyObject o, object baseValue)
        {
            FixedWidthColumn fixedWidthColumn = o as FixedWidthColumn;
            if (fixedWidthColumn != null)
            {
                if (!hasitems)
                {
                    // Example: with hasitems false and FixedWidth 120, assigning Width 300 still
                    // yields 120; an unset FixedWidth gives NaN, which a GridViewColumn treats as
                    // auto width.
                    return fixedWidthColumn.FixedWidth;
                }
                if (fixedWidthColumn.ActualWidth < 0.0)
                {
                    return 0.0;
                }
                return baseValue;
            }
            return 0.0;
        }
        public double FixedWidth
        {
            get
            {
                return (double)GetValue(FixedWidthColumn.FixedWidthProperty);
            }
            set
            {
                SetValue(FixedWidthColumn.FixedWidthProperty, value);
            }
        }
        private static void OnFixedWidthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FixedWidthColumn fixedWidthColumn = o as FixedWidthColumn;
            if (fixedWidthColumn != null)
            {
                fixedWidthColumn.CoerceValue(GridViewColumn.WidthProperty);
            }
        }
    }
}
