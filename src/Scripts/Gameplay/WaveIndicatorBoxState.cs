public enum WaveIndicatorBoxState
{
	None,
	Done,
	ToDo,
	Current,
	CurrentDone
}
