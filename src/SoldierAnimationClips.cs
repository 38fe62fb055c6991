/*
 * Serializable group of a soldier's animation clips (idle, walk, run, crouch, fall, landing,
 * reload, melee, gun idle), so a single field can hold them all.
 */
using System;
using UnityEngine;

[Serializable]
public class SoldierAnimationClips
{
    public AnimationClip gunIdle;
    public AnimationClip soldierFalling;
    public AnimationClip soldierIdle;
    public AnimationClip soldierWalk;
    public AnimationClip soldierRun;
    public AnimationClip soldierLanding;
    public AnimationClip soldierCrouchIdle;
    public AnimationClip soldierCrouchRun;
    public AnimationClip soldierReload;
    public AnimationClip meleeAttack;

    public SoldierAnimationClips()
    {
    }
}
