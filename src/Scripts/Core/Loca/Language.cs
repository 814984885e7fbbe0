public enum Language
{
	English,
	German,
	French
}
