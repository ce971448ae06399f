/*
 * Drives a four-wheeled rigidbody car through Unity WheelColliders and plays its engine, ambient
 * and impact sounds. Start caches components, fills the wheel arrays, takes clips from the sounds
 * bank and enters the Running state. Update runs the exit and enter handlers whenever currentState
 * has changed since the last frame, so ChangeState and TurnEngine only take effect on the next
 * Update. While running, FixedUpdate adds drag and airborne forces, and Update spins and places
 * the wheel meshes and sets engine pitch. Callers drive the car through Steer, Accelerate, Stop,
 * TurboBoost and ResetAt, which all share carSpecs and the four colliders.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Vehicle base class.
/// </summary>
public class Vehicle : IVehicle
{
	// Externalized members
	public VehicleSoundsBank soundsBank;

	/// <summary>
	/// Looked up on the same GameObject in Start and may be null, so OnRunningExit checks it before
	/// hiding the arrow.
	/// </summary>
	private DirectionArrow directionArrow;
	public bool ShowCarVars = false;
	public WheelCollider Wheel_FL;
	public WheelCollider Wheel_FR;
	public WheelCollider Wheel_RR;
	public WheelCollider Wheel_RL;
	public Transform COG;
	public Transform WheelModelFL;
	public Transform WheelModelFR;
	public Transform WheelModelRR;
	public Transform WheelModelRL;
	public bool digitalAcceleration = false;
	public CarSpecs carSpecs;

	/// <summary>
	/// When true, Accelerate scales the curve torque by 0.25, so reverse gets a quarter of forward
	/// torque.
	/// </summary>
	[HideInInspector]
	public bool usingBackDrive = false;

	// The current speed of the vehicle in km/h.
	[HideInInspector]
	public float currentSpeed;

	/// <summary>
	/// Minimum rigidbody velocity for the wheel to stop turning.
	/// </summary>
	private const float MIN_RIGIDBODY_VELOCITY = 1f;

	/// <summary>
	/// Array of transform for each wheels.
	/// </summary>
	protected Transform[] wheelTransforms;

	/// <summary>
	/// Array of wheel collider for each wheels.
	/// </summary>
	protected WheelCollider[] wheelColliders;

	/// <summary>
	/// Cached rigidbody to do some optimizations.
	/// </summary>
	protected Rigidbody cachedRigidbody;
	/// <summary>
	/// Cached transform to do some optimizations.
	/// </summary>
	public Transform cachedTransform;

	/// <summary>
	/// Only Running has handlers in Update and FixedUpdate; moving to any other state runs
	/// OnRunningExit once and then leaves no per-frame driving logic.
	/// </summary>
	protected enum State
	{
		Running,
		Damaged,
		Dead,
		None
	}
	/// <summary>
	/// Both start at None so the first Update after Start sees a change and runs OnRunningEnter;
	/// previousState trails currentState by one Update.
	/// </summary>
	protected State currentState = State.None;
	protected State previousState = State.None;

	/// <summary>
	/// The multiplier applied to the tourque.
	/// </summary>
	protected float torqueFactor;

	/// <summary>
	/// Average of the vertical axis over the latests physics update.
	/// </summary>
	private float verticalAxis;

	public float steerDeathZone = 5f;

	private float steerModifier = 1.0f;

	// Torque Modifier
	private float torqueModifier = 0;
	private const float minVerticalRotationAngle = 15f;
	/// <summary>
	/// Keeps a second TurboBoost call from multiplying the torque again while a boost is active.
	/// </summary>
	private bool turboIsEnabled = false;
	/// <summary>
	/// Captured in Start before any boost; TurboBoost writes this back into carSpecs.torque when it
	/// ends.
	/// </summary>
	private float originalTorqueValue;
	/// <summary>
	/// Accumulated spin of the front wheel meshes in degrees, kept in [0, 360) so it can be
	/// combined with the steer angle in one Euler rotation.
	/// </summary>
	private float wheelFLRotation, wheelFRRotation;
	/// <summary>
	/// Recomputed every fixed step as dragCoefficent times speed squared, or zero when the driven
	/// wheels are not all grounded.
	/// </summary>
	private float dragForce;

	/// <summary>
	/// Hit buffer shared by the four wheel-placement raycasts in OnRunningUpdate.
	/// </summary>
	RaycastHit wheelHit;
	Vector3 forceOnJumps;

	[HideInInspector]
	public AudioSourcePool audioSourcePool;
	protected virtual void Awake(){
	} 
	// Audio Variables
	AudioClip turnOnEngine, turnOffEngine, engineIdle, engineThrotle, engineClutch, engineTurbo, ambientSound;
	/// <summary>
	/// Size of the pool created in Start; engine, ambient, impact and turbo sounds all take their
	/// sources from it.
	/// </summary>
	const int MAX_AUDIO_SOURCES = 4;
	public int soundRollOffMinDistance = 50;
	public int soundRollOffMaxDistance = 250;
	/// <summary>
	/// VelocityPitch uses all of these; minPitch, maxPitch and minSpeed also drive the engine pitch
	/// in OnRunningUpdate.
	/// </summary>
	float maxPitchAtVelocity = 20f;
	float maxPitch = 1.5f;
	float minPitch = .7f;
	float minSpeed = 1.0f;

	/// <summary>
	/// engineSoundSource carries the start-up, idle, throttle and turn-off clips in turn, so the
	/// clip it holds tells OnRunningUpdate which engine phase is active.
	/// </summary>
	AudioSource engineSoundSource, driftSoundSource, ambientalSoundSource;
	int currentGear = 0;
	/// <summary>
	/// While false, pitch follows overall speed instead of per-gear cycles and the clutch clip is
	/// not played.
	/// </summary>
	bool allowChangeGear = false;
	/// <summary>
	/// Number of equal speed bands the torque curve's last key time is split into for engine pitch.
	/// </summary>
	const int maxGear = 5;

	// MonoBehavioyr callback
	protected virtual void Start()
	{
		// Full torque; Accelerate multiplies the curve value by this factor.
		torqueFactor = 1f;

		//Init de inary table for wheels
		wheelColliders = new WheelCollider[] {Wheel_FL, Wheel_FR, Wheel_RR, Wheel_RL};
		wheelTransforms = new Transform[] {WheelModelFL, WheelModelFR, WheelModelRL, WheelModelRR};


		cachedRigidbody = rigidbody;

		// Replaces Unity's computed centre of mass with the COG marker's local position;
		// resetCenterOfMass repeats this.
		cachedRigidbody.centerOfMass = COG.localPosition;
		cachedTransform = transform;

		// Must be read before any TurboBoost runs, since the boost overwrites carSpecs.torque and
		// restores it from this copy.
		originalTorqueValue = carSpecs.torque;

		audioSourcePool = new AudioSourcePool(MAX_AUDIO_SOURCES,gameObject,true);

		directionArrow = GetComponent<DirectionArrow>();
		// Without a sounds bank the clips stay null and the null checks on those clips skip their
		// sounds.
		if(soundsBank != null)
		{
			turnOnEngine 	= soundsBank.getEngineTurnOn();
			turnOffEngine 	= soundsBank.getEngineTurnOff();
			engineThrotle 	= soundsBank.getEngineThrotle();
			engineIdle 		= soundsBank.getEngineIdle();
			engineClutch	= soundsBank.getEngineChangeGear();
			engineTurbo 	= soundsBank.getEngineTurbo();
			ambientSound 	= soundsBank.getAmbient();
		}

		// The engine source is taken from the pool once here and kept for the car's lifetime.
		engineSoundSource = audioSourcePool.getAudioSource();

		// Only sets currentState; the start-up sound plays in the first Update, when the change is
		// noticed.
		ChangeState(State.Running);
	}

	protected virtual void Update()
	{
		// Exit runs before enter, once per change, and previousState then catches up so neither
		// repeats on the next frame.
		if (previousState != currentState) 
		{
			switch (previousState) 
			{
			case State.Running:
				OnRunningExit();
				break;
			}
			
			switch (currentState) 
			{
			case State.Running:
				OnRunningEnter();
				break;
			}
			previousState = currentState;
		}
		switch (currentState) 
		{
			case State.Running:
				OnRunningUpdate();
				break;
		}
	}

	/// <summary>
	/// Physics forces are applied here at the fixed rate, apart from the per-frame visual work in
	/// Update.
	/// </summary>
	private void FixedUpdate()
	{
		switch (currentState) 
		{
			case State.Running:
				OnRunningFixedUpdate();
				break;
		}
	}

	protected virtual void OnCollisionEnter(Collision collision)
	{
		if(soundsBank != null)
		{
			// Squared relative speed avoids a square root: above 500 (about 22.4 units/s) plays a
			// heavy hit, between 100 and 500 (10 to 22.4 units/s) a medium hit.
			if(collision.relativeVelocity.sqrMagnitude > 500)
			{
				AudioClip randomHitClip = soundsBank.getHeavyHit();
				if (randomHitClip != null)
				{
					// Each hit takes a source from the pool and configures it as non-looping
					// before playing.
					AudioSource _hitSource 	 =	audioSourcePool.getAudioSource();
					PrepareAudioSource(ref _hitSource, false);
					SoundManager.Instance.Play3DSound(randomHitClip, _hitSource);
				}
			}
			else if(collision.relativeVelocity.sqrMagnitude > 100)
			{
				if(collision.relativeVelocity.sqrMagnitude < 500)
				{
					AudioClip randomHitClip = soundsBank.getMediumHit();
					if (randomHitClip != null)
					{
						AudioSource _hitSource 	 =	audioSourcePool.getAudioSource();
						PrepareAudioSource(ref _hitSource, false);
						SoundManager.Instance.Play3DSound(randomHitClip, _hitSource);
					}
				}

			}
		}
	}


	/// <summary>
	/// Only records the new state; Update applies the transition handlers on its next run.
	/// </summary>
	private void ChangeState(State _state)
	{
		currentState = _state;
	}

	/// <summary>
	/// Plays the turn-off clip, stops the ambient loop and any other engine clip, brakes the wheels
	/// through Stop and hides the direction arrow.
	/// </summary>
	private void OnRunningExit()
	{
		if (turnOffEngine != null)
		{
			PrepareAudioSource(ref engineSoundSource, false);
			SoundManager.Instance.Play3DSound(turnOffEngine,engineSoundSource);
		}
		// The clip comparison makes sure the source still holds this car's ambient clip before it
		// is stopped and released.
		if (ambientSound != null && ambientalSoundSource != null && ambientalSoundSource.clip == ambientSound)
		{
			ambientalSoundSource.loop = false;
			ambientalSoundSource.Stop();
			ambientalSoundSource = null;
		}

		// The clip test keeps the turn-off clip that was just started above from being cut off.
		if (engineSoundSource != null && engineSoundSource.isPlaying && engineSoundSource.clip != turnOffEngine)
		{
			engineSoundSource.loop = false;
			engineSoundSource.Stop();
		}

		Stop();

		if(directionArrow != null)
			directionArrow.ActivateDirectionArrow(false);
	}

	/// <summary>
	/// Plays the start-up clip, then starts the ambient loop, taking a new pooled source if none is
	/// held or the held one now has another clip.
	/// </summary>
	private void OnRunningEnter()
	{
		if (turnOnEngine != null)
		{
			PrepareAudioSource(ref engineSoundSource, false);
			SoundManager.Instance.Play3DSound(turnOnEngine,engineSoundSource);
		}

		if (ambientSound != null)
		{
			if (ambientalSoundSource == null || (ambientalSoundSource != null && ambientalSoundSource.clip != ambientSound))
			{
				ambientalSoundSource = audioSourcePool.getAudioSource();
			}
			PrepareAudioSource(ref ambientalSoundSource, true);
			SoundManager.Instance.Play3DSound(ambientSound,ambientalSoundSource);
		}
	}

	private void OnRunningFixedUpdate()
	{
		// World velocity expressed in the car's local frame and its z part taken, so the value is
		// negative when reversing.
		currentSpeed = cachedTransform.InverseTransformDirection(cachedRigidbody.velocity).z;

		// Drag only applies while every driven wheel is grounded. Example: dragCoefficent 100 at
		// speed 10 gives 100 * 10 * 10 = 10000 against the direction of travel.
		switch (carSpecs.WheelDrive)
		{
		case CarSpecs.WheelDriveType.Front:
			if (Wheel_FL.isGrounded && Wheel_FR.isGrounded)
			{
				dragForce = carSpecs.dragCoefficent * currentSpeed * currentSpeed;
			}
			else
			{
				dragForce = 0f;
			}
			break;
		case CarSpecs.WheelDriveType.Rear:
			if (Wheel_RL.isGrounded && Wheel_RR.isGrounded)
			{
				dragForce = carSpecs.dragCoefficent * currentSpeed * currentSpeed;
			}
			else
			{
				dragForce = 0f;
			}
			break;
		case CarSpecs.WheelDriveType.All:
			if (Wheel_FL.isGrounded && Wheel_FR.isGrounded && Wheel_RL.isGrounded && Wheel_RR.isGrounded)
			{
				dragForce = carSpecs.dragCoefficent * currentSpeed * currentSpeed;
			}
			else
			{
				dragForce = 0f;
			}
			break;
		}

		forceOnJumps = Vector3.up;


		// Counts as airborne when both front or both rear wheels are off the ground.
		if ((!Wheel_FL.isGrounded && !Wheel_FR.isGrounded) || ((!Wheel_RL.isGrounded && !Wheel_RR.isGrounded)))
		{
			float distToGround = 0f;
			RaycastHit info;
			// The ray has no length limit; if nothing is below, distToGround stays 0 and no
			// airborne force is added.
			if (Physics.Raycast(cachedTransform.position, Vector3.down, out info, float.PositiveInfinity))
			{
				// Height above the hit minus 1.6, clamped to [0, 1]. Example: 2.1 above ground
				// gives 0.5; with the default forceOnJumps of -100 the force is (0, -50, 0),
				// pulling the car down.
				distToGround = Mathf.Abs(cachedTransform.position.y - info.point.y) - 1.6f;
				
				if (distToGround < 0f) {
					distToGround = 0f;
				}
				if (distToGround > 1f) {
					distToGround = 1f;
				}
			}

			forceOnJumps *= carSpecs.forceOnJumps * distToGround;

			// Turns the body toward its heading flattened onto the horizontal, easing out pitch
			// and roll a little each step while in the air.
			Vector3 newRot = new Vector3(cachedTransform.forward.x, 0f, cachedTransform.forward.z);
			newRot.Normalize();
			cachedRigidbody.MoveRotation(Quaternion.Lerp(rigidbody.transform.rotation, Quaternion.LookRotation(newRot),  Time.deltaTime * 2));
		}
		else
		{
			forceOnJumps = Vector3.zero;
		}

		// Sign(currentSpeed) makes drag push against motion both forward and in reverse.
		cachedRigidbody.AddForce(-dragForce * cachedTransform.forward * Mathf.Sign(currentSpeed) + forceOnJumps);
	}

	private void OnRunningUpdate()
	{
		// Roll Wheels
		WheelModelRL.Rotate(Vector3.right, Wheel_RL.rpm/60*360*Time.deltaTime, Space.Self);
		WheelModelRR.Rotate(Vector3.right, Wheel_RR.rpm/60*360*Time.deltaTime, Space.Self);

		// Front wheels also steer, so their spin is accumulated and rebuilt as Euler angles each
		// frame instead of applied with Rotate. rpm / 60 * 360 * dt gives degrees: 600 rpm at dt
		// 0.02 is 72 degrees.
		wheelFLRotation = Mathf.Repeat(wheelFLRotation + (Time.deltaTime * Wheel_FL.rpm) * 360 / 60, 360);
		WheelModelFL.localRotation = Quaternion.Euler(wheelFLRotation, Wheel_FL.steerAngle, 0);
		wheelFRRotation = Mathf.Repeat(wheelFRRotation + (Time.deltaTime * Wheel_FR.rpm) * 360 / 60, 360);
		WheelModelFR.localRotation = Quaternion.Euler(wheelFRRotation, Wheel_FR.steerAngle, 0);

		// Casts along the collider's down axis up to suspension plus radius on the Default layer;
		// on a hit the mesh centre sits one radius above the contact, otherwise at full suspension
		// extension.
		if (Wheel_FL.enabled)
		{
			// Calculate the wheel Mesh position
			if (Physics.Raycast(Wheel_FL.transform.position, -Wheel_FL.transform.up, out wheelHit,
				Wheel_FL.suspensionDistance + Wheel_FL.radius, 1 << LayerMask.NameToLayer("Default")))
			{
				WheelModelFL.position = wheelHit.point + Wheel_FL.transform.up * Wheel_FL.radius;
			}
			else
			{
				WheelModelFL.position = Wheel_FL.transform.position - Wheel_FL.transform.up * Wheel_FL.suspensionDistance;
			}
		}
		else
		{
			// A disabled collider leaves its mesh 0.25 above the collider position.
			WheelModelFL.position = Wheel_FL.transform.position + Vector3.up * 0.25f;
		}

		if (Wheel_FR.enabled)
		{
			if (Physics.Raycast(Wheel_FR.transform.position, -Wheel_FR.transform.up, out wheelHit,
	            Wheel_FR.suspensionDistance + Wheel_FR.radius, 1 << LayerMask.NameToLayer("Default")) && Wheel_FR.enabled)
			{
				WheelModelFR.position = wheelHit.point + Wheel_FR.transform.up * Wheel_FR.radius;
			}
			else
			{
				WheelModelFR.position = Wheel_FR.transform.position - Wheel_FR.transform.up * Wheel_FR.suspensionDistance;
			}
		}
		else
		{
			WheelModelFR.position = Wheel_FR.transform.position + Vector3.up * 0.25f;
		}

		if (Wheel_RL.enabled)
		{
			if (Physics.Raycast(Wheel_RL.transform.position, -Wheel_RL.transform.up, out wheelHit,
	            Wheel_RL.suspensionDistance + Wheel_RL.radius, 1 << LayerMask.NameToLayer("Default")) && Wheel_RL.enabled)
			{
				WheelModelRL.position = wheelHit.point + Wheel_RL.transform.up * Wheel_RL.radius;
			}
			else
			{
				WheelModelRL.position = Wheel_RL.transform.position - Wheel_RL.transform.up * Wheel_RL.suspensionDistance;
			}
		}
		else
		{
			WheelModelRL.position = Wheel_RL.transform.position + Vector3.up * 0.25f;
		}

		if (Wheel_RR.enabled)
		{
			if (Physics.Raycast(Wheel_RR.transform.position, -Wheel_RR.transform.up, out wheelHit,
	            Wheel_RR.suspensionDistance + Wheel_RR.radius, 1 << LayerMask.NameToLayer("Default")) && Wheel_RR.enabled)
			{
				WheelModelRR.position = wheelHit.point + Wheel_RR.transform.up * Wheel_RR.radius;
			}
			else
			{
				WheelModelRR.position = Wheel_RR.transform.position - Wheel_RR.transform.up * Wheel_RR.suspensionDistance;
			}
		}
		else
		{
			WheelModelRR.position = Wheel_RR.transform.position + Vector3.up * 0.25f;
		}

		// Reversing gives a negative currentSpeed, so it falls into the idle branch below.
		if (currentSpeed > minSpeed)
		{
			// Switching to the throttle loop resets the gear, so pitch tracking starts from the
			// lowest gear on the next frame.
			if (engineSoundSource.clip != engineThrotle || engineSoundSource.isPlaying == false)
			{
				PrepareAudioSource(ref engineSoundSource, true);
				SoundManager.Instance.Play3DSound(engineThrotle, engineSoundSource);
				currentGear = 0;
			}

			else if (engineSoundSource.clip == engineThrotle)
			{
				int indexLastKeyframe = carSpecs.torqueCurve.keys.Length-1;
				// Splits the curve's last key time into maxGear equal bands. Example: last key at
				// 50 gives bands of 10, so speed 27 is gear 2; speeds past the top band stay in
				// gear 4.
				float velocityGearChange = carSpecs.torqueCurve[indexLastKeyframe].time / maxGear;
				int gear = (int)(currentSpeed / velocityGearChange);
				gear = (gear >= maxGear) ? maxGear-1 : gear;

				bool isChangingGear = false;
				if (currentGear != gear)
				{
					currentGear = gear;
					isChangingGear = true;
				}

				// Capping just below the last key keeps the band fraction from wrapping back to
				// zero beyond top speed.
				float speed = (currentSpeed > carSpecs.torqueCurve[indexLastKeyframe].time) ? 
					carSpecs.torqueCurve[indexLastKeyframe].time - 0.1f : currentSpeed;

				float cycleValue = speed % velocityGearChange;
				float speedForTongerGear = cycleValue / velocityGearChange;
				// A zero fraction, exactly on a band boundary, counts as the top of the band.
				speedForTongerGear = (speedForTongerGear > 0) ? speedForTongerGear : 1;

				if (allowChangeGear == false)
				{
					// Pitch follows overall speed. Example: speed 27 with a last key at 50 gives
					// 0.54, and pitch 0.7 * 0.46 + 1.5 * 0.54 = 1.132.
					speedForTongerGear = currentSpeed / (carSpecs.torqueCurve[indexLastKeyframe].time);
					speedForTongerGear = (speedForTongerGear > 1) ? 1 : speedForTongerGear;
				}

				// Linear blend from minPitch at fraction 0 to maxPitch at fraction 1.
				float pitch = minPitch * (1-speedForTongerGear) + maxPitch * speedForTongerGear;

				if (isChangingGear && allowChangeGear == true)
				{ 
					engineSoundSource.PlayOneShot(engineClutch);
					isChangingGear = false;
				}

				pitch = Mathf.Clamp(pitch, minPitch, maxPitch);
				engineSoundSource.pitch = pitch;
			}

		}

		else
		{
			// Lets the start-up clip finish before switching to the idle loop, and leaves an idle
			// clip that is already set alone.
			if (engineSoundSource.clip != engineIdle && (engineSoundSource.clip != turnOnEngine || !engineSoundSource.isPlaying))
			{
				PrepareAudioSource(ref engineSoundSource, true);
				SoundManager.Instance.Play3DSound(engineIdle, engineSoundSource);
			}
		}
	}

	/// <summary>
	/// Turns the vehicle toward a location.
	/// </summary>
	/// <param name="_turnTo">The location.</param>
	public override void Steer(Vector3 _turnTo)
	{
		// Flattening the target onto the car's up plane keeps slopes from adding to the steering
		// angle.
		_turnTo = BravoMaths.VectorProjectionOverPlane(_turnTo,cachedTransform.up);
		float wwSignedAngle = BravoMaths.GetSignedAngle(cachedTransform.up, cachedTransform.forward, _turnTo);
		// Only the wheels are limited to maxSteerAngle; the yaw torque below uses the unclamped
		// angle. Example: 45 degrees with max 30 turns the wheels 30 and adds 500 * 45 = 22500
		// spring torque, minus damping.
		float anAngle = Mathf.Clamp(wwSignedAngle, -carSpecs.maxSteerAngle, carSpecs.maxSteerAngle);

		steerModifier = 1f;

		Wheel_FR.steerAngle = (anAngle * steerModifier) ;
		Wheel_FL.steerAngle = (anAngle * steerModifier) ;

		// Spring-damper on yaw: torque grows with the angle to the target and is reduced in
		// proportion to the current angular velocity.
		cachedRigidbody.AddTorque(Vector3.up * carSpecs.fakeTurnSpring * wwSignedAngle - carSpecs.fakeTurnDamping * cachedRigidbody.angularVelocity);
		Debug.DrawLine(cachedTransform.position, cachedTransform.position + _turnTo, Color.red);
	}

	/// <summary>
	/// Change vehicle speed.
	/// </summary>
	/// <param name="accelerationMultiplier">The acceleration multiplier.</param>
	public override void Accelerate(float accelerationMultiplier)
	{
		// Example: torque 1000, multiplier 1, input 1 and a curve value of 0.8 give 800 per driven
		// wheel; with usingBackDrive it is 200.
		torqueModifier = carSpecs.torqueCurve.Evaluate(currentSpeed) * torqueFactor;

		if (usingBackDrive)
			torqueModifier *= 0.25f;

		// Clears the engine brake left by Stop so it does not act against the new motor torque.
		foreach (WheelCollider aWheel in wheelColliders) 
		{
			aWheel.brakeTorque = 0f;
		}

		if (carSpecs.WheelDrive == CarSpecs.WheelDriveType.Front || carSpecs.WheelDrive == CarSpecs.WheelDriveType.All)
		{
			Wheel_FR.motorTorque = carSpecs.torque * carSpecs.FrontTorqueMultiplier * accelerationMultiplier * torqueModifier;
			Wheel_FL.motorTorque = carSpecs.torque * carSpecs.FrontTorqueMultiplier * accelerationMultiplier * torqueModifier;
		}

		if (carSpecs.WheelDrive == CarSpecs.WheelDriveType.Rear || carSpecs.WheelDrive == CarSpecs.WheelDriveType.All)
		{
			Wheel_RL.motorTorque = carSpecs.torque * carSpecs.RearTorqueMultiplier * accelerationMultiplier * torqueModifier;
			Wheel_RR.motorTorque = carSpecs.torque * carSpecs.RearTorqueMultiplier * accelerationMultiplier * torqueModifier;
		}
	}

	/// <summary>
	/// Brakes every wheel: with default specs the front wheels get 150 and the rear 150 * 0.5 = 75.
	/// Steering is centred and the front meshes' yaw cleared to match.
	/// </summary>
	public override void Stop()
	{
		Wheel_FL.motorTorque = 0;
		Wheel_FL.steerAngle = 0;
		Wheel_FL.brakeTorque = carSpecs.engineBrake;
		Wheel_FR.motorTorque = 0;
		Wheel_FR.steerAngle = 0;
		Wheel_FR.brakeTorque = carSpecs.engineBrake;
		
		Wheel_RL.motorTorque = 0;
		Wheel_RL.steerAngle = 0;
		Wheel_RL.brakeTorque = carSpecs.engineBrake * carSpecs.rearBrakeMultiplier;
		Wheel_RR.motorTorque = 0;
		Wheel_RR.steerAngle = 0;
		Wheel_RR.brakeTorque = carSpecs.engineBrake * carSpecs.rearBrakeMultiplier;

		WheelModelFL.localEulerAngles = new Vector3(WheelModelFL.localEulerAngles.x, 0, WheelModelFL.localEulerAngles.z);
		WheelModelFR.localEulerAngles = new Vector3(WheelModelFR.localEulerAngles.x, 0, WheelModelFR.localEulerAngles.z);
	}

	/// <summary>
	/// Takes effect on the next Update: off runs OnRunningExit, on replays the start-up and ambient
	/// sounds.
	/// </summary>
	public void TurnEngine(bool _on)
	{
		if (_on)
		{
			ChangeState(State.Running);
		}
		else
		{
			ChangeState(State.None);
		}
	}

	/// <summary>
	/// Maps speed linearly onto pitch and lowers it by 0.5 per gear. Example: speed 10 in gear 0
	/// gives 9 * 0.8 / 19.3 + 0.7, about 1.07.
	/// </summary>
	private float VelocityPitch()
	{
		float velocityPitch = (Mathf.Abs(currentSpeed - minSpeed) * (maxPitch - minPitch)) / ((maxPitchAtVelocity) - minPitch) + minPitch - (currentGear * 0.5f);
		return velocityPitch;
	}

	/// <summary>
	/// Callers run this before each Play3DSound so pitch returns to 1 and looping and rolloff are
	/// set fresh, whatever an earlier clip left on the source.
	/// </summary>
	public void PrepareAudioSource(ref AudioSource _source, bool _loop)
	{
		_source.playOnAwake 	= false;
		_source.loop 			= _loop;
		_source.pitch 			= 1.0f;
		_source.rolloffMode 	= AudioRolloffMode.Linear;
		_source.minDistance 	= soundRollOffMinDistance;
		_source.maxDistance 	= soundRollOffMaxDistance;
	}

	/// <summary>
	/// Coroutine for StartCoroutine: multiplies carSpecs.torque once, so Accelerate sees the boost,
	/// and writes originalTorqueValue back after turboDuration seconds. A call made during a boost
	/// does not multiply again but still restores the torque when its own wait ends.
	/// </summary>
	public IEnumerator TurboBoost()
	{
		if (turboIsEnabled == false)
		{
			carSpecs.torque = carSpecs.torque * carSpecs.turboMultiplier;
			turboIsEnabled = true;
			if (engineTurbo != null)
			{
				AudioSource turboSource = audioSourcePool.getAudioSource();
				PrepareAudioSource(ref turboSource, false);
				SoundManager.Instance.Play3DSound(engineTurbo,turboSource);
			}
		}
		
		yield return new WaitForSeconds(carSpecs.turboDuration);
		
		carSpecs.torque = originalTorqueValue;
		turboIsEnabled = false;
	}

	public void ResetAt(Vector3 _position, Quaternion _orientation)
	{
		// Velocities are cleared and the body is kinematic while its transform is set, so it
		// restarts at rest at the new pose; Stop then leaves all wheels braking.
		rigidbody.velocity = Vector3.zero;
		rigidbody.angularVelocity = Vector3.zero;
		cachedRigidbody.isKinematic = true;
		transform.position = _position;
		transform.rotation = _orientation;
		cachedRigidbody.isKinematic = false;
		Stop();
	}

	protected void resetCenterOfMass()
	{
		// Reset center of mass after load configured vehicle specification.
		cachedRigidbody.centerOfMass = COG.localPosition;
	}

	public float GetCurrentSpeed()
	{
		return currentSpeed;
	}

	/// <summary>
	/// Serializable tuning values edited on the component; TurboBoost changes torque at runtime.
	/// </summary>
	[System.Serializable]
	public class CarSpecs 
	{
		public enum WheelDriveType
		{
			Front,
			Rear,
			All
		}


		/// <summary>
		/// The torque needed by the car.
		/// </summary>
		public float torque = 1000;

		/// <summary>
		/// The torque multiplier applied on the front wheels.
		/// </summary>
		public float FrontTorqueMultiplier = 1;

		/// <summary>
		/// The torque multiplier applied on the rear wheels.
		/// </summary>
		public float RearTorqueMultiplier = 1;

		/// <summary>
		/// The curve representing the torque od the motor / speed
		/// </summary>
		public AnimationCurve torqueCurve;

		/// <summary>
		/// Which wheels does the car drive.
		/// </summary>
		public WheelDriveType WheelDrive;

		/// <summary>
		/// The turbo force multiplier.
		/// </summary>
		public float turboMultiplier = 2f;

		/// <summary>
		/// The turbo boost duration in seconds.
		/// </summary>
		public float turboDuration = 2f;

		/// <summary>
		/// The maximum angle that the wheels can turn.
		/// </summary>
		public float maxSteerAngle = 30f;

		/// <summary>
		/// A multiplier that is applied to the max angle to steer the car.
		/// </summary>
		public float maxSteerAnlgleMultiplier = 0.75f;

		/// <summary>
		/// The speed at which the steer angle will be max angle.
		/// </summary>
		public float speedToMaxAngleMultiplier = 30f;

		/// <summary>
		/// The max brake force.
		/// </summary>
		public float brakeForce = 300f;
		
		/// <summary>
		/// The brake force multiplier on rear wheels.
		/// </summary>
		public float rearBrakeMultiplier = 0.5f;

		/// <summary>
		/// The engine braking force.
		/// </summary>
		public float engineBrake = 150f;

		/// <summary>
		/// The force used to reduce drifting
		/// </summary>
		public float fakeTurnSpring = 500f;

		/// <summary>
		/// The force used to damp the fake turn spring.
		/// </summary>
		public float fakeTurnDamping = 1000f;

		/// <summary>
		/// The coefficient used to make the car more decelerate at hight speed.
		/// </summary>
		public float dragCoefficent = 100;

		public float backDriveAcceleration = -0.6f;

		/// <summary>
		/// FixedUpdate scales this by height above ground while airborne and applies it along world
		/// up, so the negative default pushes the car down.
		/// </summary>
		public float forceOnJumps = -100;

		public float accelerometerImpulseModifier = 2500f;

		public float crashedDrag = 1;
	}
}
