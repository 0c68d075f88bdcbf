using System;
using System.Windows.Media;

namespace CommonModule
{
    public static class MessageClass
    {
        /// <summary>
        /// Raised with each message and the colour to show it in, for a host's status line.
        /// </summary>
        public static event Action<string, Brush> MessagePublished;

        public static void PublishMessage(string message, Brush color)
        {
            MessagePublished?.Invoke(message, color);
        }
    }
}
