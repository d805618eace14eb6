using UnityEngine;

public class AnimationButtonAudioTrigger : StateMachineBehaviour 
{
	// OnStateMachineEnter & OnStateMachineExit are called when entering a statemachine via its Entry Node
	// This can be used in cases when the StateMachine itself has transitions. For example:
	// StateMachineA could have an exit transition with its destination set to "Exit", this would cause
	// OnStateMachineExit to be called on StateMachineBehaviours that were added on StateMachineA.
	// This StateMachineBehaviours PASSED AS PARAMETERS can be used in the same way as State Machine Behaviours
	override public void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
	{
		Debug.Log("Enter");
	}

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
	{
		if(!animator.GetComponent<UIButtonAudioTrigger>()) {
			var component = animator.gameObject.AddComponent<UIButtonAudioTrigger>();
			component.Type = UIButtonAudioTrigger.ButtonType.Normal;
		}
	}
}
