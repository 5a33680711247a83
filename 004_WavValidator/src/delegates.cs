/*
 * Per-sample transform that WaveAudio.ApplyFilter applies to every channel value.
 */
namespace WavValidator
{
    public delegate float Filter(float value);
}
