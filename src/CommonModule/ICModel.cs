using System.Xml;

namespace CommonModule
{
    /// <summary>
    /// The loaded .ic file: its XML document, the path it was read from (every save writes back
    /// to it) and the trackpad's refresh rate.
    /// </summary>
    public class ICModel
    {
        public static ICModel CurrentIC { get; set; }

        public XmlDocument ICDocument { get; }
        public string FileName { get; }

        /// <summary>
        /// Streaming interval in ms, from the Trackpad node's RefreshRate attribute; 30 when absent.
        /// </summary>
        public int TrackpadRefreshRate { get; set; }

        public ICModel(string fileName)
        {
            FileName = fileName;
            ICDocument = new XmlDocument();
            ICDocument.Load(fileName);
            TrackpadRefreshRate = int.Parse(ICDocument.SelectSingleNode("/IC/Modules/Trackpad")?.Attributes["RefreshRate"]?.Value ?? "30");
        }
    }
}
