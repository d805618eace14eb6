/*
 * Shows a banner for quest events raised by Rebar's QuestsManager. Accepted quests get a "check
 * progress" banner, and completed ones get a "claim reward" banner with a particle effect. Each
 * event becomes a QuestBannerInfo held in QueuedQuests. StartAnimation shows an entry only while
 * the banner object is inactive, and AnimationFinished hides the banner and pulls the next entry.
 * InitializeOverlay must run first to subscribe the handlers and hide the banner.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Rebar;
using Rebar.Util;

public class QuestNotification : MonoBehaviour {
    public Text Title;
    public Text Description;
    public Text ClaimOrCheck;
    public GameObject ClaimParticle;

    private List<QuestBannerInfo> QueuedQuests;

    /// <summary>
    /// Subscribes to the manager and game services events; no banner appears until this has run.
    /// </summary>
    protected void InitializeOverlay()
    {
        Rebar.QuestsManager.QuestAccepted += HandleQuestAccepted;
        Rebar.QuestsManager.QuestCompleted += HandleQuestCompleted;
        Rebar.GameServices.Authenticated += HandleAuthenticated;
        Rebar.QuestsManager.QuestsLoaded += HandleQuestsLoaded;
        // Starting hidden lets the first StartAnimation call pass its inactive check.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Static, so all instances share it. It is reset on every authentication, so completed-quest
    /// reminders appear once per sign-in when quests load.
    /// </summary>
    private static bool QuestRemindersShown = false;
    private void HandleAuthenticated(object sender, EventArgs e)
    {
        QuestRemindersShown = false;
    }
    private void HandleQuestsLoaded(object sender, EventArgs e)
    {
        if (QuestRemindersShown)
        {
            return;
        }
        QuestRemindersShown = true;
        // The scan for completed quests runs in this message's callback rather than immediately.
        MessageQueue.GameMessages.QueueMessage(new InvisibleActionMessage(), (result) =>
        {
            foreach (var quest in QuestsManager.AllQuests.Values)
            {
                if (quest.stateEnum == Prime31.GPGQuestState.COMPLETED)
                {
                    ShowQuest(new QuestBannerInfo(quest.name, quest.questDescription, true));
                }
            }
        });
    }

    private void HandleQuestAccepted(object sender, QuestEventArgs e)
    {
        ShowQuest(new QuestBannerInfo(e.Name, e.Description, false));
    }

    private void HandleQuestCompleted(object sender, QuestEventArgs e)
    {
        ShowQuest(new QuestBannerInfo(e.Name, e.Description, true));
    }

    private void ShowQuest(QuestBannerInfo info)
    {
        if (QueuedQuests == null)
        {
            // Created on the first banner request.
            QueuedQuests = new List<QuestBannerInfo>();
        }
        QueuedQuests.Enqueue(info);
        StartAnimation();
    }

    private void StartAnimation() {
        // An active banner is never replaced; new entries wait in the list until AnimationFinished
        // hides it.
        if (QueuedQuests != null && QueuedQuests.Count > 0 && gameObject.activeSelf == false)
        {
            QuestBannerInfo info = QueuedQuests.Dequeue();
            Title.text = info.Title;
            Description.text = info.Description;

            ClaimParticle.SetActive(info.ForClaiming);
            ClaimOrCheck.text = info.ForClaiming ? "[ CLAIM REWARD ON THE MAIN MENU ]" : "[ CHECK PROGRESS ON THE MAIN MENU ]";
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Hides the banner, then shows the next queued entry if there is one.
    /// </summary>
    public void AnimationFinished() {
        gameObject.SetActive(false);
        StartAnimation();
    }

    private struct QuestBannerInfo
    {
        public readonly string Title;
        public readonly string Description;
        public readonly bool ForClaiming;
        public QuestBannerInfo(string title, string description, bool forClaiming)
        {
            Title = title;
            Description = description;
            ForClaiming = forClaiming;
        }
    }
}
