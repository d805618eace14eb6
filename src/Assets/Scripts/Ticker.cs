/*
 * Scrolls a row of Text labels leftward, alternating message labels with separator labels.
 * InitializeTicker builds the label pools and fills the visible width. After that, each Update
 * moves the active labels by Speed per second, returns the labels that have passed the left edge
 * to the pool, and appends at most one message and its separator at the right edge. Pooled labels
 * are reused before new copies of Prototype are made. Messages come from a MainTickerMessageSource
 * that is rebuilt on each NewScene.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using System;
using UnityEngine.EventSystems;

public class Ticker : MonoBehaviour
{
    public MainTickerMessageSource Messages;
    public int MaxLabels = 10;
    public Text Prototype;
    public GameObject Root;

    public BottomBar Owner;

    private List<Text> InactiveLabels;
    private List<Text> ActiveLabels;

    public float Speed = 300.0f;
    public float Padding = 50f;
    public char Separator = '•';

    private float Width;

    private void LoadMessages()
    {
        // Built from the owner of the BottomBar's Overlay.
        Messages = new MainTickerMessageSource(Owner.Owner.Owner);
    }

    // Invoked to set the ticker messages to load all their messages again.
    //   Should be called when we load a new scene
    public void NewScene() {
        LoadMessages();
    }

    // initial construction
    public void InitializeTicker()
    {
        LoadMessages(); 
        ActiveLabels = new List<Text>();
        InactiveLabels = new List<Text>();
        // Prototype itself is the first pooled label, so it is used before any copy is made.
        InactiveLabels.Add(Prototype);
        // The width is read once here, so later resizes are not seen.
        Width = this.GetComponent<RectTransform>().rect.width;
        UpdateMessages(true);
       
    }

    private void OnDestroy()
    {
        Rebar.Util.NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    private void Update()
    {
        // ActiveLabels is null until InitializeTicker runs, so nothing scrolls before then.
        if (ActiveLabels != null)
        {
            UpdateMessages(false);
        }
    }

    private void UpdateMessages(bool fill)
    {
        // remove off screen message(s)
        int clearCount = 0;
        // Labels are appended left to right, so those past the left edge are the first clearCount
        // entries.
        foreach (Text text in ActiveLabels)
        {
            text.GetComponent<RectTransform>().anchoredPosition -=
                Vector2.right * Speed * Time.deltaTime;
            if (text.GetComponent<RectTransform>().anchoredPosition.x + text.preferredWidth < 0)
            {
                ++clearCount;
            }
        }

        if (clearCount > 0)
        {

            for (int i = 0; i < clearCount; ++i)
            {
                InactiveLabels.Add(ActiveLabels[i]);
                ActiveLabels[i].gameObject.SetActive(false);
            }
            ActiveLabels.RemoveRange(0, clearCount);
        }

        float width = 0;

        // we need to add a new on screen message or two to the right
        if (ActiveLabels.Count != 0)
        {
            // Right edge of the rightmost label plus Padding, which is where the next label
            // starts.
            width = ActiveLabels.Max(text =>
            {
                return text.GetComponent<RectTransform>().anchoredPosition.x +
                    text.preferredWidth + Padding;
            });
        }

        bool sawSeparator = false;

        // The loop also runs once more right after a message, so that every message is followed by
        // a separator.
        while (sawSeparator || width < Width)
        {
            Text text = null;

            // MaxLabels does not block the separator. With 9 active labels and MaxLabels 10, a
            // message makes 10 and its separator makes 11.
            if (InactiveLabels.Count > 0 && (sawSeparator || ActiveLabels.Count < MaxLabels))
            {
                text = InactiveLabels[InactiveLabels.Count - 1];
                InactiveLabels.RemoveAt(InactiveLabels.Count - 1);
                text.gameObject.SetActive(true);
            }
            else if (sawSeparator || ActiveLabels.Count < MaxLabels)
            {
                text = Instantiate(Prototype);
                text.transform.SetParent(transform, false);
            }
            else
            {
                // Haven't cleared the off-screen content, and don't have room to add more
                break;
            }

            ActiveLabels.Add(text);

            // Per frame, a new message starts at the right edge instead of right after the last
            // label, so it enters from off-screen. For example, with Width 800 and the last edge
            // plus padding at 650, it is placed at 800. During fill, labels are packed from x = 0.
            if (!fill && width < Width)
            {
                width = Width;
            }
            text.GetComponent<RectTransform>().anchoredPosition = new Vector2(width, 0);
            var displayer = text.GetComponent<TickerMessageDisplayer>();
            if (sawSeparator)
            {
                // Separator labels carry no message, so clicking them does nothing.
                displayer.Message = null;
                text.text = Separator.ToString();
            }
            else
            {
                displayer.Message = Messages.NextMessage();
            }
            width += text.preferredWidth + Padding;
            sawSeparator = !sawSeparator;
            // stop adding labels if we are supposed to
            if (!sawSeparator && !fill)
            {
                break;
            }
        }
    }
}
