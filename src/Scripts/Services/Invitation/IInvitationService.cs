public interface IInvitationService
{
	void Invite(InvitationApp invitationApp);
}
