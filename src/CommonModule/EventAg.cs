using Prism.Events;

namespace CommonModule
{
    public static class EventAg
    {
        /// <summary>
        /// The trackpad's draw event (PubSubEvent) is published here; TrackpadView subscribes
        /// DrawGrid to it.
        /// </summary>
        public static EventAggregator DrawTPEventAggregator { get; } = new EventAggregator();
    }
}
