/*
 * Publishes this GameObject as MessageQueue's static DialogRoot while it is enabled.
 */
using UnityEngine;

/// <summary>
/// Hooks into MessageQueue's DialogRoot.
/// </summary>
public class DialogRoot : MonoBehaviour
{
    private void OnEnable()
    {
        MessageQueue.DialogRoot = gameObject;
    }

    private void OnDisable()
    {
        // A root enabled later may have replaced this one, so the slot is cleared only while this
        // object still holds it.
        if (MessageQueue.DialogRoot == gameObject)
        {
            MessageQueue.DialogRoot = null;
        }
    }
}
