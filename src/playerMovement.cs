/*
 * Holds the player's health, health meter, and control and invincibility flags.
 */
using UnityEngine;

public class playerMovement : MonoBehaviour
{
    public int health = 3;

    public Transform hpMeter;

    public bool usingJoystick, invincible;
}
