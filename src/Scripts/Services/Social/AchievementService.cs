using System;
using System.Collections.Generic;
using SAC.Shared.Enums;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class AchievementService
{
	private readonly HashSet<string> m_unlockedAchievements = new HashSet<string>();

	public bool IsSignedIn { get; private set; }

	public void Init(bool authenticate, Action<bool> finishCallback)
	{
		IsSignedIn = false;
		if (finishCallback != null)
		{
			finishCallback(IsSignedIn);
		}
	}

	public SocialType GetSocialType()
	{
		return Application.platform == RuntimePlatform.IPhonePlayer ? SocialType.Gamecenter : SocialType.Googleplay;
	}

	public string GetId()
	{
		return string.Empty;
	}

	public string GetUserName()
	{
		return string.Empty;
	}

	public List<IUserProfile> GetFriends()
	{
		return IsSignedIn ? new List<IUserProfile>(Social.knownUsers) : new List<IUserProfile>();
	}

	public bool TryGetAchievementServiceAvatarFromIdent(string ident, out Texture2D avatar)
	{
		IUserProfile profile = Social.knownUsers.Find(user => user.id == ident);
		avatar = profile != null ? profile.image : null;
		return avatar != null;
	}

	public void ReportUnlocked(string achievementIdent)
	{
		if (IsSignedIn && !string.IsNullOrEmpty(achievementIdent))
		{
			m_unlockedAchievements.Add(achievementIdent);
		}
	}

	public void ShowAchievementUI(Action onClosed)
	{
		if (onClosed != null)
		{
			onClosed();
		}
	}

	public void Logout()
	{
		IsSignedIn = false;
	}
}
