/*
 * Builds device 1's list of streaming blocks from the trackpad's enabled options and the addresses
 * in the .ic file's Trackpad node. Each enabled option adds one block: a start address and a byte
 * count. The blocks are added in a fixed order, and the device joins blocks into a frame in list
 * order. The list is built on a pool thread and replaces the device's list in a single assignment.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using BackEnd;
using CommonModule;

namespace TrackpadModule
{
    public static class AddVariableStreamingClass
    {
        /// <summary>
        /// Sets device 1's streaming blocks for the options now chosen, in the order and sizes in
        /// which TrackpadModel.Dt_Tick lays out a frame. Dt_Tick drops a frame that is one byte
        /// off, so each size here is its L_sum step.
        /// </summary>
        public static Task AddVariableStreaming()
        {
            return Task.Run(() =>
            {
                XmlNode tpmodule = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad");
                // This looks up the current attribute name first and then oldName. When oldName is
                // null, name is looked up twice. If neither attribute exists, it returns null.
                string Address(string name, string oldName)
                {
                    return tpmodule.Attributes[name]?.Value ?? tpmodule.Attributes[oldName ?? name]?.Value;
                }
                // Per-cell blocks take 2 bytes a cell; bit blocks keep Dt_Tick's integer division.
                int cellbytes = TrackpadModel.trackpadModel.Is2D
                    ? TrackpadModel.trackpadModel.MaxRxs * TrackpadModel.trackpadModel.MaxTxs * 2
                    : TrackpadModel.trackpadModel.AmountOfRows * TrackpadModel.trackpadModel.AmountOfColumns * 2;
                // The division happens in int before Convert.ToDecimal, so Ceiling never rounds
                // up: 3 × 5 × 2 = 30, and 30 / 8 gives 3, not 4. A 2D or touch-2D pad uses rows ×
                // TouchBytesPerRow_2D instead.
                int bitbytes = !TrackpadModel.trackpadModel.Is2D && !TrackpadModel.trackpadModel.IsTouch2D
                    ? (int)Math.Ceiling(Convert.ToDecimal(TrackpadModel.trackpadModel.AmountOfRows * TrackpadModel.trackpadModel.AmountOfColumns * 2 / 8))
                    : TrackpadModel.trackpadModel.AmountOfRows * TrackpadModel.trackpadModel.TouchBytesPerRow_2D;

                // The order of the Adds below is the order of the bytes in each frame.
                List<(string Address, int Length)> blocks = new List<(string Address, int Length)>();
                // The counts block is also streamed when references are on, so that mode gives
                // counts and then references.
                if (TrackpadModel.trackpadModel.StreamCountsEnabled || TrackpadModel.trackpadModel.StreamCountsAndRefEnabled)
                {
                    blocks.Add((Address("CountValuesStartAddress", "TrackpadCountValues"), cellbytes));
                }
                if (TrackpadModel.trackpadModel.StreamCountsAndRefEnabled)
                {
                    blocks.Add((Address("ReferenceValuesStartAddress", "TrackpadReferenceValues"), cellbytes));
                }
                if (TrackpadModel.trackpadModel.StreamDeltasEnabled)
                {
                    blocks.Add((Address("DeltaValuesStartAddress", "TrackpadDeltaValues"), cellbytes));
                }
                if (TrackpadModel.trackpadModel.StreamATICompensationEnabled)
                {
                    blocks.Add((Address("ATICompensationValuesStartAddress", "TrackpadATICompensationValues"), cellbytes));
                }
                if (TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled.Contains(true))
                {
                    // Only the first enabled custom option is streamed, as only it is decoded.
                    blocks.Add((TrackpadModel.trackpadModel.CustomStreamingOptionsStartAddresses[TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled.IndexOf(true)], cellbytes));
                }
                if (TrackpadModel.trackpadModel.StreamTouchBitsEnabled)
                {
                    blocks.Add((Address("TouchStatusStartAddress", "TouchStatusValues"), bitbytes));
                }
                if (TrackpadModel.trackpadModel.StreamSnapBitsEnabled)
                {
                    blocks.Add((Address("SnapStatusStartAddress", "SnapStatusValues"), bitbytes));
                }
                if (TrackpadModel.trackpadModel.RelativeXYAvailable)
                {
                    // A null oldName means only the new attribute name is looked up.
                    blocks.Add((Address("RelativeXYStartAddress", null), 4));
                }
                if (TrackpadModel.trackpadModel.FingersIDAvailable)
                {
                    blocks.Add((Address("FingerIDStartAddress", null), TrackpadModel.trackpadModel.MaxAmountOfFingers));
                }
                if (TrackpadModel.trackpadModel.FingersXYAvailable)
                {
                    // Each finger gives 2 bytes per available field. For example, 5 fingers with 3
                    // fields gives 30 bytes.
                    blocks.Add((Address("FingerStartAddress", null), TrackpadModel.trackpadModel.MaxAmountOfFingers * TrackpadModel.trackpadModel.FingerDataAvailable.Count * 2));
                }
                if (TrackpadModel.trackpadModel.CircularDisplayActive)
                {
                    // Each finger takes 8 bytes of wheel output.
                    blocks.Add((Address("WheelOutputStartAddress", null), TrackpadModel.trackpadModel.MaxAmountOfFingers * 8));
                }
                // Assigning the whole list at once means a tick reads either the old layout or the
                // new one.
                DeviceDictionary.GetDevDict(1).StreamingBlocks = blocks;
            });
        }
    }
}
