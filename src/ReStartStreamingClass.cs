using BackEnd;
using CommonModule;

namespace TrackpadModule
{
    public static class ReStartStreamingClass
    {
        /// <summary>
        /// Starts device 1's streaming again at the .ic file's trackpad refresh rate.
        /// </summary>
        public static void ReStartStreaming()
        {
            DeviceDictionary.GetDevDict(1).StartStreaming(ICModel.CurrentIC.TrackpadRefreshRate);
        }
    }
}
