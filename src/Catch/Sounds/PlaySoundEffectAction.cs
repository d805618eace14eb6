/*
 * Wraps one sound effect in a runnable action, so it plays through SoundManager when the action
 * runs.
 */
using UnityEngine;
using Rebar.Ui;

public class PlaySoundEffectAction : AbstractRunnableAction
{
    private readonly SoundEffect Effect;

    public PlaySoundEffectAction(SoundEffect effect) :
        base(0f)
    {
        Effect = effect;
    }
    
    protected override void Run()
    {
        SoundManager.PlaySound(Effect);
    }
}
