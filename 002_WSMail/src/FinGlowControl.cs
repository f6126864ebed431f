/*
 * Drives the "_GlowStrength" shader value on this object's first child renderer from the nuclear
 * power level, using a small state machine that Update advances each frame. A power change sets a
 * target glow from a curve and, if the fins are pulsing, starts a transition whose speed grows the
 * longer it runs. When power reaches 100 the transition hands off to a breath-ready curve; when
 * the HUD reports a nuclear breath, the breath curve plays and then the glow transitions back.
 * Init must run before any state logic, because it takes the material and subscribes to the HUD
 * event.
 */
using UnityEngine;
using System;

public class FinGlowControl : MonoBehaviour
{
    private const string GlowPropertyName = "_GlowStrength";
    [SerializeField] private AnimationCurve GlowVsPowerUpTo100;
    [SerializeField] private AnimationCurve BreathReadyAnimation;
    [SerializeField] private AnimationCurve BreathAnimation;
    /// <summary>
    /// Added to the transition speed each second, so the glow eases in: after 1 s at 0.4 the speed
    /// is 0.4 per second, and the glow has moved about 0.2.
    /// </summary>
    [SerializeField] private float GlowAccleration = 0.4f;
    [SerializeField] private float PulseSpeed = 2;
    [SerializeField] private float PercentOfCurentGlowToPulse = 0.2f;
    private Material GodzillaMaterial;

    private State CurrentState;
    private float CurrentGlow;
    private float TargetGlow;
    private float GlowTransitionSpeed;
    private float CurrentAnimationTime;
    private float PulseAmplitude;
    private float PulseStartTime;
    private int TargetNuclearPower;
    private bool GlowIncreasing;

    void Start()
    {
        GameMgr.Inst.NuclearPowerChanged += OnNuclearPowerChanged;
    }

    private void OnDestroy()
    {
        GameMgr.Inst.NuclearPowerChanged -= OnNuclearPowerChanged;
        GameSystem.Inst.Hud.NuclearBreathActivated -= OnNuclearBreathActivated;
    }
    
    // Should be initialized after GameSystem.Hud.
    public void Init()
    {
        TargetGlow = 0;
        CurrentGlow = 0;
        CurrentState = State.Pulsing;
        GodzillaMaterial = GetComponentInChildren<Renderer>().material;
        GameSystem.Inst.Hud.NuclearBreathActivated += OnNuclearBreathActivated;
    }

    private bool BreathReady
    {
        // Nuclear power is truncated to an int when stored, so 99.9 counts as 99 and does not make
        // the breath ready.
        get { return TargetNuclearPower == 100; }
    }

    private float GlowAt99NuclearPower
    {
        // The breath-ready curve's first key value is the threshold a transition must reach before
        // the breath-ready animation takes over.
        get { return BreathReadyAnimation.keys[0].value; }
    }

    // Brightens the fins over time
    private void AccelerateGlow(float dt)
    {
        GlowTransitionSpeed += dt * GlowAccleration;
        if (GlowIncreasing)
        {
            CurrentGlow += dt * GlowTransitionSpeed;
        }
        else if (GlowDecreasing)
        {
            CurrentGlow -= dt * GlowTransitionSpeed;
        }
    }

    // Returns a value in [-PulseAmplitude, PulseAmplitude] oscillating at PulseSpeed.
    private float Pulse(float pulseTime)
    {
        return (float)Math.Sin(pulseTime * PulseSpeed) * PulseAmplitude;
    }

    private void SetState(State state)
    {
        switch (state)
        {
            case State.Pulsing:
                // The amplitude grows with the square of the glow, so bright fins pulse wider:
                // glow 1.0 with 0.2 gives 0.2, while glow 0.5 gives 0.05.
                PulseAmplitude = PercentOfCurentGlowToPulse * CurrentGlow * CurrentGlow;
                PulseStartTime = Time.time;
                break;
            case State.Transitioning:
                GlowTransitionSpeed = 0;
                break;
            case State.Breathing:
                CurrentAnimationTime = 0;
                break;
            case State.BreathReady:
                CurrentAnimationTime = 0;
                break;
            default:
                break;
        }
        CurrentState = state;
    }

