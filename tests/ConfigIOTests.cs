/*
 * Checks ConfigIO's file handling. A configuration written by Save comes back from Load with its
 * server settings, radio name, contact port and tag log flag intact. GetAvailableTags reads a
 * channel definition file and must not keep it open.
 */
using System.IO;
using ConfigurationIO;
using Xunit;

namespace Tests
{
    public class ConfigIOTests
    {
        [Fact]
        public void SaveThenLoadKeepsChannelsRadiosAndTags()
        {
            string path = Path.GetTempFileName();
            ConfigIO io = new ConfigIO();
            OPCServerSettings settings = new OPCServerSettings { serverName = "S", vendorString = "V", qualifier = '.', updateTime = 500, offlineUpdateTime = 900, logRate = 100, maxLogByteSize = 1000, logCreationDate = System.DateTime.Now };
            ChannelConfig channel = new ChannelConfig { Name = "Ch", Type = "RLX_FHE", Settings = new[] { "1000" } };
            // The radio is given its channel in the constructor but must still be added to
            // channel.Nodes to be saved.
            RadioConfig radio = new RadioConfig(channel) { Name = "R1", ContactInfo = new NodeContactInfo { ip = "127.0.0.1", port = 7001 } };
            radio.Tags.Add(new TagConfig { name = "Temp", log = true });
            channel.Nodes.Add(radio);
            io.Save(path, settings, new System.Collections.Generic.List<ChannelConfig> { channel });

            OPCServerSettings loaded;
            string xml;
            // channels comes back in file order, so the single saved channel is at index 0.
            var channels = io.Load(path, out loaded, out xml);
            Assert.Equal(500u, loaded.updateTime);
            Assert.Equal("R1", channels[0].Nodes[0].Name);
            Assert.Equal(7001, channels[0].Nodes[0].ContactInfo.port);
            Assert.True(channels[0].Nodes[0].Tags[0].log);
        }

        [Fact]
        public void ChannelFileIsFreeToWriteAfterItsTagsAreRead()
        {
            string path = Path.GetTempFileName();
            // A minimal channel definition: a version element and one tag.
            File.WriteAllText(path, "<channel><version>1.0</version><tag name=\"RSSI\" type=\"Int32\"/></channel>");
            Assert.Equal("RSSI", new ConfigIO().GetAvailableTags(path)[0].name);
            // Writing to the file and deleting it fail if GetAvailableTags left a handle open with
            // a sharing mode that denies writes.
            File.WriteAllText(path, "");
            File.Delete(path);
        }
    }
}
