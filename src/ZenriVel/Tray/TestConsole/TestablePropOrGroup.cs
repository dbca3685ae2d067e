/*
 * Wraps either a single prop or a group of props in one uniform object for the test console,
 * carrying id, name, string type, start-channel text, node and channel counts and an RGB-pixel
 * flag. Two factory methods fill the private constructor. A prop supplies all of its own values; a
 * group supplies its counts, but takes its string type from a prop the caller passes in and its
 * start-channel text from the caller. Channels flattens the channels of every node of each prop in
 * PropOrGroup.PropList into one list on first read and caches it.
 */
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.NameIdCollection;
using ZenriVel.Preview;
using System.Linq;

namespace ZenriVel.Tray.TestConsole
{
    public class TestablePropOrGroup
    {
        /// <summary>
        /// Cache for Channels: null until the first read, then reused on every later read.
        /// </summary>
        private List<PropChannel>? channels;

        private TestablePropOrGroup(string id, string name, PropStringType stringType, string stringDescription, string startChannelDescription, int nodeCount, int totalChannels, bool isRgbPixels, PropOrGroupBase propOrGroup)
        {
            Id = id;
            Name = name;
            StringType = stringType;
            StringDescription = stringDescription;
            StartChannelDescription = startChannelDescription;
            NodeCount = nodeCount;
            TotalChannels = totalChannels;
            IsRgbPixels = isRgbPixels;
            PropOrGroup = propOrGroup;
        }

        public static TestablePropOrGroup FromProp(PropClass prop)
        {
            return new TestablePropOrGroup(
                prop.Id,
                prop.Name,
                prop.StringType,
                prop.StringDescription,
                prop.ChannelInfo.StartChannelDescription,
                prop.NodeCount,
                prop.TotalChannels,
                prop.IsRgbPixels,
                prop);
        }

        /// <summary>
        /// The string type and its short description come from the passed prop, not the group.
        /// IsRgbPixels is true only when every prop in the group's PropList is RGB pixels, and also
        /// when that list is empty, because All returns true on an empty sequence.
        /// </summary>
        public static TestablePropOrGroup FromGroup(PropGroup group, PropClass prop, string startChannelDescription)
        {
            return new TestablePropOrGroup(
                group.Id,
                group.Name,
                prop.StringType,
                prop.StringTypeShortDescription,
                startChannelDescription,
                group.NodeCount,
                group.TotalChannels,
                group.PropList.All(p => p.IsRgbPixels),
                group);
        }

        public IdName AsIdName => new(Id, Name);
        public int TotalChannels { get; }

        public bool IsRgbPixels { get; }

        public List<PropChannel> Channels
        {
            get
            {
                if (channels == null)
                {
                    // TotalChannels only sets the starting capacity; the list still grows if the
                    // flattened channel count is larger.
                    channels = new List<PropChannel>(TotalChannels);
                    foreach (var propItem in PropOrGroup.PropList)
                    {
                        // Props whose device type is None add no channels.
                        if (propItem.DeviceType == LORDeviceType.None)
                            continue;

                        foreach (var propNode in propItem.NodeList)
                        {
                            foreach (var ch in propNode.PropNode.Channels)
                            {
                                channels.Add(new PropChannel(propItem, ch));
                            }
                        }
                    }
                }
                return channels;
            }
        }

        public string Id { get; }
        public string Name { get; }

        public PropStringType StringType { get; }
        public string StringDescription { get; }
        public string StartChannelDescription { get; }
        public int NodeCount { get; }

        public PropOrGroupBase PropOrGroup { get; }

    }

    /// <summary>
    /// Pairs a channel with the prop that owns it, so the prop stays known after flattening.
    /// </summary>
    public record PropChannel(PropClass Prop, ChannelStruct Channel);
}
