// Replacements for small shared types of the maker's library (ZenriVel.DotNetShared): read
// results, channel addresses, the media player interface, video options and the test-console
// protocol names shared with the mobile app.
namespace ZenriVel.DotNetShared
{
    public sealed class LORResult
    {
        private readonly List<string> errors = new();

        public void AddError(string error) => errors.Add(error);

        public bool HasErrors => errors.Count > 0;

        public string AllErrors => string.Join(Environment.NewLine, errors);
    }

    /// <summary>One output channel: a LOR unit circuit, or a DMX universe (Network) channel.</summary>
    public readonly record struct ChannelStruct(LORDeviceType DeviceType, int Network, byte Unit, int Circuit)
    {
        public override string ToString() => DeviceType == LORDeviceType.Generic_DMX
            ? $"DMX {Network}/{Circuit}"
            : $"{Network}:{Unit:X2}/{Circuit}";
    }

    public interface ILorMediaPlayer
    {
        bool IsWindowFullScreen { get; set; }
    }

    public sealed record VideoPlaybackOptions(string Name)
    {
        public static readonly VideoPlaybackOptions Window = new("Window");
        public static readonly VideoPlaybackOptions FullScreen = new("FullScreen");
    }

    public static class Constants
    {
        public const int ColorIndexCustom = -1;
        public const int ColorIndexOff = -2;
        public const int ColorIndexSpecialCycle = -3;

        public const string TestConsoleCommandGetPreviews = "GetPreviews";
        public const string TestConsoleCommandGetAllPreviewProps = "GetAllPreviewProps";
        public const string TestConsoleCommandGetPropInfo = "GetPropInfo";
        public const string TestConsoleCommandRunTest = "RunTest";
        public const string TestConsoleCommandSetIntensity = "SetIntensity";
        public const string TestConsoleCommandClearProp = "ClearProp";
        public const string TestConsoleCommandPropId = "Id";

        public const string TestConsoleDataPreviews = "Previews";
        public const string TestConsoleDataCurrentPreview = "CurrentPreview";
        public const string TestConsoleDataPropName = "PropName";
        public const string TestConsoleDataPropType = "PropType";
        public const string TestConsoleDataPropStartChannel = "PropStartChannel";
        public const string TestConsoleDataPropCircuitCount = "PropCircuitCount";
        public const string TestConsoleDataPropNodeCount = "PropNodeCount";
        public const string TestConsoleDataTestList = "TestList";
        public const string TestConsoleDataTestColorIndex = "ColorIndex";
        public const string TestConsoleDataTestIntensity = "Intensity";

        public const string TestConsoleResponsePreviewList = "PreviewList";
        public const string TestConsoleResponseCurrentPreviewProps = "CurrentPreviewProps";
        public const string TestConsoleResponseGetPropInfo = "PropInfo";
    }
}

namespace ZenriVel.DotNetShared.NameIdCollection
{
    public record IdName(string Id, string Name);

    public class SharedObjectBase
    {
        public SharedObjectBase(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
    }
}
