public enum ClassSelection
{
	Seraphim,
	Warrior,
	Archer
}
