public enum WaveSetup
{
}
