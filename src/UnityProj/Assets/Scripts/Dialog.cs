/*
 * Shows a modal dialog built from a prefab, with up to three buttons, a title and a message, and
 * reports one result to a callback. ShowAlert clones the prefab registered through
 * InitializeWithDialogPrefab, fills it with Initialize and parents it, and Start then plays the
 * intro. Yes, No, Cancel, Dismiss, Escape and destruction all route into the private Dismiss.
 * Dismiss accepts only the first result, disables the buttons, queues the outro that destroys the
 * object and then invokes Callback.
 */
using Rebar.Ui;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Rebar.Sauron;

public class Dialog : MonoBehaviour
{
    public delegate void DialogDismissedCallback(Dialog dialog, DialogResult result);

    public Text MessageBox;
    public Button[] Buttons;
    public GameObject[] ButtonSpacers;
    public Text Title;
    public Image TitleBack;
    public Image DarkLayer;
    public RectTransform DialogBox;
    public bool CanCloseWithEscape = true;
    public GameObject HideForeverToggle;

    /// <summary>
    /// Set by ShowAlert and invoked at most once, from Dismiss; the GUI fallback passes a null
    /// dialog instead.
    /// </summary>
    public DialogDismissedCallback Callback;

    public string Message
    {
        get
        {
            return MessageBox.text;
        }
        set
        {
            MessageBox.text = value;
        }
    }

    protected virtual bool CanClose { get { return true; } }

    public string TitleText
    {
        get { return Title.text; }
        set
        {
            // A null title is stored as empty, and TitleBack is shown only for a non-empty value.
            Title.text = value ?? string.Empty;
            if(TitleBack)
            {
                TitleBack.gameObject.SetActive(!string.IsNullOrEmpty(value));
            }
        }
    }

    public bool HideForever { get; set; }

    public bool HideForeverAvailable
    {
        get { return HideForeverToggle.activeSelf; }
        set { HideForeverToggle.SetActive(value); }
    }

    private float DisplayDelay;

    /// <summary>
    /// While this is null, ShowAlert uses the GUI dialog and returns null, so callers must handle a
    /// null return.
    /// </summary>
    private static GameObject DialogPrefab;

    public static void InitializeWithDialogPrefab(GameObject prefab)
    {
        DialogPrefab = prefab;
    }

    public static Dialog ShowAlert(GameObject parent, string message, string title = "Alert", string yes = "Yes", string no = "No", string cancel = "Cancel", DialogDismissedCallback callback = null, float displayDelay = 0f)
    {
        if (DialogPrefab == null)
        {
            Debug.Log("Cannot show custom dialog since it has not been initialized. Using GUI dialog instead");
            Rebar.Util.GUIDialog.ShowDialog(parent, message, title, yes, no, (result) =>
            {
                if (callback != null)
                    callback(null, (DialogResult)result);
            });
            return null;
        }

        var dialogObject = Instantiate(DialogPrefab);
        var dialog = dialogObject.GetComponent<Dialog>();
        dialog.Initialize(message, title, yes, no, cancel, displayDelay);
        dialog.transform.SetParent(parent.transform, false);
        dialog.Callback = callback;
        return dialog;
    }

    /// <summary>
    /// Expects at least three Buttons (yes, no, cancel in that order) and two ButtonSpacers. A null
    /// label hides its button; an empty string still shows it.
    /// </summary>
    public void Initialize(string message, string title, string yes, string no, string cancel, float displayDelay = 0f)
    {
        MessageBox.text = message;
        var hasYes = yes != null;
        var hasNo = no != null;
        var hasCancel = cancel != null;

        if(hasYes)
            Buttons[0].GetComponentInChildren<Text>().text = yes;
        else
            Buttons[0].gameObject.SetActive(false);

        if(hasNo)
            Buttons[1].GetComponentInChildren<Text>().text = no;
        else
            Buttons[1].gameObject.SetActive(false);

        if(hasCancel)
            Buttons[2].GetComponentInChildren<Text>().text = cancel;
        else
            Buttons[2].gameObject.SetActive(false);

        // Each spacer shows only when buttons exist on both of its sides. For example, yes "OK"
        // with no and cancel null hides both spacers, while three labels show both.
        ButtonSpacers[0].SetActive(hasCancel && (hasNo || hasYes));
        ButtonSpacers[1].SetActive(hasNo && hasYes);
        if(Title)
            TitleText = title;
        DisplayDelay = displayDelay;
    }

    protected virtual void Start()
    {
        AnimateIn();
    }

