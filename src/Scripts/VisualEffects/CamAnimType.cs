public enum CamAnimType
{
	Damage_Flash,
	Enemy_Intro,
	Victory
}
