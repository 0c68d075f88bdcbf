/*
 * Declares an empty internal Color class with a parameterless constructor.
 */
namespace System.Drawing
{
    internal class Color
    {
        public Color()
        {
        }
    }
}
