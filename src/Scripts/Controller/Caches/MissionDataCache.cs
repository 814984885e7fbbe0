/*
 * Keeps the client's mission list and a queue of mission changes made locally but not yet
 * confirmed by the server. Each queued change is applied to the in-memory mission right away, and
 * the queue is stored as JSON under two keys, one for daily missions and one for quests.
 * UpdateLocalMissionChangesFromPlayerPrefs reloads that queue from storage.
 * SendLocalChangesToServer drains it in batches: for each batch it sends the changes, copies the
 * server's character and inventory, removes the sent entries and rewrites storage before starting
 * the next batch. UpdateMissionDataCache must supply the mission list before changes are added or
 * missions are queried.
 */
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO;
using SAC.Shared.Enums;
using SAC.Shared.Models;

public class MissionDataCache
{
    private const string LocalQuestChangesPlayerPrefsIdent = "LocalQuestChanges_{0}_{1}";
    private const string LocalDailyChangesPlayerPrefsIdent = "LocalDailyChanges_{0}";
    private List<MissionBundleData> m_missionBundleDataList;
    /// <summary>
    /// Pending changes in the order they were added. Entries count as equal when they hold the same
    /// balancing data reference and the same result, and the removal after a send relies on that.
    /// </summary>
    private List<KeyValuePair<MissionBalancingData, MissionResult>> m_localMissionChanges = new List<KeyValuePair<MissionBalancingData, MissionResult>>();

    public List<KeyValuePair<MissionBalancingData, MissionResult>> LocalMissionChanges
    {
        get { return m_localMissionChanges; }
    }

    public List<MissionBundleData> MissionBundleDataList
    {
        get { return m_missionBundleDataList; }
    }

    private Root m_root
    {
        get { return Root.Instance; }
    }

    public void UpdateLocalMissionChangesFromPlayerPrefs()
    {
        // Replaces the in-memory queue wholesale, so any queued change that was not yet written to
        // storage is dropped.
        m_localMissionChanges = GetAllUnsavedLocalChangesFromPlayerPrefs();
    }

    public void UpdateMissionDataCache(List<MissionBundleData> missionBundleDataList)
    {
        m_missionBundleDataList = missionBundleDataList;
    }

    public void AddMissionChange(MissionBalancingData missionBalancingData, MissionResult missionResult)
    {
        // Matches the cached bundle by NameId, not by reference, so balancing data loaded
        // separately still finds its bundle.
        MissionBundleData missionBundleDataToUpdate = m_missionBundleDataList.Find((MissionBundleData missionBundleData) => string.Equals(missionBundleData.m_MissionBalancingData.NameId, missionBalancingData.NameId));
        AddMissionChange(missionBundleDataToUpdate, missionResult);
    }

    public void AddMissionChange(MissionBundleData missionBundleData, MissionResult missionResult)
    {
        // The change is queued even when it has no local effect, for example an increase on a
        // mission that is already fulfilled.
        m_localMissionChanges.Add(new KeyValuePair<MissionBalancingData, MissionResult>(missionBundleData.m_MissionBalancingData, missionResult));

        // Progress grows by one per change and stops once the mission is fulfilled, so extra
        // increases only reach the server.
        if (missionResult == MissionResult.IncreaseCurrentAmount && !missionBundleData.IsFulfilled)
        {
            missionBundleData.IncreaseObjectiveAmount(1);
        }

        else if (missionResult == MissionResult.NotifyMissionRewardClaimed)
        {
            missionBundleData.IsClaimed = true;
            if (!string.IsNullOrEmpty(missionBundleData.m_MissionBalancingData.FollowUp))
            {
                // The follow-up mission is added to the cached list at once, before the server
                // confirms the claim, so it can be shown immediately.
                AddFollowUpMission(missionBundleData, m_missionBundleDataList);
            }
        }
    }

    public void AddMetaMissionChange(MissionUiType missionUiType, MissionResult missionResult)
    {
        // The mission controller picks the bundle that tracks meta progress for this UI type. When
        // it returns null, the change is neither applied nor queued.
        MissionBundleData missionBundleData = ControllerContainer.MissionDataController.GetProgressMission(missionUiType, m_missionBundleDataList);
        if (missionBundleData != null)
        {
            AddMissionChange(missionBundleData, missionResult);
        }
    }

