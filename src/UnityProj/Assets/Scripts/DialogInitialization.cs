/*
 * Hands the inspector-assigned dialog prefab to Dialog's static initializer when DoInitialization
 * runs.
 */
using Rebar.Ui;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DialogInitialization : MonoBehaviour
{
    public GameObject DialogPrefab;
    
    void DoInitialization()
    {
        Dialog.InitializeWithDialogPrefab(DialogPrefab);
    }
}
