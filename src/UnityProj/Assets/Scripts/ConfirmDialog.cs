using UnityEngine.UI;

/// <summary>
/// This dialog has a secondary message designed to be a confirmation dialog.
/// </summary>
public class ConfirmDialog : Dialog
{
    public Text CriticalMessageBox;

    public string CriticalMessage
    {
        get
        {
            return CriticalMessageBox.text;
        }
        set
        {
            CriticalMessageBox.text = value;
        }
    }
}
