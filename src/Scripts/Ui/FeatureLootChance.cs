public enum FeatureLootChance
{
	Low,
	Medium,
	High
}
