/*
 * Starts a WPF window that hosts TrackpadModule and drives device 1, taking an optional .ic path
 * and an optional register file. The .ic file is loaded first, then the window, its status line
 * and the "TrackpadRegion" control are built. The module is initialised, the trackpad is started,
 * and any register file is written. Once the window has rendered, the draw event is raised, the
 * streaming blocks and the frame receiver are set, and streaming starts. Closing the window stops
 * streaming and then the trackpad.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BackEnd;
using CommonModule;
using Prism.Events;
using Prism.Regions;
using TrackpadModule;

namespace TrackpadExample
{
    /// <summary>
    /// Does a Prism shell's part for TrackpadModule and sets the trackpad going:
    /// TrackpadExample.exe [file.ic] [registers.txt]
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application app = new Application() { ShutdownMode = ShutdownMode.OnMainWindowClose };
            // The .ic file is loaded before anything touches TrackpadModel, whose constructor reads it.
            ICModel.CurrentIC = new ICModel(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Trackpad.ic"));

            ContentControl region = new ContentControl();
            TextBlock status = new TextBlock() { Margin = new Thickness(4) };
            DockPanel.SetDock(status, Dock.Bottom);
            // Dispatcher.Invoke runs the update on the UI thread and blocks the publisher until it
            // is done, so messages from worker threads can reach the TextBlock.
            MessageClass.MessagePublished += (message, color) => app.Dispatcher.Invoke(() =>
            {
                status.Text = message;
                status.Foreground = color;
            });
            Window window = new Window() { Title = "Trackpad", Width = 1000, Height = 700, Content = new DockPanel() { Children = { status, region } } };

            RegionManager regionManager = new RegionManager();
            regionManager.AddRegion("TrackpadRegion", region);
            TrackpadModule1 module = new TrackpadModule1(regionManager);
            module.RegisterTypes(null);
            module.OnInitialized(null);

            TrackpadModel.trackpadModel.StartTrackpad();
            if (args.Length > 1)
            {
                // The values are in device 1's map before streaming starts in ContentRendered, so
                // the first frame already holds them.
                WriteRegisters(args[1]);
            }
            window.ContentRendered += async (sender, e) =>
            {
                EventAg.DrawTPEventAggregator.GetEvent<PubSubEvent>().Publish();
                await AddVariableStreamingClass.AddVariableStreaming();
                await UpdateTrackpadLoggingClass.UpdateTrackpadLogging();
                ReStartStreamingClass.ReStartStreaming();
            };
            window.Closed += (sender, e) =>
            {
                // Streaming is stopped before the trackpad, so no new frame arrives while it shuts
                // down.
                DeviceDictionary.GetDevDict(1).StopStreaming();
                TrackpadModel.StopTrackpad();
            };
            app.Run(window);
        }

        /// <summary>
        /// Writes each line of the file, "address byte byte ..." in hex, to device 1.
        /// </summary>
        private static void WriteRegisters(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                // A line with only an address, or a blank line, has fewer than two words and is
                // skipped.
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 1)
                {
                    // For example, "0200 0A FF" writes 0x0A at 0200 and 0xFF at 0201. A word that
                    // is not hex, or is above FF, makes Convert.ToByte throw.
                    DeviceDictionary.GetDevDict(1).CommsWrite(words[0], words.Skip(1).Select(word => Convert.ToByte(word, 16)).ToArray());
                }
            }
        }
    }
}
