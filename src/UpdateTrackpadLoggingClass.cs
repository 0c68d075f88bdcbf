using System.Threading.Tasks;
using BackEnd;

namespace TrackpadModule
{
    public static class UpdateTrackpadLoggingClass
    {
        /// <summary>
        /// Makes the trackpad the receiver of device 1's frames: each is queued on TPCollection,
        /// which TrackpadModel.Dt_Tick drains.
        /// </summary>
        public static Task UpdateTrackpadLogging()
        {
            DeviceDictionary.GetDevDict(1).FrameReceived = frame => TrackpadModel.trackpadModel.TPCollection.Enqueue(frame);
            return Task.CompletedTask;
        }
    }
}
