using System.Collections.Generic;
using System.Threading.Tasks;

namespace DataStudio.Models.Capture
{
    /// <summary>
    /// Hands one parsed batch of sensor data from a device to its receiver. Keys are column names;
    /// values are single samples (short or int) or lists of samples, one list per column.
    /// </summary>
    public delegate Task IncomingDataCallback(string deviceName, Dictionary<string, object> data);
}
