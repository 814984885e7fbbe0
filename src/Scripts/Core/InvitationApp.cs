public enum InvitationApp
{
	Facebook,
	FacebookShare,
	Twitter,
	Whatsapp,
	EMail,
	SMS
}
