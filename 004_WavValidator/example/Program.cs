using System;
using System.IO;
using WavValidator;

// Decodes the WAV file named on the command line and prints its format and the samples per channel.
using (FileStream stream = File.OpenRead(args[0]))
{
    WaveAudio audio = new WavReader().Decode(stream);
    if (!string.IsNullOrEmpty(audio.ErrorMessage))
    {
        Console.WriteLine(audio.ErrorMessage);
        return 1;
    }
    Console.WriteLine($"format {audio.FormatTag}, {audio.Channels} channel(s), {audio.SamplesPerSecond} Hz, {audio.BitsPerSample} bits");
    for (int channel = 0; channel < audio.Channels; channel++)
    {
        Console.WriteLine($"channel {channel}: {audio.ChannelData(channel).Length} samples");
    }
}
return 0;
