public enum FeatureLootChance
{
}
