namespace DataStudio.Models.Capture.PluginHelpers.QuickAI
{
    /// <summary>
    /// What a QuickAI-family board (QuickAI, SensorTile) is asked to collect: the motion rate, which
    /// motion sensors or the microphone, and whether the data goes to the SD card instead of the
    /// live stream.
    /// </summary>
    public class QuickAIMotionConfig
    {
        public short MotionFrequency { get; set; }
        public bool GetAccelerometer { get; set; }
        public bool GetGyroscope { get; set; }
        public bool GetAudio { get; set; }
        public bool StoreToSD { get; set; }
    }
}
