/*
 * Delegate for a received multiplayer invitation, flagged whether to auto-accept.
 */
namespace GooglePlayGames.BasicApi
{
    using GooglePlayGames.BasicApi.Multiplayer;
    public delegate void InvitationReceivedDelegate(Invitation invitation, bool shouldAutoAccept); 
}
