public enum VFXTrigger
{
	Start,
	Movement,
	Impact,
	Logic,
	Projectile,
	ProjectileImpact
}
