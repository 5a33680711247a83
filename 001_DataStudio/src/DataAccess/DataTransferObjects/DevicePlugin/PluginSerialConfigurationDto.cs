using Newtonsoft.Json;

namespace DataStudio.DataAccess.DataTransferObjects.DevicePlugin;

/// <summary>
/// Serial port settings for a plugin connection.
/// </summary>
public class PluginSerialConfigurationDto
{
	/// <summary>
	/// The baud rate of the device. 
	/// Common value is 115200.
	/// </summary>
	[JsonProperty("baud")]
	public uint Baud { get; set; }

	/// <summary>
	/// The stop bits of the device. Value set 0 1 2 3
	/// 0 = None
	/// 1 = One
	/// 2 = two
	/// 3 = 1.5
	/// </summary>
	[JsonProperty("stop_bits")]
	public uint StopBits { get; set; }

	/// <summary>
	/// The parity of the device. Value set 0 1 2 3 or 4
	/// 0 = None
	/// 1 = Odd
	/// 2 = Even
	/// 3 = Mark
	/// 4 = Space
	/// </summary>
	[JsonProperty("parity")]
	public uint Parity { get; set; }

	/// <summary>
	/// The handshake specified by the device. Value set 0, 1, 2, or 3
	/// 0 = None
	/// 1 = XOnXOff
	/// 2 = RequestToSend
	/// 3 = RequestToSendXOnXOff
	/// </summary>
	[JsonProperty("handshake")]
	public uint Handshake { get; set; }

	/// <summary>
	/// The max live sample rate of the device.
	/// </summary>
	[JsonProperty("max_live_sample_rate")]
	public int MaxLiveSampleRate { get; set; }

	/// <summary>
	/// Never written to JSON, so the COM port must be chosen again after loading.
	/// </summary>
	[JsonIgnore]
	public string ComPort { get; set; }

    public PluginSerialConfigurationDto()
	{
    }

    /// <summary>
    /// Copies every setting, including ComPort, so edits to the copy leave the source untouched.
    /// </summary>
    public PluginSerialConfigurationDto(PluginSerialConfigurationDto configurationDto)
    {
        Baud = configurationDto.Baud;
        StopBits = configurationDto.StopBits;
        Parity = configurationDto.Parity;
        Handshake = configurationDto.Handshake;
        MaxLiveSampleRate = configurationDto.MaxLiveSampleRate;
        ComPort = configurationDto.ComPort;
    }
}
