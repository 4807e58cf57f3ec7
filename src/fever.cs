/*
 * Holds the fever flag; switching it off also makes the linked gameManager reset its fever
 * multiplier.
 */
using UnityEngine;

public class fever : MonoBehaviour
{
    public bool isFever;

    public gameManager gameManagerScript;

    public void toggleFever(bool on)
    {
        isFever = on;
        if (!on)
        {
            gameManagerScript.resetFeverMultiplier();
        }
    }

    public void resetFever()
    {
        toggleFever(false);
    }
}
