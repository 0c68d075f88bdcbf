using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace CommonModule
{
    public static class CommonFunctions
    {
        /// <summary>
        /// True when bit 0-7 of the byte is 1.
        /// </summary>
        public static bool IsBitSet(byte value, int bit)
        {
            return (value & (1 << bit)) != 0;
        }

        /// <summary>
        /// Every descendant of type T in the visual tree below parent, depth first.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                {
                    yield return found;
                }
                foreach (T descendant in FindVisualChildren<T>(child))
                {
                    yield return descendant;
                }
            }
        }
    }
}
