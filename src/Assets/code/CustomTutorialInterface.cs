/*
 * Animator state behaviour base holding the TutorialManager passed to Initialize, which must run
 * before subclasses use Manager.
 */
using UnityEngine;

public class CustomTutorialInterface : StateMachineBehaviour
{
    protected TutorialManager Manager { get; private set; }

    public void Initialize(TutorialManager manager)
    {
        Manager = manager;
    }
}
