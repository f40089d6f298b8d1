/*
 * Counts down two real-time refill timers and restores the current character's health or stamina
 * to full each time one runs out. RefillUpdate advances the timers. SetEffectiveTimes and
 * CalculateTimeDifference rebuild them after a load by crediting the time that passed since the
 * save.
 */
using UnityEngine;
using System;

public class RefillTracker : MonoBehaviour
{
    private static RefillTracker _instance;
    public static RefillTracker instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<RefillTracker>();
            }
            return _instance;
        }
        set { _instance = value; }
    }
    void Awake()
    {
        if (_instance == null) _instance = this;
    }

    /// <summary>
    /// Refill periods in seconds: 360 for health and 720 for stamina.
    /// </summary>
    public float HealthRefillMaxTime = 360;
    public float StaminaRefillMaxTime = 12 * 60;

    private float effectiveHealthTime, effectiveStaminaTime;

    public float GetEffectiveHealthTime()
    {
        return effectiveHealthTime;
    }
    public float GetEffectiveStaminaTime()
    {
        return effectiveStaminaTime;
    }

    /// <summary>
    /// The elapsed seconds are split into whole refill periods plus a remainder, and the remainder
    /// is taken off the saved countdown. A countdown at or below zero wraps once and adds one more
    /// refill. Example: health period 360, saved 100, elapsed 1000 gives 2 passes and a remainder
    /// of 280, so the timer is -180, which wraps to 180 with 3 passes. A save time in the future
    /// clamps passes to 0 and lengthens the timer.
    /// </summary>
    public void CalculateTimeDifference(DateTime savedTime)
    {
        float tSeconds = (float)System.DateTime.Now.Subtract(savedTime).TotalSeconds;
        int passesHealth = Mathf.FloorToInt(tSeconds / HealthRefillMaxTime);
        if (passesHealth < 0) passesHealth = 0;
        int passesStamina = Mathf.FloorToInt(tSeconds / StaminaRefillMaxTime);
        if (passesStamina < 0) passesStamina = 0;

        float timerHealth = effectiveHealthTime - (tSeconds - HealthRefillMaxTime * passesHealth);
        float timerStamina = effectiveStaminaTime - (tSeconds - StaminaRefillMaxTime * passesStamina);

        if (timerHealth <= 0) { timerHealth += HealthRefillMaxTime; passesHealth++; }
        if (timerStamina <= 0) { timerStamina += StaminaRefillMaxTime; passesStamina++; }
        SetEffectiveTimes(timerHealth, timerStamina);

        // Each restore sets the value to its maximum, so several passes end the same as one.
        for (int i = 0; i < passesHealth; i++)
        {
            RestoreHealth();
        }
        for (int i = 0; i < passesStamina; i++)
        {
            RestoreStamina();
        }
    }

    public void SetEffectiveTimes(float health, float stamina)
    {
        SetHealthTime(health);
        SetStaminaTime(stamina);
    }

    public void SetHealthTime(float f)
    {
        effectiveHealthTime = f;
    }
    public void SetStaminaTime(float f)
    {
        effectiveStaminaTime = f;
    }

    public float GetHealthTime()
    {
        return effectiveHealthTime;
    }
    public float GetStaminaTime()
    {
        return effectiveStaminaTime;
    }

    /// <summary>
    /// Does nothing by itself each frame; its caller must run it. On reaching zero, a timer resets
    /// to the full period without carrying the overshoot, then restores.
    /// </summary>
    public void RefillUpdate()
    {
        float dT = Time.deltaTime;
        effectiveHealthTime -= dT;
        effectiveStaminaTime -= dT;
        if (effectiveHealthTime <= 0)
        {
            effectiveHealthTime = HealthRefillMaxTime;
            RestoreHealth();
        }
        if (effectiveStaminaTime <= 0)
        {
            effectiveStaminaTime = StaminaRefillMaxTime;
            RestoreStamina();
        }
    }

    void RestoreHealth()
    {
        GMRewrite.currentCharacter.Health.currentValue = GMRewrite.currentCharacter.Health.maxValue;
    }
    void RestoreStamina()
    {
        GMRewrite.currentCharacter.Stamina.currentValue = GMRewrite.currentCharacter.Stamina.maxValue;
    }
}
