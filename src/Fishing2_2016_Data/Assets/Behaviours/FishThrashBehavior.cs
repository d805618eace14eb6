/*
 * While enabled, keeps the animator's Fighting flag on and drifts FightAmount toward a random
 * target between 0 and 1, at most one unit per second. The target is redrawn every 0.1 to 0.3
 * seconds.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class FishThrashBehavior : MonoBehaviour
{
    private float FightAmount
    {
        get
        {
            return GetComponent<Animator>().GetFloat("FightAmount");
        }

        set
        {
            GetComponent<Animator>().SetFloat("FightAmount", value);
        }
    }


    private void OnEnable()
    {
        GetComponent<Animator>().SetBool("Fighting", true);
    }

    private void OnDisable()
    {
        Animator animator = GetComponent<Animator>();
        // The animator may be missing or inactive when OnDisable runs, so the flag is cleared only
        // when it is still active.
        if (animator && animator.isActiveAndEnabled)
        {
            animator.SetBool("Fighting", false);
        }
    }
    
    private float FightAmountChangeTime;
    private float TargetFightAmount;

    private void Update()
    {
        FightAmountChangeTime -= Time.deltaTime;
        if (FightAmountChangeTime <= 0f) {
            this.TargetFightAmount = Random.value;
            this.FightAmountChangeTime = Random.Range (0.1f, 0.3f);
        }

        FightAmount = Mathf.MoveTowards(FightAmount, this.TargetFightAmount, Time.deltaTime);
    }
}
