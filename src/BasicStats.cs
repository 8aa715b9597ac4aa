using System;

/// <summary>
/// Core stats of an entity; the increments are percentages added on top of the base values.
/// </summary>
[Serializable]
public struct BasicStats
{
    public float maxHealth;
    public float currentHealth;
    public float speed;
    public float damage;
    public float attackRate;
    public float bulletSpeed;
    public int speedIncrement;
    public int damageIncrement;
    public int attackRateIncrement;
    public int bulletSpeedIncrement;
    public bool canMove;
    public bool canRotate;
    public bool canAttack;
}
