/*
 * Subtracts damage from the linked mine's hp and detonates it once hp falls below zero.
 */
using UnityEngine;

public class TrapMineHP : MonoBehaviour
{
    public TrapMine tp;

    private void MineDamage(float damage)
    {
        tp.hp -= damage;

        if (!tp.detonated && tp.hp < 0)
        {
            tp.DODetonation();
        }
    }
}
