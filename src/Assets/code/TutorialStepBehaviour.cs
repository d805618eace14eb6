/*
 * Sends its configured step to the tutorial manager each time the animator enters this state.
 */
using UnityEngine;

public class TutorialStepBehaviour : CustomTutorialInterface
{
    public TutorialStep Step;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Manager.Step(Step);
    }
}
