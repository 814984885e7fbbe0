public enum MessageUiState
{
	Messages,
	Requests,
	General = Messages
}