    public void SendLocalChangesToServer(Action onSendingAllLocalChangesFinished)
    {
        // This is the end of the recursion: the callback runs only once the queue is empty.
        if (m_localMissionChanges.Count < 1)
        {
            if (onSendingAllLocalChangesFinished != null)
            {
                onSendingAllLocalChangesFinished();
            }
            return;
        }

        {
            // Each batch's completion calls this method again, so batches go out one after another
            // until nothing is left.
            SendLocalChangesSetToServer(m_localMissionChanges, () => { SendLocalChangesToServer(onSendingAllLocalChangesFinished); });
            return;
        }
    }

    private void SendLocalChangesSetToServer(List<KeyValuePair<MissionBalancingData, MissionResult>> localChangesSet, Action onSendingChangeSetFinished)
    {
        if (localChangesSet == null || localChangesSet.Count < 1)
        {
            if (onSendingChangeSetFinished != null)
            {
                onSendingChangeSetFinished();
                return;
            }
        }

        // Batch example: queue [A claimed where A.FollowUp is "B", B increased]. The first batch
        // holds only A, and B waits until a later call no longer finds A in the queue.
        List<KeyValuePair<MissionBalancingData, MissionResult>> validChangeSetToSendTogether = GetValidChangeSetToSendTogether(localChangesSet);

        // The spinner reason is removed only inside the response callback.
        ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("SendLocalChangesSetToServer");

        DIContainer.SACWebClient.MissionFinished((MissionFinishedResponseDto response) =>
        {
            // The server's character and inventory overwrite the local copies, which already
            // contain the effects of the sent changes.
            m_root.Character.UpdateCharacterData(response.Character, false);
            m_root.Inventory.ReceiveInitialUpdate(DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob), false);

            foreach (KeyValuePair<MissionBalancingData, MissionResult> savedMissionChange in validChangeSetToSendTogether)
            {
                // Each Remove deletes one equal entry, so two identical changes in a batch remove
                // two entries from the queue.
                m_localMissionChanges.Remove(savedMissionChange);
            }
            // Entries whose mission id could not be resolved on reload have a null key. They are
            // never picked for a batch, so they are dropped here.
            m_localMissionChanges.RemoveAll((KeyValuePair<MissionBalancingData, MissionResult> missionChange) => missionChange.Key == null);

            // Storage is rewritten after every confirmed batch, so a restart reloads only the
            // changes still pending.
            SerializeAndUpdateLocalChangesInPlayerPrefs(m_localMissionChanges);

            ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("SendLocalChangesSetToServer");

            if (onSendingChangeSetFinished != null)
            {
                onSendingChangeSetFinished();
            }
        }, ControllerContainer.Account.GetAccountId(), m_root.Character.GetCharacterName(), GetSendableMissionChanges(validChangeSetToSendTogether));
    }

    public List<MissionBundleData> GetCurrentActiveMissionsWithObjective(MissionObjectiveType missionObjectiveType)
    {
        return m_missionBundleDataList.FindAll((MissionBundleData missionBundleData) => missionBundleData.m_MissionBalancingData.Objective == missionObjectiveType && !missionBundleData.IsFulfilled);
    }

    public MissionBundleData GetActiveMissionFromNameId(string nameId)
    {
        return m_missionBundleDataList.Find((MissionBundleData missionBundleData) => missionBundleData.m_MissionBalancingData != null && missionBundleData.m_MissionBalancingData.NameId == nameId);
    }

    public int GetClaimableMissionAmount(MissionUiType missionUiType)
    {
        // Counts missions of this UI type that are fulfilled but whose reward has not been
        // claimed.
        return m_missionBundleDataList.FindAll((MissionBundleData missionBundleData) => missionBundleData.m_MissionUiType == missionUiType && missionBundleData.IsFulfilled && !missionBundleData.IsClaimed).Count;
    }

    private List<KeyValuePair<MissionBalancingData, MissionResult>> GetValidChangeSetToSendTogether(List<KeyValuePair<MissionBalancingData, MissionResult>> missionChanges)
    {
        List<KeyValuePair<MissionBalancingData, MissionResult>> validChangeSetToSendTogether = new List<KeyValuePair<MissionBalancingData, MissionResult>>();
        for (int missionChangeIndex = 0; missionChangeIndex < missionChanges.Count; missionChangeIndex++)
        {
            // An entry is picked when its key is set and either it is a progress mission or no
            // change in the set names it as a FollowUp. This way a follow-up is sent only after
            // its predecessor has left the queue.
            if (missionChanges[missionChangeIndex].Key != null 
                && (ControllerContainer.MissionDataController.IsMissionNameIdProgressMission(missionChanges[missionChangeIndex].Key.NameId)
                || !missionChanges.Exists((KeyValuePair<MissionBalancingData, MissionResult> missionChange) => missionChange.Key != null && missionChange.Key.FollowUp == missionChanges[missionChangeIndex].Key.NameId)))
            {
                validChangeSetToSendTogether.Add(missionChanges[missionChangeIndex]);
            }
        }

        return validChangeSetToSendTogether;
    }

    private List<KeyValuePair<string, MissionResult>> GetSendableMissionChanges(List<KeyValuePair<MissionBalancingData, MissionResult>> missionChanges)
    {
        List<KeyValuePair<string, MissionResult>> sendableMissionChanges = new List<KeyValuePair<string, MissionResult>>(missionChanges.Count);

        for (int missionIndex = 0; missionIndex < missionChanges.Count; missionIndex++)
        {
            // Reduces each change to its NameId for the request and for JSON storage. Each key
            // must be non-null.
            sendableMissionChanges.Add(new KeyValuePair<string, MissionResult>(missionChanges[missionIndex].Key.NameId, missionChanges[missionIndex].Value));
        }

        return sendableMissionChanges;
    }

    private List<KeyValuePair<MissionBalancingData, MissionResult>> GetMissionChangeOfMissionSubtype(List<KeyValuePair<MissionBalancingData, MissionResult>> missionChanges, MissionUiType missionUiType)
    {
        // Daily collects daily missions and Quest collects every other mission type. Any other UI
        // type yields an empty list.
        return missionChanges.FindAll((KeyValuePair<MissionBalancingData, MissionResult> missionChange) => missionUiType == MissionUiType.Daily && missionChange.Key.MissionType == MissionType.Daily || missionUiType == MissionUiType.Quest && missionChange.Key.MissionType != MissionType.Daily);
    }

    private void AddFollowUpMission(MissionBundleData missionBundleDataToUpdate, List<MissionBundleData> missionBundleDataListToAddTo)
    {
        // The follow-up is looked up by its FollowUp id. If the lookup returns null, the new
        // bundle keeps null balancing data and the UI type None.
        MissionBalancingData missionBalancingData = DIContainer.BalancingProvider.GetBalancingData<MissionBalancingData>(missionBundleDataToUpdate.m_MissionBalancingData.FollowUp);
        MissionUiType newMissionUiType = MissionUiType.None;
        if (missionBalancingData != null)
        {
            newMissionUiType = missionBalancingData.MissionType == MissionType.Daily ? MissionUiType.Daily : MissionUiType.Quest;
        }

        MissionBundleData followUpMission = new MissionBundleData { m_MissionBalancingData = missionBalancingData, m_MissionUiType = newMissionUiType, m_DailyData = new DailyMissionData(), m_QuestData = new MissionData() };
        // Fulfillment is checked before the bundle joins the list, so a follow-up whose objective
        // is already met appears fulfilled.
        ControllerContainer.MissionDataController.CheckForLocalMissionFulfillment(followUpMission);
        missionBundleDataListToAddTo.Add(followUpMission);
    }

    private string GetLocalChangesPlayerPrefsIdent(MissionUiType missionUiType)
    {
        // Stays empty for UI types other than Daily and Quest. Callers treat an empty key as
        // having no storage.
        string localChangesPlayerPrefIdent = string.Empty;

        switch (missionUiType)
        {
            case MissionUiType.Daily:
                // For example, account id 42 gives "LocalDailyChanges_42". Quest keys also include
                // the character name, e.g. "LocalQuestChanges_42_Hero".
                localChangesPlayerPrefIdent = string.Format(LocalDailyChangesPlayerPrefsIdent, ControllerContainer.Account.GetAccountId());
                break;
            case MissionUiType.Quest:
                localChangesPlayerPrefIdent = string.Format(LocalQuestChangesPlayerPrefsIdent, ControllerContainer.Account.GetAccountId(), m_root.Character.GetCharacterName());
                break;
        }

        return localChangesPlayerPrefIdent;
    }

    private List<KeyValuePair<MissionBalancingData, MissionResult>> GetAllUnsavedLocalChangesFromPlayerPrefs()
    {
        // Daily changes come first and quests after them, so the reloaded queue follows that order
        // rather than the original order.
        List<KeyValuePair<string, MissionResult>> unsavedLocalDailyChanges = GetDeserializedLocalChangesFromPlayerPrefs(MissionUiType.Daily);
        unsavedLocalDailyChanges.AddRange(GetDeserializedLocalChangesFromPlayerPrefs(MissionUiType.Quest));

        List<KeyValuePair<MissionBalancingData, MissionResult>> unsavedLocalMissionChanges = new List<KeyValuePair<MissionBalancingData, MissionResult>>(unsavedLocalDailyChanges.Count);
        for (int missionChangeIndex = 0; missionChangeIndex < unsavedLocalDailyChanges.Count; missionChangeIndex++)
        {
            // Ids that the balancing provider cannot resolve become entries with a null key, which
            // are cleaned up after the next send.
            unsavedLocalMissionChanges.Add(new KeyValuePair<MissionBalancingData, MissionResult>(DIContainer.BalancingProvider.GetBalancingData<MissionBalancingData>(unsavedLocalDailyChanges[missionChangeIndex].Key), unsavedLocalDailyChanges[missionChangeIndex].Value));
        }

        return unsavedLocalMissionChanges;
    }

    private List<KeyValuePair<string, MissionResult>> GetDeserializedLocalChangesFromPlayerPrefs(MissionUiType missionUiType)
    {
        string localChangesPlayerPrefIdent = GetLocalChangesPlayerPrefsIdent(missionUiType);
        if (string.IsNullOrEmpty(localChangesPlayerPrefIdent))
        {
            return null;
        }

        // A missing key yields an empty string, and a null deserialization result falls back to an
        // empty list.
        string serializedMissionChanges = DIContainer.StorageService.GetString(localChangesPlayerPrefIdent, string.Empty);

        List<KeyValuePair<string, MissionResult>> missionChangesList = JsonConvert.DeserializeObject<List<KeyValuePair<string, MissionResult>>>(serializedMissionChanges);
        return missionChangesList ?? new List<KeyValuePair<string, MissionResult>>();
    }

    public void SerializeAndUpdateLocalChangesInPlayerPrefs(List<KeyValuePair<MissionBalancingData, MissionResult>> localChanges)
    {
        // Both keys are rewritten each time, so a domain with no pending changes is stored as an
        // empty JSON list.
        SerializeAndUpdateLocalChangesOfTypeInPlayerPrefs(localChanges, MissionUiType.Daily);
        SerializeAndUpdateLocalChangesOfTypeInPlayerPrefs(localChanges, MissionUiType.Quest);
    }

    public void SerializeAndUpdateLocalChangesOfTypeInPlayerPrefs(List<KeyValuePair<MissionBalancingData, MissionResult>> localChanges, MissionUiType missionUiType)
    {
        List<KeyValuePair<MissionBalancingData, MissionResult>> localChangesOfMissionDomain = GetMissionChangeOfMissionSubtype(localChanges, missionUiType);

        List<KeyValuePair<string, MissionResult>> sendableLocalChangesOfMissionDomain = GetSendableMissionChanges(localChangesOfMissionDomain);

        string localChangesPlayerPrefIdent = GetLocalChangesPlayerPrefsIdent(missionUiType);
        if (string.IsNullOrEmpty(localChangesPlayerPrefIdent))
        {
            return;
        }

        // Stored as a JSON list of Key/Value pairs holding the NameId and the result, the same
        // format that GetDeserializedLocalChangesFromPlayerPrefs reads back.
        string serializedMissionChanges = JsonConvert.SerializeObject(sendableLocalChangesOfMissionDomain);
        DIContainer.StorageService.SetString(localChangesPlayerPrefIdent, serializedMissionChanges);
    }
}
