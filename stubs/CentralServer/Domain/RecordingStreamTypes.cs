// Stand-in for the central server's recording stream types. The archive stand-in names each
// stream folder of a track after one of these values.
namespace CentralServer
{
    public enum RecordingStreamTypes
    {
        Video = 0,
        SecondaryVideo = 1,
        Audio = 2,
    }
}
