/*
 * Tests ICModel against small temporary .ic files and against the sample files next to the test
 * assembly. They check that RefreshRate is read and defaults to 30, that an edit saved to FileName
 * survives a reload, and that each sample holds the Trackpad attributes the module parses without
 * null checks.
 */
using System;
using System.IO;
using System.Xml;
using CommonModule;
using Xunit;

namespace TrackpadModule.Tests
{
    public class ICModelTests
    {
        /// <summary>
        /// GetTempFileName creates an empty file. It is overwritten with a minimal document whose
        /// only node of interest is /IC/Modules/Trackpad, carrying the given attributes.
        /// </summary>
        private static string WriteIC(string trackpadAttributes)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<IC><Modules><Trackpad " + trackpadAttributes + " /></Modules></IC>");
            return path;
        }

        [Fact]
        public void AChangedAttributeIsSavedToTheFileItWasLoadedFrom()
        {
            string path = WriteIC("LineThickness=\"3\" RefreshRate=\"50\"");
            ICModel ic = new ICModel(path);
            Assert.Equal(50, ic.TrackpadRefreshRate);

            ic.ICDocument.SelectSingleNode("/IC/Modules/Trackpad").Attributes["LineThickness"].Value = "7";
            // FileName is the path the model was loaded from, so reloading the same path must show
            // the edit.
            ic.ICDocument.Save(ic.FileName);

            ICModel reloaded = new ICModel(path);
            Assert.Equal("7", reloaded.ICDocument.SelectSingleNode("/IC/Modules/Trackpad").Attributes["LineThickness"].Value);
        }

        [Fact]
        public void RefreshRateIs30WhenTheAttributeIsAbsent()
        {
            Assert.Equal(30, new ICModel(WriteIC("LineThickness=\"3\"")).TrackpadRefreshRate);
        }

        [Theory]
        [InlineData("Trackpad.ic")]
        [InlineData("Wheel.ic")]
        public void EachSampleHoldsWhatTheModuleReadsWithoutACheck(string sample)
        {
            // The samples are found in the test output folder, so they must be copied there with
            // the build.
            XmlNode trackpad = new ICModel(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sample)).ICDocument.SelectSingleNode("/IC/Modules/Trackpad");
            foreach (string size in new[] { "AmountOfRows", "AmountOfColumns", "MaxAmountOfFingers", "XResolution", "YResolution" })
            {
                Assert.True(int.Parse(trackpad.Attributes[size].Value) > 0, size);
            }
            foreach (string saved in new[] { "StreamingOption", "StreamTouch", "StreamSnap", "LineThickness" })
            {
                Assert.NotNull(trackpad.Attributes[saved]);
            }
            // LineColors is split on commas and needs at least one colour per finger. For example,
            // "Red,Blue,Green" passes with 3 fingers and fails with 4.
            Assert.True(trackpad.Attributes["LineColors"].Value.Split(',').Length >= int.Parse(trackpad.Attributes["MaxAmountOfFingers"].Value));
        }
    }
}