    protected virtual void AnimateIn()
    {
        var runner = this.GetActionRunner();
        runner.RunInParallel = false;
        runner.UnscaledTime = true;
        // The runner runs its actions in order, so this delay completes before the fade and scale
        // begin.
        if(DisplayDelay > 0f)
        {
            this.AddAction(new RunnableAction(null, DisplayDelay));
        }

        // The scale overshoots from 0.75 to 1.25 before settling at 1.
        var fade = DialogBox.GetComponent<CanvasGroup>() == null ? (DurationAction)DialogBox.gameObject.Fade(0.25f, 0f, 1f)
        : new FadeAction(DialogBox.GetComponent<CanvasGroup>(), 0.25f, 0f, 1f);
        var sequence = fade & new ScaleAction(DialogBox, 0.25f, Vector3.one * 0.75f, Vector3.one * 1.25f, Vector3.one);

        if (DarkLayer)
        {
            // The fade target is read before the layer's alpha is zeroed below, so the authored
            // alpha is restored; a layer authored at 0.6 fades from 0 to 0.6.
            sequence &= new FadeAction(DarkLayer, 0.25f, 0f, DarkLayer.color.a);
            var fullColorLayer = DarkLayer.color;
            fullColorLayer.a = 0f;
            DarkLayer.color = fullColorLayer;
        }

        this.AddAction(sequence);

        // The starting pose is set here so the box does not show at full size before the animation
        // steps in.
        DialogBox.localScale = Vector2.one * 0.75f;
        if(DialogBox.GetComponent<CanvasGroup>() != null)
        {
            DialogBox.GetComponent<CanvasGroup>().alpha = 0f;
        }
        else
        {
            DialogBox.gameObject.FadeTo(0f, 0f).Finish();
        }
    }

    private bool dismissed;
    public bool Dismissed { get { return dismissed; } }
    /// <summary>
    /// CanClose is checked before the dismissed flag, so a refused attempt leaves the dialog
    /// undismissed and a later call can still succeed.
    /// </summary>
    private void Dismiss(DialogResult result)
    {
        if (!CanClose)
        {
            return;
        }
        if(dismissed)
        {
            Debug.Log("Ignoring attempt to dismiss dialog a second time with result " + result);
            return;
        }
        dismissed = true;

        // Destroyed comes from OnDestroy, when the object is already going away, so the buttons
        // and outro are skipped.
        if(result != DialogResult.Destroyed)
        {
            if(Buttons != null)
            {
                foreach(var button in Buttons)
                {
                    if(button != null)
                    {
                        button.interactable = false;
                    }
                }
            }
            AnimateOutAndDestroy();
        }

        // The callback runs while the outro is still queued, not after the dialog is gone.
        if(Callback != null)
            Callback(this, result);
    }

    protected virtual void AnimateOutAndDestroy()
    {
        // Unity's overloaded bool is false once the component is destroyed.
        if(this)
        {

            var runner = this.GetActionRunner();
            runner.RunInParallel = false;
            runner.UnscaledTime = true;
            // Clearing pending actions, such as an unfinished intro, lets the outro start at once;
            // Destroy is queued after the fades and shrink.
            runner.RemoveAllActions();
            CompositeAction outFade = new CompositeAction();
            if (DarkLayer)
            {
                outFade &= new FadeAction(DarkLayer, 0.15f, 0f);
            }
            if (DialogBox)
            {
                var myCanvasGroup = DialogBox.GetComponent<CanvasGroup>();
                if (myCanvasGroup != null)
                {
                    outFade &= new FadeAction(myCanvasGroup, 0.25f, 1f, 0f);
                }
                else
                {
                    outFade &= DialogBox.gameObject.Fade(0.25f, 1f, 0f);
                }

                outFade &= new ScaleAction(DialogBox, 0.15f, Vector3.one * 0.75f).EaseIn();
            }
            this.AddAction(outFade);
            this.AddAction(new RunnableAction.DoAction(() => Destroy(gameObject)));
        }
    }

    public virtual void Update()
    {
        if (CanCloseWithEscape && Input.GetKeyUp(KeyCode.Escape) && SauronBehaviour.EscapePressedCanContinue())
        {
            Dismiss(DialogResult.Escape);
        }
    }

    public virtual void Yes()
    {
        Dismiss(DialogResult.Yes);
    }

    public virtual void No()
    {
        Dismiss(DialogResult.No);
    }

    public virtual void Cancel()
    {
        Dismiss(DialogResult.Cancel);
    }

    public virtual void Dismiss()
    {
        Dismiss(DialogResult.Dismissed);
    }

    private void OnDestroy()
    {
        // The callback still fires, with Destroyed, for a dialog that was destroyed before any
        // other dismissal.
        if (!dismissed)
        {
            Dismiss(DialogResult.Destroyed);
        }
    }
}
