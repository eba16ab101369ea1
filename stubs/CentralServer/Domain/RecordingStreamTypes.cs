// Stand-in for the central server's recording stream types. The archive stand-in names each
// stream folder of a track after one of these values.
using System.ComponentModel;

namespace CentralServer
{
    public enum RecordingStreamTypes
    {
        [Description("Video")]
        Video = 0,
        [Description("Secondary video")]
        SecondaryVideo = 1,
        [Description("Audio")]
        Audio = 2,
    }
}
