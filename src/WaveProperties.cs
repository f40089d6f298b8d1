/*
 * Holds one wave's settings for the water shader, with a default preset.
 */
using UnityEngine;
using System;

[Serializable]   //  This is the component that allows a struct to be shown in the inspector
public struct WaveProperties
{
    public float waveLength;
    public float waveSpeed;
    public float waveAmplitude;
    public float waveUVSpeed;

    public Vector2 waveDirection;
    public Vector2 waveUVDirection;

    /// <summary>
    /// Parameter order differs from field order: both directions come before the UV speed.
    /// </summary>
    public WaveProperties(float wl, float ws, float wa, Vector2 wd, Vector2 wud, float wus)
    {
        this.waveLength = wl;
        this.waveSpeed = ws;
        this.waveAmplitude = wa;
        this.waveDirection = wd;
        this.waveUVDirection = wud;
        this.waveUVSpeed = wus;
    }

    /// <summary>
    /// Returns a new value on each read: length 20, speed 5, amplitude 0.5, both directions (0.5,
    /// 0.5), and UV speed 0.5. The setter does nothing.
    /// </summary>
    public static WaveProperties Default
    {
        get
        {
            return new WaveProperties(20f, 5f, 0.5f, Vector2.one * 0.5f, Vector2.one * 0.5f, 0.5f);
        }
        private set
        {
        }
    }

} // End WaveProperties
