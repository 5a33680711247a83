using System.Collections.Generic;
using System.Linq;
using DataStudio.Models.Capture.PluginHelpers;

namespace DataStudio.Models.Import.QlsmParser
{
    /// <summary>
    /// The microphone of a device file; its raw samples (Rate, NumBits) become the wave file of
    /// the capture.
    /// </summary>
    public class QlsmAudio : QlsmSensor
    {
        public QlsmAudio(uint sensorId, int rate, int numBits, bool isUnsigned, int numChannels)
            : base(sensorId, rate, numBits, isUnsigned, numChannels)
        {
        }

        public override List<string> ColumnNames => NumChannels == 1
            ? new List<string> { CapturePluginHelper.SENSOR_AUDIO_NAME }
            : Enumerable.Range(1, NumChannels).Select(i => CapturePluginHelper.SENSOR_AUDIO_NAME + "_" + i).ToList();
    }
}
