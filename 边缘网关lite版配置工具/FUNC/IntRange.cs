/*
 * Declares attached integer minimum and maximum properties that any dependency object can carry,
 * read and written through the static Get and Set accessors; unset values fall back to 0 and 59.
 */
using System.Windows;

namespace 边缘网关lite版配置工具.FUNC
{
    public static class IntRange
    {
        public static void SetMinValue(DependencyObject dp, int value)
        {
            dp.SetValue(MinValueProperty, value);
        }

        public static int GetMinValue(DependencyObject dp)
        {
            return (int)dp.GetValue(MinValueProperty);
        }

        public static void SetMaxValue(DependencyObject dp, int value)
        {
            dp.SetValue(MaxValueProperty, value);
        }

        public static int GetMaxValue(DependencyObject dp)
        {
            return (int)dp.GetValue(MaxValueProperty);
        }

        /// <summary>
        /// Both properties are registered with IntRange as the owner type, so XAML and the
        /// accessors above refer to the same per-element value.
        /// </summary>
        private static readonly DependencyProperty MinValueProperty =
            DependencyProperty.RegisterAttached("MinValue", typeof(int), typeof(IntRange), new PropertyMetadata(0));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.RegisterAttached("MaxValue", typeof(int), typeof(IntRange), new PropertyMetadata(59));
    }
}
