public enum VisualEffectRotation
{
	Projectile,
	Target,
	Custom
}