    // This function is called each frame that the application runs.
    private void Update()
    {
        switch (CurrentState)
        {
            case State.Pulsing:
                float glow = CurrentGlow;
                // With a target glow of zero the fins hold steady instead of pulsing.
                if (TargetGlow > 0)
                {
                    glow += Pulse(PulseStartTime - Time.time);
                }
                SetGlow(glow);
                break;

            case State.Transitioning:
                AccelerateGlow(Time.deltaTime);
                // Breath-ready takes priority over reaching the target, so at power 100 the glow
                // keeps climbing past TargetGlow until it reaches the first key of the
                // breath-ready curve.
                if (CurrentGlow >= GlowAt99NuclearPower && BreathReady)
                {
                    SetState(State.BreathReady);
                }
                else if (DoneTransitioning)
                {
                    SetState(State.Pulsing);
                }
                SetGlow(CurrentGlow);
                break;

            case State.BreathReady:
                if (!AnimateBreathReady(Time.deltaTime))
                {
                    SetState(State.Pulsing);
                    // After the breath-ready curve ends, the glow it reached becomes the new
                    // target, so pulsing centres on that value.
                    TargetGlow = CurrentGlow;
                }
                break;
            
            case State.Breathing:
                if (!AnimateDuringBreath(Time.deltaTime))
                {
                    // Leaving the breath curve resets the speed and moves toward the last
                    // TargetGlow, in the direction recorded by the last power change.
                    SetState(State.Transitioning);
                }
                break;
        }
    }

    private bool DoneTransitioning
    {
        get
        {
            // When the last power change left the target equal to the current glow, GlowIncreasing
            // is false and this is true at once, so the transition ends on its first frame.
            return ((GlowIncreasing && (CurrentGlow >= TargetGlow)) ||
                (GlowDecreasing && (CurrentGlow <= TargetGlow)));
        }
    }

    private bool GlowDecreasing
    {
        get { return !GlowIncreasing; }
    }

    private bool AnimateBreathReady(float dt)
    {
        return AnimateGlowCurve(BreathReadyAnimation, dt);
    }

    private bool AnimateDuringBreath(float dt)
    {
        return AnimateGlowCurve(BreathAnimation, dt);
    }

    // dt = Delta time, which is seconds since the last frame was rendered.
    // Returns true if the animation has not finished(Keys.Last.time <= CurrentAnimationTime)
    // This could be altered in the future to combine the intensity of pulsing with the
    // animation, whereas currently the glow is greater(pulses wider) during BreathReady/Breathing
    // than during Transitioning.
    private bool AnimateGlowCurve(AnimationCurve curve, float dt)
    {
        CurrentAnimationTime += dt;
        if (curve.IsPastLastKey(CurrentAnimationTime))
        {
            return false;
        }

        var glow = curve.Evaluate(CurrentAnimationTime);
        // The glow never drops below the value it already had while a curve plays; while the curve
        // sits lower, the pulse is added to the held glow instead.
        if (CurrentGlow > glow)
        {
            // Don't use the shrinking curve value. This makes sure visually
            // there is not a wimpy pulse at the beginning, then a strong pulse.
            glow = CurrentGlow + Pulse(PulseStartTime - Time.time);
        }
        else
        {
            CurrentGlow = glow;
        }
        SetGlow(glow);

        return true;
    }

    private void SetGlow(float glow)
    {
        GodzillaMaterial.SetFloat(GlowPropertyName, glow);
    }

    public void OnNuclearPowerChanged(float nuclearPower)
    {
        // GlowIncreasing is set once per power change. A change that arrives while a curve is
        // playing only updates the target, which a later transition then uses.
        TargetGlow = GlowVsPowerUpTo100.Evaluate(nuclearPower);
        GlowIncreasing = TargetGlow - CurrentGlow > 0;
        TargetNuclearPower = (int)nuclearPower;

        // Pulsing imbedded in the animations
        if(CurrentState == State.Pulsing)
        {
            SetState(State.Transitioning);
        }
    }

    public void OnNuclearBreathActivated()
    {
        SetState(State.Breathing);
    }

    enum State
    {
        Pulsing,
        Transitioning,
        BreathReady,
        Breathing
    }
}
