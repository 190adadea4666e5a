/*
 * Simulates a drivable car on four WheelColliders, with extra rear wheels that are only drawn, and
 * drives its sounds, lights, smoke and damage effects. Start builds the looping audio sources and
 * wheel smoke and caches the Rigidbody and the CarInput and CarUi components. Each frame Update
 * turns HP/HPMAX into fire, exhaust and explosion effects, settles which of UpPlr, UpBot and UpNet
 * is in charge, works out Sceplenie and motorInput, then shifts gears and places the wheel meshes.
 * Each physics step FixedUpdate applies braking, the differential split and anti-roll forces, then
 * Engine turns wheel RPM and gear ratios into EngineRPM, crossfades the engine loops and writes
 * motor torque for the chosen drive layout. Both loops share fields such as Sceplenie, motorInput,
 * EngineRPM, currentGear, reversing and speed, so a value one loop writes is what the other reads
 * next.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// The attribute keeps a Rigidbody on the object, so the GetComponent call in Start always finds
/// one for rigid.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class CarControl : MonoBehaviour {
    /// <summary>
    /// Cached in Start and used by Engine, AntiRollBars, WheelAlign and Chassis; Start runs before
    /// the first FixedUpdate, so it is set before any physics code reads it.
    /// </summary>
    private Rigidbody rigid;  
    private bool mobileHandbrake;

	/// <summary>
	/// Update builds motorInput from Gaz, and UpNet mode forces it to 0 every frame.
	/// </summary>
	public float Gaz;
	/// <summary>
	/// Engine uses Brake as a 0..1 scale on brake torque, and Update reads whether it is above zero
	/// to decide Sceplenie in gears 0 and 2.
	/// </summary>
	public float Brake;
	public float Steer;
	/// <summary>
	/// Update compares HP/HPMAX with 0.5 (exhaust smoke), 0.3 (hand a bot-driven car over to
	/// UpNet), 0.25 (fire) and 0 (explosion); HPMAX must not be zero. Every place that lowers HP
	/// clamps it at 0.
	/// </summary>
	public float HP = 200;
	public float HPMAX = 200;
	/// <summary>
	/// Set once OnCollisionEnter has handled a hit and cleared by OnCollisionExit, so further
	/// contacts add no HP loss until some contact ends.
	/// </summary>
	public bool ColisionBody = false;
    /// <summary>
    /// Starts true; Update sets it false when the explosion fires, and from then on it forces UpNet
    /// each frame and lets ExplosionTimer run.
    /// </summary>
    public bool MHP = true;
	
	/// <summary>
	/// Visual wheel meshes; WheelAlign moves and spins them every frame to match the colliders.
	/// </summary>
	public Transform FrontLeftWheelTransform;
	public Transform FrontRightWheelTransform;
	public Transform RearLeftWheelTransform;
	public Transform RearRightWheelTransform;
	
	/// <summary>
	/// Physics wheels that take all steering, motor and brake torque; the four must be assigned
	/// before Start, because SmokeInit parents the smoke to them.
	/// </summary>
	public WheelCollider FrontLeftWheelCollider;
	public WheelCollider FrontRightWheelCollider;	
	public WheelCollider RearLeftWheelCollider;
	public WheelCollider RearRightWheelCollider;

	/// <summary>
	/// Read in step with ExtraRearWheelsCollider by the same index in WheelAlign, so this array
	/// needs at least as many entries as the collider array.
	/// </summary>
	public Transform[] ExtraRearWheelsTransform;
	public WheelCollider[] ExtraRearWheelsCollider;

	/// <summary>
	/// WheelAlign sets SteeringWheel to the car's rotation times Euler(RulX, RulY, RulZ), with the
	/// Z angle reduced by twelve times the front steer angle.
	/// </summary>
	public Transform SteeringWheel;
	public float RulX;
	public float RulY;
	public float RulZ;

	/// <summary>
	/// TypeInit rewrites rwd, fwd and awd from _wheelTypeChoise every Update, so after the first
	/// frame exactly one of them is true; setting them directly does not last.
	/// </summary>
	[HideInInspector]
	public bool rwd;
	[HideInInspector]
	public bool fwd= true;
	[HideInInspector]
	public bool awd;

	/// <summary>
	/// driftAngle is divided by this before it is added to the front wheel yaw and to the steering
	/// wheel turn.
	/// </summary>
	private int steeringAssistanceDivider = 5;
	
	/// <summary>
	/// When false, Update skips Lights and ShiftGears and FixedUpdate skips Engine; motor torque is
	/// then zero and every wheel gets brake/12.
	/// </summary>
	public bool canControl = true;
	/// <summary>
	/// True lets ShiftGears shift on RPM timers; false makes it wait for the RCCShiftUp and
	/// RCCShiftDown buttons.
	/// </summary>
	public bool automaticGear = true;
	/// <summary>
	/// Peak torque; Engine multiplies it by engineTorqueCurve at EngineRPM/maxEngineRPM, and the
	/// rear or front reversing paths use it unscaled.
	/// </summary>
	public float engineTorque = 2500f; 
	/// <summary>
	/// Used to normalise RPM for the torque curve and for the per-step RPM decay, and Engine sets
	/// motorInput to 0 whenever EngineRPM goes above it.
	/// </summary>
	public float maxEngineRPM = 6000f; 
	public float minEngineRPM = 1000f;
	/// <summary>
	/// Centre of a band 200 RPM wide each way in Update: below it motorInput is forced to 1, inside
	/// it motorInput has a floor falling from 1 to 0. With 500, EngineRPM 400 gives a floor of
	/// -(400-700)/400 = 0.75.
	/// </summary>
	public float hhoEngineRPM = 500f;
	public float gloEngineRPM = 250f;
	/// <summary>
	/// ShiftGears downshifts once EngineRPM has stayed below ponEngineRPM for more than 0.1 s, and
	/// upshifts once it has stayed above povEngineRPM for more than 0.3 s.
	/// </summary>
	public float ponEngineRPM = 1000f;
	public float povEngineRPM = 2000f;
	/// <summary>
	/// Engine overwrites this each step with Lerp(defsteerAngle, highspeedsteerAngle,
	/// speed/highspeedsteerAngleAtspeed); with 40, 10 and 100, speed 50 gives 25 degrees, and any
	/// speed of 100 or more gives 10.
	/// </summary>
	public float steerAngle = 40f;
	public float highspeedsteerAngle = 10f;
	public float highspeedsteerAngleAtspeed = 100f;
	/// <summary>
	/// Scales the difference in suspension travel across an axle into the force AntiRollBars
	/// applies.
	/// </summary>
	public float antiRoll = 10000f;
	/// <summary>
	/// Base brake torque: full on the handbrake, brake/25 at idle throttle, brake/12 with no
	/// control, brake*Brake under Engine.
	/// </summary>
	public float brake = 4000f;
	/// <summary>
	/// Engine cuts motor torque on the driven wheels when speed, which is velocity magnitude times
	/// 3, goes above this.
	/// </summary>
	public float maxspeed = 180f;
	/// <summary>
	/// True splits torque between left and right by wheel RPM in Differantial; false uses fixed
	/// shares of 0.5 per driven wheel, or 0.25 for AWD.
	/// </summary>
	public bool useDifferantial = true;
    /// <summary>
    /// Multiplies the gear ratio in both EngineRPM and motor torque; PonigP toggles it between 1
    /// and PeredatChisloKPPPonig.
    /// </summary>
    public float Ponig = 1f;

    /// <summary>
    /// Chassis copies its local position, scaled by the car's scale on each axis, into
    /// rigid.centerOfMass, and only runs when chassis is assigned.
    /// </summary>
    public Transform COM;
	
	/// <summary>
	/// Smoothed rear-right sideways slip, clamped to ±35 in WheelAlign, that adds yaw to the front
	/// wheel meshes and the steering wheel.
	/// </summary>
	private float driftAngle;

    /// <summary>
    /// Control mode flags that Update resolves in the order UpPlr, UpBot, UpNet: each block clears
    /// the other two, so when several are set the earliest wins.
    /// </summary>
    public bool UpPlr;
	public bool UpBot;
	public bool UpNet;
	public bool RulVk;

    public bool driftMode;
	/// <summary>
	/// With autoReverse on, canGoReverseNow stays true every step; otherwise Engine allows reverse
	/// only after the car has slowed below speed 5 with motorInput at or above -0.1.
	/// </summary>
	public bool autoReverse;
    /// <summary>
    /// Engine sets reversing only while this is true, motorInput is at or below zero and rear-left
    /// wheel RPM is under 20.
    /// </summary>
    private bool canGoReverseNow;

	/// <summary>
	/// _totalGears, totalGears - 1, is the highest gear a manual upshift can reach; automatic
	/// upshifts stop one gear lower.
	/// </summary>
	public int totalGears = 6;
	public float gearShiftRate = 10f;

    /// <summary>
    /// TypeInit maps the chosen value onto the fwd, rwd and awd flags; AWDFWD changes the choice at
    /// runtime.
    /// </summary>
    public enum WheelType { FWD, RWD, AWD }
	public WheelType _wheelTypeChoise;

	/// <summary>
	/// Sampled at EngineRPM/maxEngineRPM, so its keys should cover 0 to 1 and a little beyond for
	/// RPM that overshoots.
	/// </summary>
	public AnimationCurve engineTorqueCurve;	
	
	[HideInInspector]
	public float[] gearSpeed;
	/// <summary>
	/// Recomputed from the curve in each Engine call and used in all forward and gear 0 torque
	/// formulas.
	/// </summary>
	public float torque;
	/// <summary>
	/// Set only in gears 2 and up, as EngineRPM divided by the gear ratio, PerdatChisloMost, Ponig
	/// and that side's front differential ratio.
	/// </summary>
	public float FLWEngineRPM;
	public float FRWEngineRPM;
	public float RLWEngineRPM;
	public float RRWEngineRPM;
	
	[HideInInspector]
	public float speed;
    
    /// <summary>
    /// Per-wheel share of throttle that Differantial sets each physics step before Engine reads it;
    /// drive formulas clamp motorInput times this share to 0..1.
    /// </summary>
    private float differantialRatioRightF;
    private float differantialRatioLeftF;
    private float differantialDifferenceF;
    private float differantialRatioRightR;
    private float differantialRatioLeftR;
    private float differantialDifferenceR;
    
    private float resetTime;
    /// <summary>
    /// Highest manual gear index; gears run from 0 to this value.
    /// </summary>
    private int _totalGears{get{return totalGears - 1;}}

    /// <summary>
    /// Gear 0 applies negative torque, gear 1 applies none and holds a 0.12 brake torque, gears 2
    /// and up drive forward. Every gear index used must be valid in PeredatChisloKPP.
    /// </summary>
    public int currentGear;
	/// <summary>
	/// Per-gear ratio indexed by currentGear; multiplied with PerdatChisloMost and Ponig it turns
	/// rear wheel RPM into engine RPM and scales torque.
	/// </summary>
	public float[] PeredatChisloKPP;
    public float PeredatChisloKPPPonig;
    public float PerdatChisloMost;
    /// <summary>
    /// Seconds that EngineRPM has stayed above povEngineRPM (U) or below ponEngineRPM (P);
    /// ShiftGears adds Time.deltaTime to them and resets them.
    /// </summary>
    public float VremiaPrevishRPMU;
    public float VremiaPrevishRPMP;
	/// <summary>
	/// True for the half second a ChangingGear coroutine waits; Update holds motorInput at 0 and
	/// leaves Sceplenie alone while it is set.
	/// </summary>
	public bool changingGear;

	/// <summary>
	/// Spin angle of each wheel mesh in degrees, growing by rpm*6*Time.deltaTime, which is
	/// rpm*360/60 degrees per second.
	/// </summary>
	private float _rotationValueFL,_rotationValueFR,_rotationValueRL,_rotationValueRR;
	private float[] RotationValueExtra;	

	/// <summary>
	/// Captured in Start before Engine starts overwriting steerAngle, so it keeps the low-speed
	/// lock the Lerp starts from.
	/// </summary>
	private float defsteerAngle;
	
	private float _forwardStiffnessFL,_forwardStiffnessFR,_forwardStiffnessRL,_forwardStiffnessRR;
	private float _stiffnessFL,_stiffnessFR,_stiffnessRL,_stiffnessRR;
	/// <summary>
	/// Set in Engine; Lights reads it to switch between brake and reverse lights.
	/// </summary>
	private bool reversing;
	/// <summary>
	/// Toggled by the L key in Lights while UpPlr is set.
	/// </summary>
	private bool headLightsOn;
	
	/// <summary>
	/// Forward acceleration from the change in local z velocity over one fixed step; lastVelocity
	/// holds the previous step's value.
	/// </summary>
	private float acceleration; 
	private float lastVelocity;
	private float gearTimeMultiplier;
	
	/// <summary>
	/// Ring buffer of averaged rear wheel RPM written each Engine call at MSTRPMI; MSTRPMS holds
	/// the average Update uses for gearbox sound pitch.
	/// </summary>
	public float[] MSTRPM;
	public int MSTRPMI;
	public float MSTRPMS;

	/// <summary>
	/// Parent objects for the audio sources: gearbox loops, skid, crash and start sounds go under
	/// KPP, the engine loops under DVI.
	/// </summary>
	public GameObject KPP;
	public GameObject DVI;
	/// <summary>
	/// One looping source per clip, all started at volume 0; Update gives 0.5 volume to ZFR in gear
	/// 0, ZF1 in gear 2, ZF2 in 3, ZF3 in 4, ZF4 in 5, and ZFN while Sceplenie is above zero.
	/// </summary>
	public AudioClip ZFR;
	public AudioClip ZFN;
	public AudioClip ZF1;
	public AudioClip ZF2;
	public AudioClip ZF3;
	public AudioClip ZF4;
	public AudioSource ZFRS;
	public AudioSource ZFNS;
	public AudioSource ZF1S;
	public AudioSource ZF2S;
	public AudioSource ZF3S;
	public AudioSource ZF4S;
    /// <summary>
    /// skidSound loops from Start, and SkidAudio sets its volume from tyre slip; each crash sound
    /// is a new one-shot source made with a random clip from crashClips.
    /// </summary>
    private AudioSource skidSound;
    public AudioClip skidClip;
    private AudioSource crashSound;
    public AudioClip[] crashClips;
	/// <summary>
	/// Eight looping engine sources that Engine crossfades by EngineRPM, two at a time; the start
	/// sound is a one-shot source that destroys itself.
	/// </summary>
	private AudioSource engineStartSound;
	public AudioClip engineStartClip;
	private AudioSource engineSound460;
	private AudioSource engineSound522;
	private AudioSource engineSound632;
	private AudioSource engineSound847;
	private AudioSource engineSound989;
	private AudioSource engineSound1434;
	private AudioSource engineSound1880;
	private AudioSource engineSound2400;
	public AudioClip engineClip460;
	public AudioClip engineClip522;
	public AudioClip engineClip632;
	public AudioClip engineClip847;
	public AudioClip engineClip989;
	public AudioClip engineClip1434;
	public AudioClip engineClip1880;
	public AudioClip engineClip2400;
	private AudioSource gearShiftingSound;
	public AudioClip[] gearShiftingClips;
	
	/// <summary>
	/// Worked out in Update from Gaz and the hhoEngineRPM band, and held at 0 while changingGear;
	/// Engine and Braking read it, and Engine zeroes it above maxEngineRPM.
	/// </summary>
	[HideInInspector]
	public float motorInput;
	/// <summary>
	/// Scales the front steer angle in Update and the yaw torque AntiRollBars adds when both rear
	/// wheels touch ground.
	/// </summary>
	[HideInInspector]
	public float steerInput;
	/// <summary>
	/// Multiplies every forward and gear 0 drive torque; 1 leaves them unchanged.
	/// </summary>
	[HideInInspector]
	public float boostInput = 1f;

	/// <summary>
	/// Value used for the torque curve, engine sounds and shift timers; Engine sets it from
	/// EngineRPMM, EngineRPMN or a blend of the two, depending on gear and Sceplenie.
	/// </summary>
	[HideInInspector]
    public float EngineRPM;
	/// <summary>
	/// RPM implied by the average rear wheel RPM times the gear ratios, and by Sceplenie when that
	/// is above 0.25.
	/// </summary>
	public float EngineRPMM;
	/// <summary>
	/// Free-running RPM: each step it loses 16*EngineRPMN/maxEngineRPM and gains 32*motorInput. At
	/// full throttle it settles where 16*N/max = 32, which is N = 12000 for max 6000.
	/// </summary>
	public float EngineRPMN;
    /// <summary>
    /// Value from 0 to 1; while it is above zero EngineRPM can run free of the wheels, and at 0
    /// engine and wheels are locked together. The KPP methods set it to 1 and Update decays it.
    /// </summary>
    public float Sceplenie;
	/// <summary>
	/// Counts steps in a row in which EngineRPMN was not above EngineRPMM; above 1 it locks
	/// EngineRPM to the wheels and sets Sceplenie to 0.
	/// </summary>
	public int sovp;

    /// <summary>
    /// When set, Start makes four smoke objects from this prefab and SmokeInstantiateRate turns
    /// their emission on and off by slip.
    /// </summary>
    public GameObject wheelSlipPrefab;
    private string wheelSlipPrefabName;
    private List<GameObject> _wheelParticles = new List<GameObject>();

	/// <summary>
	/// Legacy ParticleEmitters that SmokeInstantiateRate switches on at low speed and turns off
	/// when control is lost or in UpNet mode.
	/// </summary>
	public ParticleEmitter normalExhaustGas;
	public ParticleEmitter heavyExhaustGas;

	/// <summary>
	/// Update shows MotorExhaustGas at HP/HPMAX of 0.5 or less, Fire at 0.25 or less, and Explosion
	/// for about 2 s after HP reaches 0, timed by ExplosionTimer.
	/// </summary>
	public GameObject MotorExhaustGas;
	public GameObject[] Fire;
	public GameObject Explosion;
	public float ExplosionTimer;

    /// <summary>
    /// Visual body that Chassis tilts by angular velocity; both lean values are kept within ±3
    /// degrees.
    /// </summary>
    public GameObject chassis;
    public float chassisVerticalLean = 4f;
    public float chassisHorizontalLean = 4f;
    private float horizontalLean;
    private float verticalLean;
	/// <summary>
	/// Cached in Start; Update enables them only in UpPlr mode and SetControlState wires their UI
	/// fields.
	/// </summary>
	private CarInput CarInput;
	private CarUi CarUi;


	/// <summary>
	/// OnTrafficSpawn picks RandColor from ColorCar, so ColorCar must not be empty on cars spawned
	/// that way.
	/// </summary>
	public Color[] ColorCar;
	public Color RandColor;

	/// <summary>
	/// Lights sets brake light intensity from negative motorInput, turns headlights on and off, and
	/// fades reverse lights.
	/// </summary>
	public Light[] headLights;
	public Light[] brakeLights;
	public Light[] reverseLights;

    /// <summary>
    /// Static, so every car shares one TrafficSpawner, found by the object name "Pedestrians" the
    /// first time any car runs OnTrafficSpawn.
    /// </summary>
    private static TrafficSpawner drivers;
    private static string DriverSpawnerName = "Pedestrians";

    /// <summary>
    /// Runs once before the first Update and FixedUpdate; the audio sources, smoke and cached
    /// components made here are all used every frame after.
    /// </summary>
    private void Start() 
    {
		// Needs KPP and DVI assigned, since every source is parented to one of them.
		SoundsInitialize();		
		
		// SmokeInit parents the smoke to the wheel colliders, so they must already be assigned.
		if(wheelSlipPrefab)
        {
            SmokeInit();
        }

		rigid = GetComponent<Rigidbody>();
		// Sets the physics step for the whole game, not only this car; Engine divides by the same
		// value when it works out acceleration.
		Time.fixedDeltaTime = .02f;

		// Limits how fast the Rigidbody can spin, in radians per second.
		rigid.maxAngularVelocity = 5f;

		// One spin angle per extra rear wheel, indexed like ExtraRearWheelsCollider.
		RotationValueExtra = new float[ExtraRearWheelsCollider.Length];

		defsteerAngle = steerAngle;

		// Both are read without null checks in Update and SetControlState, so the car must carry
		// CarInput and CarUi components.
		this.CarInput = GetComponent<CarInput>();
		this.CarUi = GetComponent<CarUi>();
	}
	
    /// <summary>
    /// Makes a child object of Position with a fully 3D AudioSource set from the arguments and
    /// returns that source. Position must not be null, and audioClip must not be null when
    /// destroyAfterFinished is set, because its length times the destroy.
    /// </summary>
    public AudioSource CreateAudioSource(string audioName,float minDistance,float volume,float pitch,AudioClip audioClip,bool loop,bool playNow,bool destroyAfterFinished,GameObject Position)
    {
        GameObject newAudio = new GameObject(audioName);
		newAudio.transform.position = Position.transform.position;
		newAudio.transform.rotation = Position.transform.rotation;
        newAudio.transform.parent = Position.transform;
        newAudio.AddComponent<AudioSource>();
        newAudio.GetComponent<AudioSource>().minDistance = minDistance;
        newAudio.GetComponent<AudioSource>().volume = volume;
        newAudio.GetComponent<AudioSource>().pitch = pitch;
        newAudio.GetComponent<AudioSource>().clip = audioClip;
        newAudio.GetComponent<AudioSource>().loop = loop;
        // A spatialBlend of 1 makes the sound fully 3D, so distance from the listener sets how
        // loud it is.
        newAudio.GetComponent<AudioSource>().spatialBlend = 1f;

        // If audio is playing now, play it!
        if (playNow)
            newAudio.GetComponent<AudioSource>().Play();

        // If destroy after finished is enabled, this audio will be destroy after the clip is finished.
        if (destroyAfterFinished)
            Destroy(newAudio, audioClip.length);

        // Return the created audio
        return newAudio.GetComponent<AudioSource>();
    }

    /// <summary>
    /// Builds one WheelCollider per main wheel mesh, with fixed suspension and friction, then
    /// assigns them to the four collider fields.
    /// </summary>
    public void CreateWheelColliders() 
    {
        var allWheelTransforms = new List<Transform>();
        allWheelTransforms.Add(FrontLeftWheelTransform);
        allWheelTransforms.Add(FrontRightWheelTransform);
        allWheelTransforms.Add(RearLeftWheelTransform);
        allWheelTransforms.Add(RearRightWheelTransform);

        // Only the first wheel transform is checked; a later null would fail in the loop.
        if(allWheelTransforms[0] == null)
        {
            Debug.LogError("You haven't choose your Wheel Transforms. Please select all of your Wheel Transforms before creating Wheel Colliders. Script needs to know their positions, aye?");
            return;
        }

        // The car is set to identity rotation first, so each collider's rotation copied from
        // transform.rotation lines up with world axes.
        transform.rotation = Quaternion.identity;

        GameObject wheelColliders = new GameObject("Wheel Colliders");
        wheelColliders.transform.parent = transform;   
        wheelColliders.transform.rotation = transform.rotation;
        wheelColliders.transform.localPosition = Vector3.zero;
        wheelColliders.transform.localScale = Vector3.one;

        foreach(var wheelTransform in allWheelTransforms)
        {
            var wheelCollider = new GameObject(wheelTransform.transform.name);
            wheelCollider.transform.position = wheelTransform.transform.position;
            wheelCollider.transform.rotation = transform.rotation;
            wheelCollider.transform.name = wheelTransform.transform.name;
            wheelCollider.transform.parent = wheelColliders.transform;
            wheelCollider.transform.localScale = Vector3.one;
            wheelCollider.layer = LayerMask.NameToLayer("Wheel");

            wheelCollider.AddComponent<WheelCollider>();
            // Radius is half the mesh renderer's world-space height divided by the car's Y scale,
            // which turns it into the collider's local units.
            wheelCollider.GetComponent<WheelCollider>().radius = wheelTransform.GetComponent<MeshRenderer>().bounds.size.y / 2 / transform.localScale.y;
            // Every new wheel gets an RCCWheelSkidmarks component that points back to this car.
            wheelCollider.AddComponent<RCCWheelSkidmarks>();
            wheelCollider.GetComponent<RCCWheelSkidmarks>().vehicle = GetComponent<CarControl>();

            // JointSpring is a struct, so the copy is changed and then assigned back; changing the
            // property result alone would have no effect.
            JointSpring spring = wheelCollider.GetComponent<WheelCollider>().suspensionSpring;
            spring.spring = 35000f;
            spring.damper = 2000f;
            wheelCollider.GetComponent<WheelCollider>().suspensionSpring = spring;
            wheelCollider.GetComponent<WheelCollider>().suspensionDistance = .25f;
            wheelCollider.GetComponent<WheelCollider>().forceAppPointDistance = .25f;
            wheelCollider.GetComponent<WheelCollider>().mass = 100;
            wheelCollider.GetComponent<WheelCollider>().wheelDampingRate = 1f;
            // WheelFrictionCurve is also a struct, so both curves are copied, edited and written
            // back in the two assignments below.
            WheelFrictionCurve sidewaysFriction = wheelCollider.GetComponent<WheelCollider>().sidewaysFriction;
            WheelFrictionCurve forwardFriction = wheelCollider.GetComponent<WheelCollider>().forwardFriction;
            forwardFriction.extremumSlip = 0.4f;
            forwardFriction.extremumValue = 1f;
            forwardFriction.asymptoteSlip = 0.8f;
            forwardFriction.asymptoteValue = 0.75f;
            forwardFriction.stiffness = 1.75f;
            sidewaysFriction.extremumSlip = 0.25f;
            sidewaysFriction.extremumValue = 1f;
            sidewaysFriction.asymptoteSlip = 0.5f;
            sidewaysFriction.asymptoteValue = 0.75f;
            sidewaysFriction.stiffness = 2f;
            wheelCollider.GetComponent<WheelCollider>().sidewaysFriction = sidewaysFriction;
            wheelCollider.GetComponent<WheelCollider>().forwardFriction = forwardFriction;
        }

        wheelColliders.layer = LayerMask.NameToLayer("Wheel");

        WheelCollider[] colliders = new WheelCollider[allWheelTransforms.Count];
        // The four assignments after this take the first four WheelColliders found under the car,
        // in order, as front left, front right, rear left, rear right; this needs those to be the
        // ones just made, in the same order as allWheelTransforms.
        colliders = GetComponentsInChildren<WheelCollider>();

        FrontLeftWheelCollider = colliders[0];
        FrontRightWheelCollider = colliders[1];
        RearLeftWheelCollider = colliders[2];
        RearRightWheelCollider = colliders[3];
    }
	/// <summary>
	/// Every source starts playing and looping at volume 0, and at pitch 0 except skid, so later
	/// code only has to change volume and pitch.
	/// </summary>
	public void SoundsInitialize()
	{
		ZFRS = CreateAudioSource("ZFR",5f,0f,0,ZFR,true,true,false,KPP);
		ZFNS = CreateAudioSource("ZFN",5f,0f,0,ZFN,true,true,false,KPP);
		ZF1S = CreateAudioSource("ZF1",5f,0f,0,ZF1,true,true,false,KPP);
		ZF2S = CreateAudioSource("ZF2",5f,0f,0,ZF2,true,true,false,KPP);
		ZF3S = CreateAudioSource("ZF3",5f,0f,0,ZF3,true,true,false,KPP);
		ZF4S = CreateAudioSource("ZF4",5f,0f,0,ZF4,true,true,false,KPP);
		ZF4S = CreateAudioSource("ZF4",5f,0f,0,ZF4,true,true,false,KPP);
		
        engineSound460 = CreateAudioSource("engineSound460",5f,0f,0,engineClip460,true,true,false,DVI);
		engineSound522 = CreateAudioSource("engineSound522",5f,0f,0,engineClip522,true,true,false,DVI);
		engineSound632 = CreateAudioSource("engineSound632",5f,0f,0,engineClip632,true,true,false,DVI);
		engineSound847 = CreateAudioSource("engineSound847",5f,0f,0,engineClip847,true,true,false,DVI);
		engineSound989 = CreateAudioSource("engineSound989",5f,0f,0,engineClip989,true,true,false,DVI);
		engineSound1434 = CreateAudioSource("engineSound1434",5f,0f,0,engineClip1434,true,true,false,DVI);
		engineSound1880 = CreateAudioSource("engineSound1880",5f,0f,0,engineClip1880,true,true,false,DVI);
		engineSound2400 = CreateAudioSource("engineSound2400",5f,0f,0,engineClip2400,true,true,false,DVI);
		
		skidSound = CreateAudioSource("skidSound",5f,0f,1,skidClip,true,true,false,KPP);
	}

    /// <summary>
    /// 0 takes control away; any other value gives control back and plays the start sound. The
    /// engine loops keep playing either way.
    /// </summary>
    public void KillOrStartEngine(int i)
	{
		if(i == 0) canControl = false;
		else {canControl = true;StartEngineSound ();}
	}

	/// <summary>
	/// Each call makes a new one-shot source under KPP that destroys itself after the clip's
	/// length.
	/// </summary>
	public void StartEngineSound ()
	{
		engineStartSound = CreateAudioSource("engineStartAudio",5f,1f,1f,engineStartClip,false,true,true,KPP);
	}

	/// <summary>
	/// Called every Update, so a change to _wheelTypeChoise takes effect in the next frame.
	/// </summary>
	public void TypeInit()
	{
		switch(_wheelTypeChoise)
		{
			case WheelType.FWD:
				fwd = true;
				rwd = false;
				awd = false;
				break;

			case WheelType.RWD:
				fwd = false;
				rwd = true;
				awd = false;
				break;

			case WheelType.AWD:
				fwd = false;
				rwd = false;
				awd = true;
				break;
		}
	}

    /// <summary>
    /// Makes four smoke objects and attaches one to each main wheel collider; the existing comment
    /// explains how they are found.
    /// </summary>
    public void SmokeInit()
    {
        wheelSlipPrefabName = wheelSlipPrefab.name + "(Clone)";

        for (int i = 0; i < 4; i++)
            Instantiate(wheelSlipPrefab, transform.position, transform.rotation);

        // Collects the objects in the scene with that clone name that no wheel holds yet, which are
        // the four just made.
        foreach (GameObject allObjects in FindObjectsOfType(typeof(GameObject)))
        {
            if (allObjects.name == wheelSlipPrefabName && allObjects.transform.parent == null)
            {
                _wheelParticles.Add(allObjects);
            }
        }

        // Index order here is front right, front left, rear right, rear left; SmokeInstantiateRate
        // relies on the same mapping.
        _wheelParticles[0].transform.position = FrontRightWheelCollider.transform.position;
        _wheelParticles[1].transform.position = FrontLeftWheelCollider.transform.position;
        _wheelParticles[2].transform.position = RearRightWheelCollider.transform.position;
        _wheelParticles[3].transform.position = RearLeftWheelCollider.transform.position;

        _wheelParticles[0].transform.parent = FrontRightWheelCollider.transform;
        _wheelParticles[1].transform.parent = FrontLeftWheelCollider.transform;
        _wheelParticles[2].transform.parent = RearRightWheelCollider.transform;
        _wheelParticles[3].transform.parent = RearLeftWheelCollider.transform;
    }
	
	/// <summary>
	/// Order matters: damage effects, then control mode, then Sceplenie and motorInput, then
	/// sounds, then gears and wheel visuals.
	/// </summary>
	private void Update() 
    {
		if(Gaz == 1)
		{
			motorInput = 1;
		}

		// Sets world rotation to the car's Euler angles divided by -360; those angles lie in 0 to
		// 360, so the effects stay within about a degree of the world axes however the car turns.
		MotorExhaustGas.transform.eulerAngles = new Vector3(0-transform.eulerAngles.x/360,0-transform.eulerAngles.y/360,0-transform.eulerAngles.z/360);
		for(int i = 0;i < Fire.Length;i++)
		{
			Fire[i].transform.eulerAngles = new Vector3(0-transform.eulerAngles.x/360,0-transform.eulerAngles.y/360,0-transform.eulerAngles.z/360);
		}

		// Runs once: MHP turns false at the same moment, so a car at HP 0 does not explode again.
		if(HP/HPMAX == 0 && MHP != false)
		{
            Explosion.SetActive (true);
			// The upward force is applied at the world origin, not at the car, so it also adds
			// torque that grows with the car's distance from that point.
			GetComponent<Rigidbody>().AddForceAtPosition (new Vector3(0,1000000,0),new Vector3 (0,0,0));
            MHP = false;
		}

		if(ExplosionTimer > 2) 
		{
			Explosion.SetActive (false);
		}

			
		// With HPMAX 200, HP 50 gives a ratio of 0.25 and turns the fires on; any HP above 50
		// turns them off again.
		if(HP/HPMAX <= 0.25f)
		{
			for(int i = 0;i < Fire.Length;i++)
			{
				Fire[i].SetActive(true);
			}
		}
		else
		{
			for(int i = 0;i < Fire.Length;i++)
			{
				Fire[i].SetActive(false);
			}
		}


		if(HP/HPMAX <= 0.5f)
		{
			MotorExhaustGas.SetActive(true);
		}
		else
		{
			MotorExhaustGas.SetActive(false);
		}

		// With HPMAX 200, a bot car at HP 60 or less stops being driven by the bot and switches to
		// UpNet.
		if(HP/HPMAX <= 0.3f && UpBot)
		{
			UpBot = false;
			UpPlr = false;
			UpNet = true;
		}
			
		// Needs a CarAi component on the car, since it is read without a null check here and in
		// the UpBot block.
		if(UpPlr)
        {
            UpBot = false;            
			UpNet = false;

			GetComponent<CarAi> ().enabled = false;

			this.CarInput.enabled = true;
			this.CarUi.enabled = true;
		}

		if(UpBot)
        {
            UpPlr = false;
            UpNet = false;
			this.CarInput.enabled = false;
			this.CarUi.enabled = false;

			GetComponent<CarAi>().enabled = true;
		}

		// UpNet hands the car to no local controller and holds it still with full Brake and no Gaz
		// every frame.
		if(UpNet)
		{
            UpPlr = false;
            UpBot = false;
			
			this.CarInput.enabled = false;
			this.CarUi.enabled = false;

			GetComponent<CarAi>().enabled = false;

			Gaz = 0f;
			Brake = 1f;
		}

		// Runs after the mode blocks, so the UpNet forced here takes effect from the next frame.
		if(!MHP)
		{
            UpPlr = false;
            UpBot = false;
            UpNet = true;
            ExplosionTimer += Time.deltaTime;
        }

        if (MHP)
        {
            ExplosionTimer = 0;
        }

//Двигатель
		if(driftMode)
		{
			FrontLeftWheelCollider.steerAngle = Mathf.Clamp(steerAngle * steerInput ,-steerAngle,steerAngle);
			FrontRightWheelCollider.steerAngle = Mathf.Clamp(steerAngle * steerInput ,-steerAngle,steerAngle);
		}
		else
		{
			FrontLeftWheelCollider.steerAngle = Mathf.Clamp(steerAngle * steerInput ,-steerAngle,steerAngle);
			FrontRightWheelCollider.steerAngle = Mathf.Clamp(steerAngle * steerInput ,-steerAngle,steerAngle);
		}			

		// Sceplenie is left untouched and motorInput held at 0 while a gear change is in progress.
		if(!changingGear) 
		{
            // When the two RPM values differ, Sceplenie decays only with Brake at zero; otherwise
            // gears 0 and 2 under braking set it to 1 and any other case sets it to 0.
            if(EngineRPMM != EngineRPMN)
            {
                if(Sceplenie > 0 && Brake == 0)
                {
                    // Takes 0.1 off Sceplenie each frame while gear 0 has the rear-left wheel
                    // turning the positive way, or gear 2 the negative way, until it is at 0.15 or
                    // below.
                    if(currentGear == 0 && RearLeftWheelCollider.rpm > 0 && Sceplenie > 0.15f)
                    {
                        Sceplenie -= 0.1f;
                    }

                    if(currentGear == 2 && RearLeftWheelCollider.rpm < 0 && Sceplenie > 0.15f)
                    {
                        Sceplenie -= 0.1f;
                    }

                    if(EngineRPMN > EngineRPMM)
                    {
                        if(Sceplenie > 0.0001)
                        {
                            // Shrinks by a share that grows with RPM: at EngineRPM 3000 of 6000,
                            // Sceplenie 1 becomes 1 - 0.1*0.5*1 = 0.95 this frame.
                            Sceplenie = Sceplenie - 0.1f*(EngineRPM/maxEngineRPM)*Sceplenie;
                        }
                        else
                        {
                            Sceplenie = 0;
                        }
                    }
                }                    
                else
                    if((currentGear == 2 || currentGear == 0) && Brake > 0)
                    {
                        Sceplenie = 1;
                    }
                    else
                    {
                        Sceplenie = 0;
                    }
            }
            else
                if((currentGear == 2 || currentGear == 0) && Brake > 0)
                {
                    Sceplenie = 1;
                }
                else
                {
                    Sceplenie = 0;
                }

			// The three bands cover every EngineRPM, so outside a gear change motorInput is always
			// set anew here from Gaz and RPM.
			if(EngineRPM < hhoEngineRPM - 200)
			{
				motorInput = 1;
			}

			if(EngineRPM >= hhoEngineRPM - 200 && EngineRPM < hhoEngineRPM + 200)
			{
				// The floor is -(EngineRPM - hhoEngineRPM - 200)/400: 1 at hhoEngineRPM - 200, 0
				// at hhoEngineRPM + 200. Any Gaz below the floor is raised to it.
				if(Gaz < -((EngineRPM - hhoEngineRPM - 200)/400)/1) 
				{
					motorInput = -((EngineRPM - hhoEngineRPM - 200)/400)/1;
				}
				else
				{
					motorInput = Gaz/1;
				}
			
			}

			if(EngineRPM >= hhoEngineRPM + 200)
			{
				motorInput = Gaz/1;
			}
		}
		else
		{
			// While the gear change coroutine waits, no throttle reaches Engine.
			motorInput = 0;
		}

		if(UpPlr)
		{
			UpBot = false;
			GetComponent<CarAi> ().enabled = false; 
		}

		if(UpBot)
		{
			GetComponent<CarAi> ().enabled = true; 
		}

		TypeInit ();

		// Each gearbox sound's pitch is MSTRPMS divided by a per-gear constant, so it follows the
		// averaged rear wheel RPM.
		if(currentGear == 0)
		{
			ZFRS.GetComponent<AudioSource>().volume = 0.5f;
			ZFRS.GetComponent<AudioSource>().pitch = MSTRPMS/90;
		}
		else
		{
			ZFRS.GetComponent<AudioSource>().volume = 0;
		}

		// ZFN plays whenever Sceplenie is above zero, whatever the gear.
		if(Sceplenie > 0)
		{
			ZFNS.GetComponent<AudioSource>().volume = 0.5f;
		}
		else
		{
			ZFNS.GetComponent<AudioSource>().volume = 0;
		}

		if(currentGear == 2)
		{
			ZF1S.GetComponent<AudioSource>().volume = 0.5f;
			ZF1S.GetComponent<AudioSource>().pitch = MSTRPMS/90;
		}
		else
		{
            ZF1S.GetComponent<AudioSource>().volume = 0;
		}

		if(currentGear == 3)
		{
			ZF2S.GetComponent<AudioSource>().volume = 0.5f;
			ZF2S.GetComponent<AudioSource>().pitch = MSTRPMS/276;
		}
		else
		{
            ZF2S.GetComponent<AudioSource>().volume = 0;
		}

		if(currentGear == 4)
		{
			ZF3S.GetComponent<AudioSource>().volume = 0.5f;
			ZF3S.GetComponent<AudioSource>().pitch = MSTRPMS/476;
		}
		else
		{
            ZF3S.GetComponent<AudioSource>().volume = 0;
		}

		if(currentGear == 5)
		{
			ZF4S.GetComponent<AudioSource>().volume = 0.5f;
			ZF4S.GetComponent<AudioSource>().pitch = MSTRPMS/540;
		}
		else
		{
            ZF4S.GetComponent<AudioSource>().volume = 0;
		}

        // Lights and gear shifting need control; wheel visuals and skid sound run either way.
        if (canControl) 
		{ 
			Lights(); 
			ShiftGears(); 	
		}
			WheelAlign();
			SkidAudio();
			WheelCamber();
		
		if(chassis)
			Chassis();

	}


    private void FixedUpdate() 
    {
		// Braking and Differantial run before Engine, so Engine sees this step's differential
		// ratios.
		Braking();
		Differantial();
		AntiRollBars();
		
		if(wheelSlipPrefab)
        {
           SmokeInstantiateRate();
		}

		if (canControl)  
			Engine(); 
		else
		{
			// Without control no wheel is driven, and each gets a light brake: 4000/12 ≈ 333 with
			// the default brake.
			RearLeftWheelCollider.motorTorque = 0;
			RearRightWheelCollider.motorTorque = 0;
			FrontLeftWheelCollider.motorTorque = 0;
			FrontRightWheelCollider.motorTorque = 0;
			RearLeftWheelCollider.brakeTorque = brake/12;
			RearRightWheelCollider.brakeTorque = brake/12;
			FrontLeftWheelCollider.brakeTorque = brake/12;
			FrontRightWheelCollider.brakeTorque = brake/12;		
		}
	}
	
	/// <summary>
	/// Called only from FixedUpdate while canControl is true; it works out speed, EngineRPM and
	/// torque, then sets engine sounds and each wheel's brake and motor torque.
	/// </summary>
	public void Engine() 
	{
        speed = rigid.velocity.magnitude*3;
		acceleration = 0;
		// Uses lastVelocity from the previous step, so the first call after a long pause in Engine
		// measures against an old value.
		acceleration =  (transform.InverseTransformDirection(rigid.velocity).z - lastVelocity) / Time.fixedDeltaTime;
		lastVelocity = transform.InverseTransformDirection(rigid.velocity).z;
		// Drag follows forward acceleration only: 10 units/s² gives drag 0.2, 50 or more gives 1,
		// and slowing down gives 0.
		rigid.drag = Mathf.Clamp(acceleration / 50,0,1);
		steerAngle = Mathf.Lerp(defsteerAngle,highspeedsteerAngle,speed/highspeedsteerAngleAtspeed);
        
		if(currentGear >= 2)
		{
            if(Sceplenie > 0.25f)
            {
                // With average rear RPM 300, gear ratio 3, PerdatChisloMost 4 and Ponig 1,
                // EngineRPMM is 300*3*4 = 3600; a Sceplenie above 0.25 multiplies this further.
                EngineRPMM = Mathf.Abs((RearLeftWheelCollider.rpm + RearRightWheelCollider.rpm) / 2)*(PeredatChisloKPP[currentGear] * PerdatChisloMost * 1 * Sceplenie)*Ponig;
            }
            else
            {
			    EngineRPMM = Mathf.Abs((RearLeftWheelCollider.rpm + RearRightWheelCollider.rpm) / 2)*(PeredatChisloKPP[currentGear] * PerdatChisloMost) * Ponig;
            }
			// With maxEngineRPM 6000 and full throttle, EngineRPMN 3000 becomes 3000 - 8 + 32 =
			// 3024.
			EngineRPMN = EngineRPMN - 16*(EngineRPMN/maxEngineRPM);
            EngineRPMN = EngineRPMN + 32*motorInput; 

            // While Sceplenie is above zero the engine follows EngineRPMN as long as that stays
            // above the wheel-driven value; after two steps in a row where it does not, the engine
            // locks to the wheels.
            if(Sceplenie != 0)
            {
			if(EngineRPMN > EngineRPMM)
            {
                EngineRPM = EngineRPMN;
                sovp = 0;
            }
            else
                sovp++;

            if(sovp > 1)
            {
                EngineRPM = EngineRPMM;
                Sceplenie = 0;
            }
            }
            else
            {
                // At Sceplenie 0 both values are pinned to the wheel-driven RPM, so the
                // free-running RPM restarts from there later.
                EngineRPM = EngineRPMM;
                EngineRPMN = EngineRPMM;
            }
            FLWEngineRPM = EngineRPM/(PeredatChisloKPP[currentGear] * PerdatChisloMost * Ponig * differantialRatioLeftF);
			FRWEngineRPM = EngineRPM/(PeredatChisloKPP[currentGear] * PerdatChisloMost * Ponig * differantialRatioRightF);
		}
		else
			if(currentGear == 1)
			{
                // In gear 1 nothing drives the wheels, so EngineRPM runs free from the throttle
                // alone, and EngineRPMN follows it so the next gear starts from the same RPM.
                EngineRPM = EngineRPM - 16*(EngineRPM/maxEngineRPM);
                EngineRPM = EngineRPM + 32*motorInput;
                EngineRPMN = EngineRPM;
			}
			else
			{
                if(Sceplenie > 0.25f)
                {
                    EngineRPMM = Mathf.Abs((RearLeftWheelCollider.rpm + RearRightWheelCollider.rpm) / 2)*(PeredatChisloKPP[currentGear] * PerdatChisloMost * 1 * Sceplenie) * Ponig;
                }
                else
                {
                    EngineRPMM = Mathf.Abs((RearLeftWheelCollider.rpm + RearRightWheelCollider.rpm) / 2)*(PeredatChisloKPP[currentGear] * PerdatChisloMost) * Ponig;
                }
                EngineRPMN = EngineRPMN - 16*(EngineRPMN/maxEngineRPM);
                EngineRPMN = EngineRPMN + 32*motorInput;
                if(Sceplenie != 0)
                {
                    // Gear 0 blends the two values by Sceplenie: M 1000, N 2000 and Sceplenie 0.25
                    // give 1000*0.75 + 2000*0.25 = 1250.
                    EngineRPM = EngineRPMM*(1- Sceplenie) + EngineRPMN*Sceplenie;
                }
                else
                {
                    EngineRPM = EngineRPMM;
                    EngineRPMN = EngineRPMM;
                }
			}

		// Moves the write index one slot on, going back to 0 after the last slot.
		if(MSTRPMI == MSTRPM.Length-1)
		{
			MSTRPMI = 0;
		}
		else
		{
			MSTRPMI++;
		}

		MSTRPM[MSTRPMI] = Mathf.Abs((RearLeftWheelCollider.rpm + RearRightWheelCollider.rpm) / 2);
		MSTRPMS = 0;
		// The sum covers slots Length-1 down to 1 and is divided by Length-1, so slot 0 is written
		// but not counted, and MSTRPM needs at least two entries.
		for(int i = MSTRPM.Length-1;i>0;i--)
		{
			MSTRPMS = MSTRPMS + MSTRPM[i];
		}
		MSTRPMS = MSTRPMS/(MSTRPM.Length-1);

		// Curve input is RPM as a share of maxEngineRPM: 3000 of 6000 reads the curve at 0.5.
		torque = engineTorqueCurve.Evaluate(EngineRPM / maxEngineRPM) * engineTorque;

		// Brake scales brake torque on all four wheels: Brake 0.5 with brake 4000 gives 2000 on
		// each.
		if(Brake > 0)
		{
			RearLeftWheelCollider.brakeTorque = brake*Brake;
			RearRightWheelCollider.brakeTorque = brake*Brake;
			FrontLeftWheelCollider.brakeTorque = brake*Brake;
			FrontRightWheelCollider.brakeTorque = brake*Brake;
		}
		else
		{
			RearLeftWheelCollider.brakeTorque = 0;
			RearRightWheelCollider.brakeTorque = 0;
			FrontLeftWheelCollider.brakeTorque = 0;
			FrontRightWheelCollider.brakeTorque = 0;

		}

		// Reverse needs no forward throttle, a near-stopped rear-left wheel and permission from
		// canGoReverseNow, which is the value from the previous step.
		if((motorInput <= 0 && RearLeftWheelCollider.rpm < 20) && canGoReverseNow) 
			reversing = true; 
		else 
			reversing = false;
		
		// Without autoReverse, reverse becomes possible again once speed drops below 5, and stops
		// being possible when the player brakes while still rolling forward faster than 1.
		if(autoReverse) 
			canGoReverseNow = true; 
		else if(motorInput >= -.1f && speed < 5) 
			canGoReverseNow = true; 
		else if(motorInput < 0 && transform.InverseTransformDirection(rigid.velocity).z > 1) 
			canGoReverseNow = false;

		// Each RPM band between two neighbouring edges fades volume linearly from the lower source
		// to the upper one, and each pitch is EngineRPM over that source's edge. EngineRPM 1657
		// lies halfway through 1434–1880: both volumes are 0.5, pitches 1657/1434 ≈ 1.16 and
		// 1657/1880 ≈ 0.88.
		if(EngineRPM < 460)
		{
			engineSound460.GetComponent<AudioSource>().volume = 1;
			engineSound522.GetComponent<AudioSource>().volume = 0;
			engineSound632.GetComponent<AudioSource>().volume = 0;
			engineSound847.GetComponent<AudioSource>().volume = 0;
			engineSound989.GetComponent<AudioSource>().volume = 0;
			engineSound1434.GetComponent<AudioSource>().volume = 0;
			engineSound1880.GetComponent<AudioSource>().volume = 0;
			engineSound2400.GetComponent<AudioSource>().volume = 0;

			engineSound460.GetComponent<AudioSource>().pitch = EngineRPM/460;
			engineSound522.GetComponent<AudioSource>().pitch = 0;
			engineSound632.GetComponent<AudioSource>().pitch = 0;
			engineSound847.GetComponent<AudioSource>().pitch = 0;
			engineSound989.GetComponent<AudioSource>().pitch = 0;
			engineSound1434.GetComponent<AudioSource>().pitch = 0;
			engineSound1880.GetComponent<AudioSource>().pitch = 0;
			engineSound2400.GetComponent<AudioSource>().pitch = 0;
		}
		if(EngineRPM >= 460 && EngineRPM < 522)
		{
			engineSound460.GetComponent<AudioSource>().volume = 1-(EngineRPM-460)/62;
			engineSound522.GetComponent<AudioSource>().volume = (EngineRPM-460)/62;
			engineSound632.GetComponent<AudioSource>().volume = 0;
			engineSound847.GetComponent<AudioSource>().volume = 0;
			engineSound989.GetComponent<AudioSource>().volume = 0;
			engineSound1434.GetComponent<AudioSource>().volume = 0;
			engineSound1880.GetComponent<AudioSource>().volume = 0;
			engineSound2400.GetComponent<AudioSource>().volume = 0;

			engineSound460.GetComponent<AudioSource>().pitch = EngineRPM/460;
			engineSound522.GetComponent<AudioSource>().pitch = EngineRPM/522;
			engineSound632.GetComponent<AudioSource>().pitch = 0;
			engineSound847.GetComponent<AudioSource>().pitch = 0;
			engineSound989.GetComponent<AudioSource>().pitch = 0;
			engineSound1434.GetComponent<AudioSource>().pitch = 0;
			engineSound1880.GetComponent<AudioSource>().pitch = 0;
			engineSound2400.GetComponent<AudioSource>().pitch = 0;
		}
		if(EngineRPM >= 522 && EngineRPM < 632)
		{
			engineSound460.GetComponent<AudioSource>().volume = 0;
			engineSound522.GetComponent<AudioSource>().volume = 1-(EngineRPM-522)/110;
			engineSound632.GetComponent<AudioSource>().volume = (EngineRPM-522)/110;
			engineSound847.GetComponent<AudioSource>().volume = 0;
			engineSound989.GetComponent<AudioSource>().volume = 0;
			engineSound1434.GetComponent<AudioSource>().volume = 0;
			engineSound1880.GetComponent<AudioSource>().volume = 0;
			engineSound2400.GetComponent<AudioSource>().volume = 0;

			engineSound460.GetComponent<AudioSource>().pitch = 0;
			engineSound522.GetComponent<AudioSource>().pitch = EngineRPM/522;
			engineSound632.GetComponent<AudioSource>().pitch = EngineRPM/632;
			engineSound847.GetComponent<AudioSource>().pitch = 0;
			engineSound989.GetComponent<AudioSource>().pitch = 0;
			engineSound1434.GetComponent<AudioSource>().pitch = 0;
			engineSound1880.GetComponent<AudioSource>().pitch = 0;
			engineSound2400.GetComponent<AudioSource>().pitch = 0;
		}
		if(EngineRPM >= 632 && EngineRPM < 847)
		{
			engineSound460.GetComponent<AudioSource>().volume = 0;
			engineSound522.GetComponent<AudioSource>().volume = 0;
			engineSound632.GetComponent<AudioSource>().volume = 1-(EngineRPM-632)/215;
			engineSound847.GetComponent<AudioSource>().volume = (EngineRPM-632)/215;
			engineSound989.GetComponent<AudioSource>().volume = 0;
			engineSound1434.GetComponent<AudioSource>().volume = 0;
			engineSound1880.GetComponent<AudioSource>().volume = 0;
			engineSound2400.GetComponent<AudioSource>().volume = 0;

			engineSound460.GetComponent<AudioSource>().pitch = 0;
			engineSound522.GetComponent<AudioSource>().pitch = 0;
			engineSound632.GetComponent<AudioSource>().pitch = EngineRPM/632;
			engineSound847.GetComponent<AudioSource>().pitch = EngineRPM/847;
			engineSound989.GetComponent<AudioSource>().pitch = 0;
			engineSound1434.GetComponent<AudioSource>().pitch = 0;
			engineSound1880.GetComponent<AudioSource>().pitch = 0;
			engineSound2400.GetComponent<AudioSource>().pitch = 0;
		}
		if(EngineRPM >= 847 && EngineRPM < 989)
		{
			engineSound460.GetComponent<AudioSource>().volume = 0;
			engineSound522.GetComponent<AudioSource>().volume = 0;
			engineSound632.GetComponent<AudioSource>().volume = 0;
			engineSound847.GetComponent<AudioSource>().volume = 1-(EngineRPM-847)/142;
			engineSound989.GetComponent<AudioSource>().volume = (EngineRPM-847)/142;
			engineSound1434.GetComponent<AudioSource>().volume = 0;
			engineSound1880.GetComponent<AudioSource>().volume = 0;
			engineSound2400.GetComponent<AudioSource>().volume = 0;

			engineSound460.GetComponent<AudioSource>().pitch = 0;
			engineSound522.GetComponent<AudioSource>().pitch = 0;
			engineSound632.GetComponent<AudioSource>().pitch = 0;
			engineSound847.GetComponent<AudioSource>().pitch = EngineRPM/847;
			engineSound989.GetComponent<AudioSource>().pitch = EngineRPM/989;
			engineSound1434.GetComponent<AudioSource>().pitch = 0;
			engineSound1880.GetComponent<AudioSource>().pitch = 0;
			engineSound2400.GetComponent<AudioSource>().pitch = 0;
		}
		if(EngineRPM >= 989 && EngineRPM < 1434)
		{
			engineSound460.GetComponent<AudioSource>().volume = 0;
			engineSound522.GetComponent<AudioSource>().volume = 0;
			engineSound632.GetComponent<AudioSource>().volume = 0;
			engineSound847.GetComponent<AudioSource>().volume = 0;
			engineSound989.GetComponent<AudioSource>().volume = 1-(EngineRPM-989)/445;
			engineSound1434.GetComponent<AudioSource>().volume = (EngineRPM-989)/445;
			engineSound1880.GetComponent<AudioSource>().volume = 0;
			engineSound2400.GetComponent<AudioSource>().volume = 0;

			engineSound460.GetComponent<AudioSource>().pitch = 0;
			engineSound522.GetComponent<AudioSource>().pitch = 0;
			engineSound632.GetComponent<AudioSource>().pitch = 0;
			engineSound847.GetComponent<AudioSource>().pitch = 0;
			engineSound989.GetComponent<AudioSource>().pitch = EngineRPM/989;
			engineSound1434.GetComponent<AudioSource>().pitch = EngineRPM/1434;
			engineSound1880.GetComponent<AudioSource>().pitch = 0;
			engineSound2400.GetComponent<AudioSource>().pitch = 0;
		}
		if(EngineRPM >= 1434 && EngineRPM < 1880)
		{
			engineSound460.GetComponent<AudioSource>().volume = 0;
			engineSound522.GetComponent<AudioSource>().volume = 0;
			engineSound632.GetComponent<AudioSource>().volume = 0;
			engineSound847.GetComponent<AudioSource>().volume = 0;
			engineSound989.GetComponent<AudioSource>().volume = 0;
			engineSound1434.GetComponent<AudioSource>().volume = 1-(EngineRPM-1434)/446;
			engineSound1880.GetComponent<AudioSource>().volume = (EngineRPM-1434)/446;
			engineSound2400.GetComponent<AudioSource>().volume = 0;

			engineSound460.GetComponent<AudioSource>().pitch = 0;
			engineSound522.GetComponent<AudioSource>().pitch = 0;
			engineSound632.GetComponent<AudioSource>().pitch = 0;
			engineSound847.GetComponent<AudioSource>().pitch = 0;
			engineSound989.GetComponent<AudioSource>().pitch = 0;
			engineSound1434.GetComponent<AudioSource>().pitch = EngineRPM/1434;
			engineSound1880.GetComponent<AudioSource>().pitch = EngineRPM/1880;
			engineSound2400.GetComponent<AudioSource>().pitch = 0;
		}
		if(EngineRPM >= 1880 && EngineRPM < 2400)
		{
			engineSound460.GetComponent<AudioSource>().volume = 0;
			engineSound522.GetComponent<AudioSource>().volume = 0;
			engineSound632.GetComponent<AudioSource>().volume = 0;
			engineSound847.GetComponent<AudioSource>().volume = 0;
			engineSound989.GetComponent<AudioSource>().volume = 0;
			engineSound1434.GetComponent<AudioSource>().volume = 0;
			engineSound1880.GetComponent<AudioSource>().volume = 1-(EngineRPM-1880)/520;
			engineSound2400.GetComponent<AudioSource>().volume = (EngineRPM-1880)/520;

			engineSound460.GetComponent<AudioSource>().pitch = 0;
			engineSound522.GetComponent<AudioSource>().pitch = 0;
			engineSound632.GetComponent<AudioSource>().pitch = 0;
			engineSound847.GetComponent<AudioSource>().pitch = 0;
			engineSound989.GetComponent<AudioSource>().pitch = 0;
			engineSound1434.GetComponent<AudioSource>().pitch = 0;
			engineSound1880.GetComponent<AudioSource>().pitch = EngineRPM/1880;
			engineSound2400.GetComponent<AudioSource>().pitch = EngineRPM/2400;
		}
		// Above the top edge only the highest source plays, its pitch rising without limit as RPM
		// climbs.
		if(EngineRPM >= 2400)
		{
			engineSound460.GetComponent<AudioSource>().volume = 0;
			engineSound522.GetComponent<AudioSource>().volume = 0;
			engineSound632.GetComponent<AudioSource>().volume = 0;
			engineSound847.GetComponent<AudioSource>().volume = 0;
			engineSound989.GetComponent<AudioSource>().volume = 0;
			engineSound1434.GetComponent<AudioSource>().volume = 0;
			engineSound1880.GetComponent<AudioSource>().volume = 0;
			engineSound2400.GetComponent<AudioSource>().volume = 1;

			engineSound460.GetComponent<AudioSource>().pitch = 0;
			engineSound522.GetComponent<AudioSource>().pitch = 0;
			engineSound632.GetComponent<AudioSource>().pitch = 0;
			engineSound847.GetComponent<AudioSource>().pitch = 0;
			engineSound989.GetComponent<AudioSource>().pitch = 0;
			engineSound1434.GetComponent<AudioSource>().pitch = 0;
			engineSound1880.GetComponent<AudioSource>().pitch = 0;
			engineSound2400.GetComponent<AudioSource>().pitch = EngineRPM/2400;
		}

        // Torque below in this same step already uses the cut input; Update works out a new
        // motorInput the next frame.
        if (EngineRPM > maxEngineRPM)
        {
            motorInput = 0;
        }

        if (awd)
        {
            // The cut-off checks rear wheel RPM even for all-wheel drive, and writes zero torque
            // to all four wheels.
            if (speed > maxspeed || (Mathf.Abs(RearLeftWheelCollider.rpm) > 3000 || Mathf.Abs(RearRightWheelCollider.rpm) > 3000))
            {
                FrontLeftWheelCollider.motorTorque = 0;
                FrontRightWheelCollider.motorTorque = 0;
                RearLeftWheelCollider.motorTorque = 0;
                RearRightWheelCollider.motorTorque = 0;
            }
            else
            {
                if (!reversing)
                {
                    if (currentGear >= 2)
                    {
                        if(Sceplenie > 0.25f)
                        {
                            // Torque, motorInput times the differential share clamped to 0..1,
                            // boost, both ratios, Sceplenie when above 0.25, and Ponig:
                            // 2000*0.25*1*4*3 = 6000 for full throttle at a 0.25 share. Negative
                            // throttle gives no drive torque.
                            FrontLeftWheelCollider.motorTorque = torque * (Mathf.Clamp(motorInput * (differantialRatioLeftF), 0, 1) * boostInput) * (PerdatChisloMost) * (PeredatChisloKPP[currentGear]) * (1 * Sceplenie)*Ponig;
                            FrontRightWheelCollider.motorTorque =  torque * (Mathf.Clamp(motorInput * (differantialRatioRightF), 0, 1) * boostInput) * (PerdatChisloMost) * (PeredatChisloKPP[currentGear]) * (1 * Sceplenie)*Ponig;
                            RearLeftWheelCollider.motorTorque =  torque * (Mathf.Clamp(motorInput * (differantialRatioLeftR), 0, 1) * boostInput) * (PerdatChisloMost) * (PeredatChisloKPP[currentGear]) * (1 * Sceplenie)*Ponig;
                            RearRightWheelCollider.motorTorque = torque * (Mathf.Clamp(motorInput * (differantialRatioRightR), 0, 1) * boostInput) * (PerdatChisloMost) * (PeredatChisloKPP[currentGear])  * (1 * Sceplenie)*Ponig;
                        }
                        else
                        {
                            FrontLeftWheelCollider.motorTorque =torque * (Mathf.Clamp(motorInput * (differantialRatioLeftF), 0, 1) * boostInput) * (PerdatChisloMost) * (PeredatChisloKPP[currentGear])*Ponig;
                            FrontRightWheelCollider.motorTorque = torque * (Mathf.Clamp(motorInput * (differantialRatioRightF), 0, 1) * boostInput) * (PerdatChisloMost)* (PeredatChisloKPP[currentGear])*Ponig;
                            RearLeftWheelCollider.motorTorque =torque * (Mathf.Clamp(motorInput * (differantialRatioLeftR), 0, 1) * boostInput) * (PerdatChisloMost)* (PeredatChisloKPP[currentGear])*Ponig;
                            RearRightWheelCollider.motorTorque =torque * (Mathf.Clamp(motorInput * (differantialRatioRightR), 0, 1) * boostInput) * (PerdatChisloMost)* (PeredatChisloKPP[currentGear])*Ponig;
                        }
                    }
                    else
                        if(currentGear == 1)
                        {
                            // Gear 1 puts no torque on any wheel and sets a brake of 0.12, which
                            // replaces the brake torque set earlier in this call.
                            FrontLeftWheelCollider.motorTorque = 0;
                            FrontRightWheelCollider.motorTorque = 0;
                            RearLeftWheelCollider.motorTorque = 0;
                            RearRightWheelCollider.motorTorque = 0;
                            RearLeftWheelCollider.brakeTorque = 0.12f;
                            RearRightWheelCollider.brakeTorque = 0.12f;
                            FrontLeftWheelCollider.brakeTorque = 0.12f;
                            FrontRightWheelCollider.brakeTorque = 0.12f;
                        }
                        else
                        {
                            if(Sceplenie > 0.25f)
                            {
                                 // Gear 0 uses the same formula with the sign flipped, so it
                                 // drives backwards.
                                 FrontLeftWheelCollider.motorTorque = -torque * (Mathf.Clamp(motorInput * (differantialRatioLeftF), 0, 1) * boostInput) * (PerdatChisloMost) * (PeredatChisloKPP[currentGear])* (1 * Sceplenie)*Ponig;
                                FrontRightWheelCollider.motorTorque = -torque * (Mathf.Clamp(motorInput * (differantialRatioRightF), 0, 1) * boostInput) * (PerdatChisloMost)* (PeredatChisloKPP[currentGear]) * (1 * Sceplenie)*Ponig;
                                RearLeftWheelCollider.motorTorque = -torque * (Mathf.Clamp(motorInput * (differantialRatioLeftR), 0, 1) * boostInput) * (PerdatChisloMost) * (PeredatChisloKPP[currentGear]) * (1 * Sceplenie)*Ponig;
                                RearRightWheelCollider.motorTorque = -torque * (Mathf.Clamp(motorInput * (differantialRatioRightR), 0, 1) * boostInput)  * (PerdatChisloMost)* (PeredatChisloKPP[currentGear])  * (1 * Sceplenie)*Ponig;
                            }
                            else
                            {
                                FrontLeftWheelCollider.motorTorque = -torque * (Mathf.Clamp(motorInput * (differantialRatioLeftF), 0, 1) * boostInput) * (PerdatChisloMost)* (PeredatChisloKPP[currentGear])*Ponig;
                                FrontRightWheelCollider.motorTorque = -torque * (Mathf.Clamp(motorInput * (differantialRatioRightF), 0, 1) * boostInput) * (PerdatChisloMost)* (PeredatChisloKPP[currentGear])*Ponig;
                                RearLeftWheelCollider.motorTorque = -torque * (Mathf.Clamp(motorInput * (differantialRatioLeftR), 0, 1) * boostInput) * (PerdatChisloMost)* (PeredatChisloKPP[currentGear])*Ponig;
                                RearRightWheelCollider.motorTorque = -torque * (Mathf.Clamp(motorInput * (differantialRatioRightR), 0, 1) * boostInput) * (PerdatChisloMost)* (PeredatChisloKPP[currentGear])*Ponig;
                            }
                    }
                }
            }
        }

        if (rwd)
        {
            if (speed > maxspeed || (Mathf.Abs(RearLeftWheelCollider.rpm) > 3000 || Mathf.Abs(RearRightWheelCollider.rpm) > 3000))
            {
                RearLeftWheelCollider.motorTorque = 0;
                RearRightWheelCollider.motorTorque = 0;
            }
            else
            {
                if (!reversing)
                {
                    if (currentGear >= 2)
                    {
                        if(Sceplenie > 0.25f)
                        {
                            RearLeftWheelCollider.motorTorque = torque * (Mathf.Clamp(motorInput * differantialRatioLeftR, 0, 1) * boostInput)* (PerdatChisloMost) * (PeredatChisloKPP[currentGear]) * (1 * Sceplenie)*Ponig;
                            RearRightWheelCollider.motorTorque = torque * (Mathf.Clamp(motorInput * differantialRatioRightR, 0, 1) * boostInput) * (PerdatChisloMost) * (PeredatChisloKPP[currentGear]) * (1 * Sceplenie)*Ponig;
                        }
                        else
                        {
                            RearLeftWheelCollider.motorTorque = torque * (Mathf.Clamp(motorInput * differantialRatioLeftR, 0, 1) * boostInput)* (PerdatChisloMost) * (PeredatChisloKPP[currentGear])*Ponig;
                            RearRightWheelCollider.motorTorque = torque * (Mathf.Clamp(motorInput * differantialRatioRightR, 0, 1) * boostInput) * (PerdatChisloMost) * (PeredatChisloKPP[currentGear])*Ponig;
                        }
                    }
                    else
                        if(currentGear == 1)
                        {
                            RearLeftWheelCollider.motorTorque = 0;
                            RearRightWheelCollider.motorTorque = 0;
                            RearLeftWheelCollider.brakeTorque = 0.12f;
                            RearRightWheelCollider.brakeTorque = 0.12f;
                            FrontLeftWheelCollider.brakeTorque = 0.12f;
                            FrontRightWheelCollider.brakeTorque = 0.12f;
                        }
                        else
                        {
                            if(Sceplenie > 0.25f)
                            {
                                RearLeftWheelCollider.motorTorque = -torque * (Mathf.Clamp(motorInput * differantialRatioLeftR, 0, 1) * boostInput) * (PerdatChisloMost) * (PeredatChisloKPP[currentGear])* (1 * Sceplenie)*Ponig;
                                RearRightWheelCollider.motorTorque = -torque * (Mathf.Clamp(motorInput * differantialRatioRightR, 0, 1) * boostInput) * (PerdatChisloMost) * (PeredatChisloKPP[currentGear]) * (1 * Sceplenie)*Ponig;
                            }
                            else
                            {
                                RearLeftWheelCollider.motorTorque = -torque * (Mathf.Clamp(motorInput * differantialRatioLeftR, 0, 1) * boostInput) * (PerdatChisloMost) * (PeredatChisloKPP[currentGear])*Ponig;
                                RearRightWheelCollider.motorTorque = -torque * (Mathf.Clamp(motorInput * differantialRatioRightR, 0, 1) * boostInput) * (PerdatChisloMost) * (PeredatChisloKPP[currentGear])*Ponig;
                            }
                        }
                }
            }

            // Reverse ignores the gearbox: each rear wheel gets engineTorque times motorInput,
            // which is zero or negative here, up to speed 30 and 3000 wheel RPM.
            if (reversing)
            {
                if (speed < 30 && Mathf.Abs(RearLeftWheelCollider.rpm) < 3000 && Mathf.Abs(RearRightWheelCollider.rpm) < 3000)
                {
                    RearLeftWheelCollider.motorTorque = ((engineTorque) * motorInput);
                    RearRightWheelCollider.motorTorque = ((engineTorque) * motorInput);
                }
                else
                {
                    RearLeftWheelCollider.motorTorque = 0;
                    RearRightWheelCollider.motorTorque = 0;
                }
            }
        }

        if (fwd)
        {
            if (speed > maxspeed || (Mathf.Abs(FrontLeftWheelCollider.rpm) > 3000 || Mathf.Abs(FrontRightWheelCollider.rpm) > 3000))
            {
                FrontLeftWheelCollider.motorTorque = 0;
                FrontRightWheelCollider.motorTorque = 0;
            }
            else
            {
                if (!reversing)
                {
                    // Front drive uses neither Sceplenie nor Ponig, unlike the rear and all-wheel
                    // paths. As there, gear 0 drives backwards and gear 1 does not drive.
                    float gearSign = currentGear >= 2 ? 1 : (currentGear == 1 ? 0 : -1);
                    // In gear 1 gearSign is 0, so no torque is applied, and unlike the other
                    // layouts no small brake torque is set.
                    FrontLeftWheelCollider.motorTorque = gearSign * torque * (Mathf.Clamp(motorInput * differantialRatioLeftF, 0, 1) * boostInput) * (PerdatChisloMost) * (PeredatChisloKPP[currentGear]);
                    FrontRightWheelCollider.motorTorque = gearSign * torque * (Mathf.Clamp(motorInput * differantialRatioRightF, 0, 1) * boostInput) * (PerdatChisloMost) * (PeredatChisloKPP[currentGear]);
                }
            }

            if (reversing)
            {
                if (speed < 30 && Mathf.Abs(FrontLeftWheelCollider.rpm) < 3000 && Mathf.Abs(FrontRightWheelCollider.rpm) < 3000)
                {
                    FrontLeftWheelCollider.motorTorque = ((engineTorque) * motorInput);
                    FrontRightWheelCollider.motorTorque = ((engineTorque) * motorInput);
                }
                else
                {
                    FrontLeftWheelCollider.motorTorque = 0;
                    FrontRightWheelCollider.motorTorque = 0;
                }
            }
        }
	}
	
	/// <summary>
	/// Sets brake torque from the handbrake and from throttle before Engine runs in the same step.
	/// </summary>
	public void Braking() 
	{
		// The Jump button and mobileHandbrake both put full brake on the rear wheels only, leaving
		// front brake torque as it was.
		if(Input.GetButton("Jump") || mobileHandbrake) 
		{
			RearLeftWheelCollider.brakeTorque = brake;
			RearRightWheelCollider.brakeTorque = brake;
        }
		else if(Mathf.Abs(motorInput) <= .05f && !changingGear)
        {
            // Near-zero throttle outside a gear change gives all wheels brake/25: 160 with brake
            // 4000.
            RearLeftWheelCollider.brakeTorque = brake / 25;
            RearRightWheelCollider.brakeTorque = brake / 25;
            FrontLeftWheelCollider.brakeTorque = brake / 25;
            FrontRightWheelCollider.brakeTorque = brake / 25;
        }
		else if(motorInput < 0 && !reversing)
		{
			// Negative throttle when not reversing brakes the front at full share and the rear at
			// half: motorInput -0.6 with brake 4000 gives 2400 front, 1200 rear.
			FrontLeftWheelCollider.brakeTorque = brake * Mathf.Abs(motorInput);
			FrontRightWheelCollider.brakeTorque = brake * Mathf.Abs(motorInput);
			RearLeftWheelCollider.brakeTorque = brake * Mathf.Abs(motorInput / 2f);
			RearRightWheelCollider.brakeTorque = brake * Mathf.Abs(motorInput / 2f);
		}
		else
		{
			RearLeftWheelCollider.brakeTorque = 0;
			RearRightWheelCollider.brakeTorque = 0;
			FrontLeftWheelCollider.brakeTorque = 0;
			FrontRightWheelCollider.brakeTorque = 0;
		}
	}

    /// <summary>
    /// Works out each driven wheel's share of throttle; a share is 0.5 per wheel on two-wheel drive
    /// and 0.25 on all-wheel drive, reduced for a wheel that turns slower than the other.
    /// </summary>
    public void Differantial()
    {
        if (useDifferantial)
        {
            if (fwd)
            {
                // Right minus left absolute RPM, kept within ±50, so one spinning wheel cannot
                // move the shares by more than that.
                differantialDifferenceF = Mathf.Clamp(Mathf.Abs(FrontRightWheelCollider.rpm) - Mathf.Abs(FrontLeftWheelCollider.rpm), -50, 50);
                // Lerp clamps to 0..1, so a share never goes above its base. Right 110 and left
                // 100 RPM give difference 10 and sum 210: right (215+10)/210 clamps to 0.5, left
                // (215-10)/210 ≈ 0.976 gives 0.488. At rest the sum is 0, 5/0 is infinite, and
                // both clamp to full share.
                differantialRatioRightF = .5f * Mathf.Lerp(0, 1, (Mathf.Abs(FrontRightWheelCollider.rpm) + Mathf.Abs(FrontLeftWheelCollider.rpm) + 5 + differantialDifferenceF) / (Mathf.Abs(FrontRightWheelCollider.rpm) + Mathf.Abs(FrontLeftWheelCollider.rpm)));
                differantialRatioLeftF = .5f * Mathf.Lerp(0, 1, (Mathf.Abs(FrontRightWheelCollider.rpm) + Mathf.Abs(FrontLeftWheelCollider.rpm) + 5 - differantialDifferenceF) / (Mathf.Abs(FrontRightWheelCollider.rpm) + Mathf.Abs(FrontLeftWheelCollider.rpm))); 
            }
            if(rwd)
            {
                differantialDifferenceR = Mathf.Clamp(Mathf.Abs(RearRightWheelCollider.rpm) - Mathf.Abs(RearLeftWheelCollider.rpm), -50, 50);
                differantialRatioRightR = .5f * Mathf.Lerp(0, 1, (Mathf.Abs(RearRightWheelCollider.rpm) + Mathf.Abs(RearLeftWheelCollider.rpm) + 5 + differantialDifferenceR) / (Mathf.Abs(RearRightWheelCollider.rpm) + Mathf.Abs(RearLeftWheelCollider.rpm)));
                differantialRatioLeftR = .5f * Mathf.Lerp(0, 1, (Mathf.Abs(RearRightWheelCollider.rpm) + Mathf.Abs(RearLeftWheelCollider.rpm) + 5 - differantialDifferenceR) / (Mathf.Abs(RearRightWheelCollider.rpm) + Mathf.Abs(RearLeftWheelCollider.rpm))); 
            }
            if(awd)
            {
                differantialDifferenceF = Mathf.Clamp(Mathf.Abs(FrontRightWheelCollider.rpm) - Mathf.Abs(FrontLeftWheelCollider.rpm), -50, 50);
                differantialRatioRightF = .25f * Mathf.Lerp(0, 1, (Mathf.Abs(FrontRightWheelCollider.rpm) + Mathf.Abs(FrontLeftWheelCollider.rpm) + 5 + differantialDifferenceF) / (Mathf.Abs(FrontRightWheelCollider.rpm) + Mathf.Abs(FrontLeftWheelCollider.rpm)));
                differantialRatioLeftF = .25f * Mathf.Lerp(0, 1, (Mathf.Abs(FrontRightWheelCollider.rpm) + Mathf.Abs(FrontLeftWheelCollider.rpm) + 5 - differantialDifferenceF) / (Mathf.Abs(FrontRightWheelCollider.rpm) + Mathf.Abs(FrontLeftWheelCollider.rpm))); 
                differantialDifferenceR = Mathf.Clamp(Mathf.Abs(RearRightWheelCollider.rpm) - Mathf.Abs(RearLeftWheelCollider.rpm), -50, 50);
                differantialRatioRightR = .25f * Mathf.Lerp(0, 1, (Mathf.Abs(RearRightWheelCollider.rpm) + Mathf.Abs(RearLeftWheelCollider.rpm) + 5 + differantialDifferenceR) / (Mathf.Abs(RearRightWheelCollider.rpm) + Mathf.Abs(RearLeftWheelCollider.rpm)));
                differantialRatioLeftR = .25f * Mathf.Lerp(0, 1, (Mathf.Abs(RearRightWheelCollider.rpm) + Mathf.Abs(RearLeftWheelCollider.rpm) + 5 - differantialDifferenceR) / (Mathf.Abs(RearRightWheelCollider.rpm) + Mathf.Abs(RearLeftWheelCollider.rpm))); 
            }
        }
        else
        {
            // With no differential, the axle that is not driven gets share 0, so its wheels get no
            // torque even if a drive path reaches them.
            if(fwd)
            {
                differantialRatioRightF = .5f;
                differantialRatioLeftF = .5f;
                // All-wheel drive gives every wheel 0.25, so the four shares together match the
                // 0.5 + 0.5 of a two-wheel layout.
                differantialRatioRightR = 0f;
                differantialRatioLeftR = 0f;
            }
            if(rwd)
            {
                differantialRatioRightF = 0f;
                differantialRatioLeftF = 0f;
                differantialRatioRightR = .5f;
                differantialRatioLeftR = .5f; 
            }
            if(awd)
            {
                differantialRatioRightF = .25f;
                differantialRatioLeftF = .25f;
                differantialRatioRightR = .25f;
                differantialRatioLeftR = .25f; 
            }
        }
    }

	public void AntiRollBars()
	{	
        // Lateral front axle
		WheelHit frontHit;
		// Travel runs from 0 with the suspension fully compressed to 1 fully extended; a wheel off
		// the ground counts as 1.
		float travelL = 1.0f;
		float travelR = 1.0f;

        var groundedL = FrontLeftWheelCollider.GetGroundHit(out frontHit);
        if (groundedL)
            travelL = (-FrontLeftWheelCollider.transform.InverseTransformPoint(frontHit.point).y - FrontLeftWheelCollider.radius) / FrontLeftWheelCollider.suspensionDistance;
		
        var groundedR = FrontRightWheelCollider.GetGroundHit(out frontHit);
        if (groundedR)
            travelR = (-FrontRightWheelCollider.transform.InverseTransformPoint(frontHit.point).y - FrontRightWheelCollider.radius) / FrontRightWheelCollider.suspensionDistance;
           
		// A travel difference of 0.2 with antiRoll 10000 gives 2000: pushed down along up on the
		// left wheel and up on the right.
		var antiRollForce = (travelL - travelR) * antiRoll;

        if (groundedL)
			rigid.AddForceAtPosition(FrontLeftWheelCollider.transform.up * -antiRollForce,FrontLeftWheelCollider.transform.position); 
        
		if (groundedR)
            rigid.AddForceAtPosition(FrontRightWheelCollider.transform.up * antiRollForce, FrontRightWheelCollider.transform.position); 

        // Lateral rear axle
        WheelHit rearHit;
		float travelL2 = 1.0f;
		float travelR2 = 1.0f;
		
        var groundedL2 = RearLeftWheelCollider.GetGroundHit(out rearHit);
        if (groundedL2)
            travelL2 = (-RearLeftWheelCollider.transform.InverseTransformPoint(rearHit.point).y - RearLeftWheelCollider.radius) / RearLeftWheelCollider.suspensionDistance;

        var groundedR2 = RearRightWheelCollider.GetGroundHit(out rearHit);
        if (groundedR2)
            travelR2 = (-RearRightWheelCollider.transform.InverseTransformPoint(rearHit.point).y - RearRightWheelCollider.radius) / RearRightWheelCollider.suspensionDistance;
			
        var antiRollForce2 = (travelL2 - travelR2) * antiRoll;

        if (groundedL2)
            rigid.AddForceAtPosition(RearLeftWheelCollider.transform.up * -antiRollForce2, RearLeftWheelCollider.transform.position); 
        
		if (groundedR2)
            rigid.AddForceAtPosition(RearRightWheelCollider.transform.up * antiRollForce2, RearRightWheelCollider.transform.position);

        // When both rear wheels touch ground, adds a yaw torque about the car's up axis:
        // steerInput 0.5 gives 2500.
        if (groundedR2 && groundedL2)
            rigid.AddRelativeTorque(Vector3.up * steerInput * 5000);
	}

	
	/// <summary>
	/// Automatic mode shifts on RPM timers and only between gears 2 and totalGears-1; manual mode
	/// uses buttons and can reach every gear from 0 to _totalGears.
	/// </summary>
	public void ShiftGears() 
	{
		if (automaticGear) 
		{ 
			// The timers are checked before this frame's time is added, so a shift acts on the
			// total up to the previous frame.
			if(VremiaPrevishRPMU > 0.3f && Sceplenie == 0)
			{
				// Upshifts need Sceplenie at 0 and start only from gear 2 up to totalGears-2; the
				// timer resets even when no shift starts.
				if (currentGear < totalGears-1 && currentGear > 1)
					StartCoroutine("ChangingGear",currentGear + 1); 
				VremiaPrevishRPMU = 0;
			}		
			if(VremiaPrevishRPMP > 0.1f)
			{
			
				// Automatic downshifts stop at gear 2, so automatic mode never selects neutral or
				// gear 0.
				if (currentGear > 2)
					StartCoroutine("ChangingGear",currentGear - 1); 
				VremiaPrevishRPMP = 0;
			}

            // With povEngineRPM 2000, RPM has to stay above 2000 for more than 0.3 s in a row; one
            // frame at or below resets the timer.
            if (EngineRPM > povEngineRPM)
            {
                VremiaPrevishRPMU = VremiaPrevishRPMU + Time.deltaTime;
            }
            else
            {
                VremiaPrevishRPMU = 0;
            }

            if (EngineRPM < ponEngineRPM)
            {
                VremiaPrevishRPMP = VremiaPrevishRPMP + Time.deltaTime;
            }
            else
            {
                VremiaPrevishRPMP = 0;
            }
        }

		else 
		{
			// Shifting is by coroutine name, so the method must keep the name ChangingGear.
			if (currentGear < _totalGears && !changingGear && Input.GetButtonDown("RCCShiftUp"))  
				StartCoroutine("ChangingGear",currentGear + 1); 

			if (currentGear > 0 && Input.GetButtonDown("RCCShiftDown")) 
				StartCoroutine("ChangingGear",currentGear - 1); 
		}
	}

	/// <summary>
	/// Marks a gear change as in progress, waits half a second, then sets the new gear and clears
	/// the mark.
	/// </summary>
	IEnumerator ChangingGear (int gear) 
	{
		changingGear = true;

		// During this wait Update holds motorInput at 0, and Engine keeps using the old gear's
		// ratio.
		yield return new WaitForSeconds(.5f);
		
		changingGear = false;
		currentGear = gear;
	}
	
	/// <summary>
	/// Places each wheel mesh where the suspension holds it, spins it by collider RPM, and turns
	/// the steering wheel; it runs every frame whether or not the car has control.
	/// </summary>
	public void WheelAlign() 
	{
		RaycastHit hit;
		Vector3 wheelPosFL = FrontLeftWheelCollider.transform.TransformPoint(FrontLeftWheelCollider.center);
		WheelHit corrFL;
		FrontLeftWheelCollider.GetGroundHit (out corrFL);
		// Casts down from the collider centre over suspension distance plus radius, scaled by the
		// car's Y scale; a hit puts the mesh one radius above the hit point.
		if (Physics.Raycast(wheelPosFL, -FrontLeftWheelCollider.transform.up, out hit, (FrontLeftWheelCollider.suspensionDistance + FrontLeftWheelCollider.radius) * transform.localScale.y)) 
		{
			// Hits on the Vehicle layer are skipped, leaving the mesh where it was last frame
			// rather than resting it on another car.
			if(hit.transform.gameObject.layer != LayerMask.NameToLayer("Vehicle"))
			{
				FrontLeftWheelTransform.transform.position = hit.point + (FrontLeftWheelCollider.transform.up * FrontLeftWheelCollider.radius) * transform.localScale.y;
				float deltaLFL = (-FrontLeftWheelCollider.transform.InverseTransformPoint(corrFL.point).y - FrontLeftWheelCollider.radius) /FrontLeftWheelCollider.suspensionDistance;
				// Debug.DrawLine only shows in the editor's Scene view: magenta when the
				// suspension is fully compressed, green and red for forward and sideways slip.
				Debug.DrawLine(corrFL.point, corrFL.point + FrontLeftWheelCollider.transform.up * (corrFL.force / rigid.mass), deltaLFL <= 0.0 ? Color.magenta : Color.white);
				Debug.DrawLine(corrFL.point, corrFL.point - FrontLeftWheelCollider.transform.forward * corrFL.forwardSlip, Color.green);
				Debug.DrawLine(corrFL.point, corrFL.point - FrontLeftWheelCollider.transform.right * corrFL.sidewaysSlip, Color.red);
			}
		
		}
		else 
		{
			// With nothing under the wheel, the mesh hangs at full suspension extension below the
			// collider centre.
			FrontLeftWheelTransform.transform.position = wheelPosFL - (FrontLeftWheelCollider.transform.up * FrontLeftWheelCollider.suspensionDistance) * transform.localScale.y;
		}
		_rotationValueFL += FrontLeftWheelCollider.rpm * 6 * Time.deltaTime;
		// Front wheels also yaw by the steer angle plus driftAngle/steeringAssistanceDivider, so
		// the meshes turn more while sliding.
		FrontLeftWheelTransform.transform.rotation = FrontLeftWheelCollider.transform.rotation * Quaternion.Euler (_rotationValueFL, FrontLeftWheelCollider.steerAngle + driftAngle / steeringAssistanceDivider,FrontLeftWheelCollider.transform.rotation.z);

		Vector3 wheelPosFR = FrontRightWheelCollider.transform.TransformPoint(FrontRightWheelCollider.center);
		WheelHit corrFR;
		FrontRightWheelCollider.GetGroundHit (out corrFR);
		if (Physics.Raycast(wheelPosFR, -FrontRightWheelCollider.transform.up, out hit, (FrontRightWheelCollider.suspensionDistance + FrontRightWheelCollider.radius) * transform.localScale.y)) 
		{
			if(hit.transform.gameObject.layer != LayerMask.NameToLayer("Vehicle"))
			{
				FrontRightWheelTransform.transform.position = hit.point + (FrontRightWheelCollider.transform.up * FrontRightWheelCollider.radius) * transform.localScale.y;
				float deltaLFR = (-FrontRightWheelCollider.transform.InverseTransformPoint(corrFR.point).y - FrontRightWheelCollider.radius) /FrontRightWheelCollider.suspensionDistance;

				Debug.DrawLine(corrFR.point, corrFR.point + FrontRightWheelCollider.transform.up * (corrFR.force / rigid.mass), deltaLFR <= 0.0 ? Color.magenta : Color.white);
				Debug.DrawLine(corrFR.point, corrFR.point - FrontRightWheelCollider.transform.forward * corrFR.forwardSlip, Color.green);
				Debug.DrawLine(corrFR.point, corrFR.point - FrontRightWheelCollider.transform.right * corrFR.sidewaysSlip, Color.red);
			}
		}
		else 
		{
			FrontRightWheelTransform.transform.position = wheelPosFR - (FrontRightWheelCollider.transform.up * FrontRightWheelCollider.suspensionDistance) * transform.localScale.y;
		}
		_rotationValueFR += FrontRightWheelCollider.rpm * 6 * Time.deltaTime;
		FrontRightWheelTransform.transform.rotation = FrontRightWheelCollider.transform.rotation * Quaternion.Euler (_rotationValueFR, FrontRightWheelCollider.steerAngle + driftAngle / steeringAssistanceDivider, FrontRightWheelCollider.transform.rotation.z);

		Vector3 wheelPosRL = RearLeftWheelCollider.transform.TransformPoint(RearLeftWheelCollider.center);
		WheelHit corrRL;
		RearLeftWheelCollider.GetGroundHit (out corrRL);
		if (Physics.Raycast(wheelPosRL, -RearLeftWheelCollider.transform.up, out hit, (RearLeftWheelCollider.suspensionDistance + RearLeftWheelCollider.radius) * transform.localScale.y)) 
		{
			if(hit.transform.gameObject.layer != LayerMask.NameToLayer("Vehicle"))
			{
				RearLeftWheelTransform.transform.position = hit.point + (RearLeftWheelCollider.transform.up * RearLeftWheelCollider.radius) * transform.localScale.y;
				float deltaLRL = (-RearLeftWheelCollider.transform.InverseTransformPoint(corrRL.point).y - RearLeftWheelCollider.radius) / RearLeftWheelCollider.suspensionDistance;
				Debug.DrawLine(corrRL.point, corrRL.point + RearLeftWheelCollider.transform.up * (corrRL.force / rigid.mass), deltaLRL <= 0.0 ? Color.magenta : Color.white);
				Debug.DrawLine(corrRL.point, corrRL.point - RearLeftWheelCollider.transform.forward * corrRL.forwardSlip, Color.green);
				Debug.DrawLine(corrRL.point, corrRL.point - RearLeftWheelCollider.transform.right * corrRL.sidewaysSlip, Color.red);
			}
		}
		else 
		{
			RearLeftWheelTransform.transform.position = wheelPosRL - (RearLeftWheelCollider.transform.up * RearLeftWheelCollider.suspensionDistance) * transform.localScale.y;
		}
		// Rear wheels have no yaw, and here the spin is applied before this frame's increment, so
		// the mesh is one frame behind its angle.
		RearLeftWheelTransform.transform.rotation = RearLeftWheelCollider.transform.rotation * Quaternion.Euler (_rotationValueRL, 0, RearLeftWheelCollider.transform.rotation.z);
		_rotationValueRL += RearLeftWheelCollider.rpm * 6 * Time.deltaTime;
		
		Vector3 wheelPosRR = RearRightWheelCollider.transform.TransformPoint(RearRightWheelCollider.center);
		WheelHit corrRR;
		RearRightWheelCollider.GetGroundHit (out corrRR);
		if (Physics.Raycast(wheelPosRR, -RearRightWheelCollider.transform.up, out hit, (RearRightWheelCollider.suspensionDistance + RearRightWheelCollider.radius) * transform.localScale.y)) 
		{
			if(hit.transform.gameObject.layer != LayerMask.NameToLayer("Vehicle"))
			{
				RearRightWheelTransform.transform.position = hit.point + (RearRightWheelCollider.transform.up * RearRightWheelCollider.radius) * transform.localScale.y;
				float deltaLRR = (-RearRightWheelCollider.transform.InverseTransformPoint(corrRR.point).y - RearRightWheelCollider.radius) / RearRightWheelCollider.suspensionDistance;
				Debug.DrawLine(corrRR.point, corrRR.point + RearRightWheelCollider.transform.up * (corrRR.force / rigid.mass), deltaLRR <= 0.0 ? Color.magenta : Color.white);
				Debug.DrawLine(corrRR.point, corrRR.point - RearRightWheelCollider.transform.forward * corrRR.forwardSlip, Color.green);
				Debug.DrawLine(corrRR.point, corrRR.point - RearRightWheelCollider.transform.right * corrRR.sidewaysSlip, Color.red);
			}
		}
		else 
		{
			RearRightWheelTransform.transform.position = wheelPosRR - (RearRightWheelCollider.transform.up * RearRightWheelCollider.suspensionDistance) * transform.localScale.y;
		}
		RearRightWheelTransform.transform.rotation =RearRightWheelCollider.transform.rotation * Quaternion.Euler (_rotationValueRR, 0, RearRightWheelCollider.transform.rotation.z);
		_rotationValueRR += RearRightWheelCollider.rpm * 6 * Time.deltaTime;
		
		if(ExtraRearWheelsCollider.Length > 0)
		{
			for(int i=0;i < ExtraRearWheelsCollider.Length;i++)
			{
				Vector3 wheelPosER = ExtraRearWheelsCollider[i].transform.TransformPoint(ExtraRearWheelsCollider[i].center);
				// Extra wheels use the same placement but without the Vehicle layer check.
				if (Physics.Raycast(wheelPosER, -ExtraRearWheelsCollider[i].transform.up, out hit, (ExtraRearWheelsCollider[i].suspensionDistance + ExtraRearWheelsCollider[i].radius) * transform.localScale.y))
				{
					ExtraRearWheelsTransform[i].transform.position = hit.point + (ExtraRearWheelsCollider[i].transform.up * ExtraRearWheelsCollider[i].radius) * transform.localScale.y;
				}
				else 
				{
					ExtraRearWheelsTransform[i].transform.position = wheelPosER - (ExtraRearWheelsCollider[i].transform.up * ExtraRearWheelsCollider[i].suspensionDistance) * transform.localScale.y;
				}
				ExtraRearWheelsTransform[i].transform.rotation =ExtraRearWheelsCollider[i].transform.rotation * Quaternion.Euler (RotationValueExtra[i], 0, ExtraRearWheelsCollider[i].transform.rotation.z);
				RotationValueExtra[i] += ExtraRearWheelsCollider[i].rpm * 6 * Time.deltaTime;
			}
		}

		WheelHit rearRightHit;
		RearRightWheelCollider.GetGroundHit (out rearRightHit);
		// Moves driftAngle toward the rear-right sideways slip, limited to ±35, at a rate of
		// Time.deltaTime*2 per frame.
		driftAngle = Mathf.Lerp (driftAngle,Mathf.Clamp (rearRightHit.sidewaysSlip, -35, 35),Time.deltaTime * 2f);

		// Steering wheel Z turns twelve times the front steer angle: 20 degrees at the wheels
		// turns it 240 degrees.
		if(SteeringWheel)
			SteeringWheel.transform.rotation = transform.rotation * Quaternion.Euler (RulX, RulY, RulZ - (FrontLeftWheelCollider.steerAngle + driftAngle / steeringAssistanceDivider) * 12);
		
	}
	
	
	/// <summary>
	/// Tilts each wheel collider about its local Z by load: Lerp(-1, 1, force/8000) gives -1 degree
	/// unloaded, 0 at 4000, and 1 at 8000 or more.
	/// </summary>
	public void WheelCamber() 
	{
		WheelHit fl;
		FrontLeftWheelCollider.GetGroundHit (out fl);
		float anarot1 = Mathf.Lerp(-1,1,fl.force / 8000);
		
		WheelHit fr;
		FrontRightWheelCollider.GetGroundHit (out fr);
		float anarot2 = Mathf.Lerp(-1,1,fr.force / 8000);
		
		WheelHit rl;
		RearLeftWheelCollider.GetGroundHit (out rl);
		float anarot3 = Mathf.Lerp(-1,1,rl.force / 8000);
		
		WheelHit rr;
		RearRightWheelCollider.GetGroundHit (out rr);
		float anarot4 = Mathf.Lerp(-1,1,rr.force / 8000);
		
		// Left wheels take the negated value so both sides tilt as mirror images.
		FrontLeftWheelCollider.transform.localEulerAngles = new Vector3(FrontLeftWheelCollider.transform.localEulerAngles.x,FrontLeftWheelCollider.transform.localEulerAngles.y,-anarot1);
		FrontRightWheelCollider.transform.localEulerAngles = new Vector3(FrontRightWheelCollider.transform.localEulerAngles.x,FrontRightWheelCollider.transform.localEulerAngles.y,anarot2);
		RearLeftWheelCollider.transform.localEulerAngles = new Vector3(RearLeftWheelCollider.transform.localEulerAngles.x,RearLeftWheelCollider.transform.localEulerAngles.y,-anarot3);
		RearRightWheelCollider.transform.localEulerAngles = new Vector3(RearRightWheelCollider.transform.localEulerAngles.x,RearRightWheelCollider.transform.localEulerAngles.y,anarot4);

    }
	
	
	/// <summary>
	/// Turns wheel smoke on for tyres that slip and switches the exhaust emitters by speed and
	/// throttle; it runs each physics step while wheelSlipPrefab is set.
	/// </summary>
	public void SmokeInstantiateRate() 
	{
		if(_wheelParticles.Count > 0)
        {
        	WheelHit wheelHit;

	        FrontRightWheelCollider.GetGroundHit (out wheelHit);
	        // A wheel smokes when its sideways slip is above 0.25 or forward slip above 0.5; the
	        // four list entries must exist, which SmokeInit provides.
	        if(Mathf.Abs(wheelHit.sidewaysSlip) > 0.25f || Mathf.Abs(wheelHit.forwardSlip) > 0.5f)
	            _wheelParticles [0].GetComponent<ParticleEmitter> ().emit = true;
	        else
	        	_wheelParticles [0].GetComponent<ParticleEmitter> ().emit = false;

	        FrontLeftWheelCollider.GetGroundHit (out wheelHit);
	        if(Mathf.Abs(wheelHit.sidewaysSlip) > 0.25f || Mathf.Abs(wheelHit.forwardSlip) > 0.5f)
	            _wheelParticles [1].GetComponent<ParticleEmitter> ().emit = true;
	        else
	        	_wheelParticles [1].GetComponent<ParticleEmitter> ().emit = false;
	        
        	RearRightWheelCollider.GetGroundHit (out wheelHit);
	        if(Mathf.Abs(wheelHit.sidewaysSlip) > 0.25f || Mathf.Abs(wheelHit.forwardSlip) > 0.5f)
	            _wheelParticles [2].GetComponent<ParticleEmitter> ().emit = true;
	        else
	            _wheelParticles [2].GetComponent<ParticleEmitter> ().emit = false;
	        
        	RearLeftWheelCollider.GetGroundHit (out wheelHit);
	        if(Mathf.Abs(wheelHit.sidewaysSlip) > 0.25f || Mathf.Abs(wheelHit.forwardSlip) > 0.5f)
	            _wheelParticles [3].GetComponent<ParticleEmitter> ().emit = true;
	        else
	        	_wheelParticles [3].GetComponent<ParticleEmitter> ().emit = false;
        }

		// Normal exhaust shows below speed 20; heavy exhaust needs speed below 10 and throttle
		// above 0.1.
		if(normalExhaustGas && canControl)
		{
			if(speed < 20)
			{
				normalExhaustGas.emit = true;
			}
			else
			{
				normalExhaustGas.emit = false;
			}
		}

		if(heavyExhaustGas && canControl)
		{
			if(speed < 10 && motorInput > 0.1f)
			{
				heavyExhaustGas.emit = true;
			}
			else
			{
				heavyExhaustGas.emit = false;
			}
		}

		// Runs after the two checks above, so with no control or in UpNet mode both emitters end
		// up off.
		if(!canControl || UpNet)
		{
			if(heavyExhaustGas)
			{
				heavyExhaustGas.emit = false;
			}

			if(normalExhaustGas)
			{
				normalExhaustGas.emit = false;
			}
		}
	}
	
	/// <summary>
	/// Sets skid volume from front-right and rear-right slip, and fades it out when there is no
	/// slip or the car is nearly still.
	/// </summary>
	public void SkidAudio()
    {
        if (!skidSound) return;
        WheelHit frontRightHit;

		FrontRightWheelCollider.GetGroundHit (out frontRightHit);

		WheelHit rearRightHit;
		RearRightWheelCollider.GetGroundHit (out rearRightHit);

        // Triggers on front-right sideways slip above 0.25 or either wheel's forward slip above
        // 0.5.
        if (Mathf.Abs(frontRightHit.sidewaysSlip) > 0.25f || Mathf.Abs(rearRightHit.forwardSlip) > 0.5f || Mathf.Abs(frontRightHit.forwardSlip) > 0.5f) {
			if(rigid.velocity.magnitude > 1)
            {
                // Sideways slip counts in full and forward slip at a quarter: 0.4 sideways with
                // 0.6 and 0.2 forward gives 0.4 + 0.8/4 = 0.6.
                skidSound.volume = Mathf.Abs(frontRightHit.sidewaysSlip) + (Mathf.Abs(frontRightHit.forwardSlip) + Mathf.Abs(rearRightHit.forwardSlip)) / 4;
            }
            else
            {
                // Fades by one volume unit per second once the car moves at 1 unit/s or less.
                skidSound.volume -= Time.deltaTime;
            }
        }
        else
        {
                skidSound.volume -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Relative collision speed above which a crash sound plays.
    /// </summary>
    private int collisionForceLimit = 5;

    /// <summary>
    /// Plays a crash sound on hard hits and lowers HP by what was hit, counting one hit until some
    /// contact ends.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (collision.contacts.Length > 0)
        {
            if (collision.relativeVelocity.magnitude > collisionForceLimit && crashClips.Length > 0)
            {
				// Skips the sound when the car's own contact collider belongs to the car's parent
				// transform.
				if(collision.contacts[0].thisCollider.gameObject.transform != transform.parent)
				{
                	crashSound = CreateAudioSource("crashSound",5f,1,1,crashClips[Random.Range(0, crashClips.Length)],false,true,true,KPP);
				}
            }
        }
		// HP loss only applies while no earlier hit is still being counted.
		if(!ColisionBody)
		{
			if(collision.collider.tag == "CarBo")
			{
				// Hitting a CarBo-tagged object costs 2 when that car's speed and this car's speed
				// above 5 are both seen, otherwise 1; the other object must carry a CarControl.
				if(collision.gameObject.GetComponent<CarControl>().speed > 0 && speed > 5)
				{
					if(HP >= 2)
					{
					HP = HP - 2;
					}
					else
					{
					HP = 0;
					}
				}
				else
					if(HP >= 1)
					{
						HP--;
					}
					else
					{
						HP = 0;
					}
			}        
			else
				if(collision.collider.tag == "Human")
				{
					// A Human-tagged hit costs 1, and only above speed 1.
					if(speed > 1)
					{
					if(HP >= 1)
					{
						HP--;
					}
					else
					{
						HP = 0;
					}
					}
				}
				else
					if(speed > 5)
					{
						// Anything else costs 2.5 above speed 5; in every case HP stops at 0.
						if(HP >= 2.5f)
						{
							HP = HP - 2.5f;
						}
						else
						{
							HP = 0;
						}
					}
			// Set even when no HP was taken, so slow hits also block damage until OnCollisionExit.
			ColisionBody = true;
		}
    }

	/// <summary>
	/// Any contact ending clears the flag, even when other contacts are still touching.
	/// </summary>
	private void OnCollisionExit(Collision collision)
	{
		ColisionBody = false;
	}

    /// <summary>
    /// Tilts the chassis by angular velocity and sets the centre of mass from COM every frame.
    /// </summary>
    public void Chassis()
    {
        // Pitch lean moves toward angular velocity X times chassisVerticalLean at a rate of
        // Time.deltaTime*3 and stays within ±3 degrees.
        verticalLean = Mathf.Clamp(Mathf.Lerp(verticalLean, rigid.angularVelocity.x * chassisVerticalLean, Time.deltaTime * 3f), -3, 3);
        WheelHit cc;
        RearRightWheelCollider.GetGroundHit(out cc);
        float slip = Mathf.Clamp(cc.sidewaysSlip, -1, 1);
        // Only the sign of rear-right sideways slip is kept; zero slip counts as -1.
        if (slip > 0)
        {
            slip = 1;
        }
        else
        {
            slip = -1;
        }
        // Roll lean comes from yaw rate in local space, signed against the slip direction and
        // scaled by chassisHorizontalLean, within ±3 degrees.
        horizontalLean = Mathf.Clamp(Mathf.Lerp(horizontalLean, Mathf.Abs(transform.InverseTransformDirection(rigid.angularVelocity).y) * -slip * chassisHorizontalLean, Time.deltaTime * 3f), -3, 3);
        Quaternion rotation = Quaternion.Euler(verticalLean, chassis.transform.localRotation.y + rigid.angularVelocity.z, horizontalLean);
        chassis.transform.localRotation = rotation;

        // COM's local position is scaled per axis by the car's scale before it is used as the
        // Rigidbody's centre of mass.
        rigid.centerOfMass = new Vector3(COM.localPosition.x * transform.localScale.x, COM.localPosition.y * transform.localScale.y, COM.localPosition.z * transform.localScale.z);
    }
	
	
    /// <summary>
    /// Called from Update while canControl is true; sets brake, head and reverse lights from
    /// throttle, gear direction and the L key.
    /// </summary>
    public void Lights()
   	{	
   		// Light level from negative throttle: motorInput -0.3 gives 0.6, and -0.5 or less gives
   		// full brightness.
   		float blight = Mathf.Clamp (-motorInput*2,0,1);
		// The headlight toggle only answers the L key in player mode.
		if (Input.GetKeyDown(KeyCode.L) && UpPlr){
		if(headLightsOn == true){
		headLightsOn = false;
		}else{
		headLightsOn = true;
		}
		}

		
// Brake lights go dark while reversing, since the reverse lights then take the same level.
for (int i = 0; i < brakeLights.Length; i++) {
if(!reversing)
{
brakeLights [i].intensity = blight;
}else{
brakeLights [i].intensity = 0;
}
}

for (int i = 0; i <headLights.Length; i++) {
            if(headLightsOn == true)
            {
             headLights [i].enabled = true;
            }
            else
            {
            headLights [i].enabled = false;
            }
        }

for (int i = 0; i < reverseLights.Length; i++) {
if(!reversing)
{
// When not reversing, reverse lights fade toward zero at a rate of Time.deltaTime*5 per frame
// rather than going dark at once.
reverseLights [i].intensity = Mathf.Lerp(reverseLights [i].intensity,0,Time.deltaTime*5);
}else{
reverseLights [i].intensity = blight;
}
}
   	}
	
	
	/// <summary>
	/// Changes label and box font size on the current IMGUI skin, which also affects any other
	/// OnGUI code that draws with that skin.
	/// </summary>
	private void OnGUI() 
	{
		GUI.skin.label.fontSize = 12;
		GUI.skin.box.fontSize = 12;
    }

    /// <summary>
    /// Player-only drive button: gears 0 and 1 jump to 2, higher gears stay, and Sceplenie goes to
    /// 1; it skips the ChangingGear delay.
    /// </summary>
    public void KPPD()
    {
        if (UpPlr)
        {
            if (currentGear < 2)
            {
                currentGear = 2;
            }
			Sceplenie = 1;
        }
    }
	
	/// <summary>
	/// Player-only neutral: puts the gear at 1 at once and sets Sceplenie to 1.
	/// </summary>
	public void KPPN()
	{
	    if (UpPlr)
        {
            currentGear = 1;
			Sceplenie = 1;
		}
	}

	/// <summary>
	/// Player-only reverse: puts the gear at 0 at once and sets Sceplenie to 1.
	/// </summary>
	public void KPPR()
	{
	    if (UpPlr)
        {
            currentGear = 0;
			Sceplenie = 1;
		}
	}

	/// <summary>
	/// Player-only: sets Sceplenie to 1 without changing gear.
	/// </summary>
	public void ATormoz()
	{
         if (UpPlr)
        {
			Sceplenie = 1;
		}
	}

	public void AWDFWD()
	{
		// Switches only when every wheel is below 1 RPM either way. It toggles between RWD and AWD,
		// and from FWD it goes to RWD.
		if(Mathf.Abs(RearLeftWheelCollider.rpm) < 1 && Mathf.Abs(RearRightWheelCollider.rpm) < 1 && Mathf.Abs(FrontLeftWheelCollider.rpm) < 1 && Mathf.Abs(FrontRightWheelCollider.rpm) < 1)
		{
			// The new choice reaches the fwd, rwd and awd flags when TypeInit runs in the next
			// Update.
			if(_wheelTypeChoise == WheelType.RWD)
			{
				_wheelTypeChoise = WheelType.AWD;
			}
			else
			{
				_wheelTypeChoise = WheelType.RWD;
			}
		}
	}

    public void PonigP()
    {
		// Toggles the ratio: with PeredatChisloKPPPonig 2, Ponig goes 1, 2, 1. If
		// PeredatChisloKPPPonig is 1, Ponig stays 1.
		if(Ponig == PeredatChisloKPPPonig)
		{
        	Ponig = 1;
		}
		else
		{
			Ponig = PeredatChisloKPPPonig;
		}
    }

    /// <summary>
    /// Lowers HP by info.damage, stopping at 0, takes a bot-driven car out of bot control, then
    /// tells this car and the source of the damage.
    /// </summary>
    private void Damage(Projectile.Info info)
	{
		if (HP >= info.damage) {
			HP -= info.damage;
		} else {
			HP = 0;
		}

		// A hit car leaves bot mode for UpNet, which Update then holds with full Brake.
		if (UpBot) {
			SetControlState(ControlState.Empty);
		}

		// DontRequireReceiver means no error is raised when no component handles OnDamaged or
		// OnDoDamage.
		SendMessage("OnDamaged", info, SendMessageOptions.DontRequireReceiver);
		if (info.from != null) {
			info.from.SendMessage("OnDoDamage", info, SendMessageOptions.DontRequireReceiver);
		}
	}

    /// <summary>
    /// Outside requests for control that SetControlState maps onto the UpPlr, UpBot and UpNet
    /// flags.
    /// </summary>
    public enum ControlState
    {
        Player,
        Bot,
        Empty
    }

	/// <summary>
	/// Sets the mode flags at once; the components are enabled or disabled by Update in the next
	/// frame.
	/// </summary>
	public void SetControlState(ControlState state) {
		if (state == ControlState.Player) {
			UpBot = false;
			UpNet = false;
			UpPlr = true;

			// Player mode connects CarInput and CarUi to the shared CarCanvas controls, so Start
			// must have run to cache both components.
			this.CarInput.gasPedalUI = CarCanvas.singleton.Gaz;
			this.CarInput.brakePedalUI = CarCanvas.singleton.Brake;
			this.CarInput.leftArrowUI = CarCanvas.singleton.Left;
			this.CarInput.rightArrowUI = CarCanvas.singleton.Right;
			this.CarInput.KPPD = CarCanvas.singleton.KPPD;
			this.CarInput.KPPR = CarCanvas.singleton.KPPR;

			this.CarUi.UIInputs = CarCanvas.singleton.RCCCanvas;
			this.CarUi.RPMNeedle = CarCanvas.singleton.RPMNeedle;
			this.CarUi.KMHNeedle = CarCanvas.singleton.KMHNeedle;
		}

        if (state == ControlState.Bot)
        {
            UpPlr = false;
            UpNet = false;
            UpBot = true;        
        }

        if (state == ControlState.Empty)
        {
            UpPlr = false;
            UpBot = false;
            UpNet = true;        
        }
    }


    /// <summary>
    /// Readies a traffic car: seats a randomly spawned driver, gives the car to the bot and paints
    /// it a random colour.
    /// </summary>
    private void OnTrafficSpawn()
    {
        // Found once and shared through the static field; an object named "Pedestrians" with a
        // TrafficSpawner must exist the first time.
        if (drivers == null)
        {
            drivers = GameObject.Find(DriverSpawnerName).GetComponent<TrafficSpawner>();
        }
        // The car needs a CarSeatEnter somewhere under it to place the driver.
        var driverseat = GetComponentInChildren<CarSeatEnter>();
        driverseat.PlaceHuman(drivers.SpawnRandom().GetComponent<CharacterSystem.HumanControllerBase>());
        SetControlState(ControlState.Bot);

        // The integer Random.Range excludes its upper bound, so any index of ColorCar can be
        // picked.
        RandColor = ColorCar[Random.Range(0, ColorCar.Length)];
        MeshRenderer[] MR = GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < MR.Length; i++)
        {
            // Only renderers whose shared material uses the "Legacy Shaders/Diffuse" shader are
            // painted; reading .material gives each renderer its own material copy, so other cars
            // keep their colours.
            if (MR[i].GetComponent<MeshRenderer>().sharedMaterial.shader.name == "Legacy Shaders/Diffuse")
                MR[i].GetComponent<MeshRenderer>().material.color = RandColor;
        }
    }
}
