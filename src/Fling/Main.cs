/*
 * Watches the player's whole-body speed each frame and ragdolls or hurts the player when it jumps
 * sharply between frames. OnInitializeMelon hooks level loads and builds the menu through
 * Preferences. OnUpdate reads Preferences' static flags and Main's tuning statics every frame.
 * Each pass ends an expired ragdoll, may skip detection near the ground, compares this frame's
 * speed with the last, and stores the current velocity for the next frame.
 */
using MelonLoader;
using BoneLib;
using UnityEngine;
using SLZ.Interaction;

[assembly: MelonInfo(typeof(Fling.Main), Fling.BuildInfo.Name, Fling.BuildInfo.Version, Fling.BuildInfo.Author)]

namespace Fling
{
    public class Main : MelonMod
    {
        /// <summary>
        /// Stays false until the first level has initialised, so OnUpdate does nothing before then;
        /// it is set true and left true.
        /// </summary>
        private bool SceneLoaded = false;

        /// <summary>
        /// These defaults are replaced by the preference values when Preferences.BonemenuCreator
        /// runs.
        /// </summary>
        public static float SpeedThreshold = 3f;
        public static float MassMultiplier = 1f;
        public static float RagdollTime = 5f;
        public static float ImmunityTime = 2f;
        public static float DamageMultiplier = 5f;
        public static float DamageThreshold = 20f;

        private bool RagdollState = false;
        /// <summary>
        /// Only magnitudes of these are compared, so turning at a constant speed never triggers a
        /// fling.
        /// </summary>
        private Vector3 PreviousVelocity;
        private Vector3 CurrentVelocity;
        private Vector3 VehicleVelocity;
        private bool SeatedFling;
        /// <summary>
        /// StartTime marks the last ragdoll, and EndTime the last un-ragdoll; immunity is counted
        /// from EndTime.
        /// </summary>
        private float StartTime;
        private float EndTime;

        public static float ForceMultiplier = 1;

        public static float DynRagTime;

        public override void OnInitializeMelon()
        {
            Hooking.OnLevelInitialized += delegate
            {
                OnSceneAwake();
            };
            Preferences.BonemenuCreator();
        }
        public void OnSceneAwake()
        {
            SceneLoaded = true;
        }
        public override void OnUpdate()
        {
            if (!Preferences.IsEnabled || !SceneLoaded) return;

            CurrentVelocity = Player.physicsRig.wholeBodyVelocity;

            // The ragdoll lasts DynRagTime when dynamic timing is on, else RagdollTime, measured
            // from StartTime.
            if (Time.time - StartTime >= (Preferences.SpeedEffectsRagdoll ? DynRagTime : RagdollTime) && RagdollState && Preferences.IsRagdollEnabled)
            {
                RagdollState = false;
                Player.physicsRig.UnRagdollRig();
                EndTime = Time.time;
            }

            // Casts a ray straight down from the feet for a third of the avatar's height; a hit
            // counts as grounded, and detection is skipped this frame.
            if (Preferences.AirborneOnly && Physics.Raycast(Player.physicsRig.feet.GetComponent<SLZ.VRMK.PhysGrounder>().transform.position, new Vector3(0, -1, 0), out _, (Player.rigManager.avatar._height / 3)))
            {
                PreviousVelocity = CurrentVelocity;
                return;
            }

            // Example with mass scaling off: threshold 3, speeds 2 then 6 give a change of 4,
            // which triggers if ImmunityTime has passed since the last un-ragdoll.
            if(Mathf.Abs(CurrentVelocity.magnitude - PreviousVelocity.magnitude) >= SpeedThreshold * (Preferences.AvatarMass ? (MassMultiplier * Player.rigManager.avatar._massTotal / 81.48) : 1) && Time.time - EndTime >= ImmunityTime)
            {
                if (Preferences.IsRagdollEnabled)
                {
                    SeatedFling = Preferences.IsVehicleEnabled && Player.rigManager.activeSeat;
                    if (Preferences.IsVehicleEnabled)
                    {
                        if (Player.rigManager.activeSeat)
                        {
                            VehicleVelocity = PreviousVelocity;
                            Player.rigManager.activeSeat.seatState = SLZ.Vehicle.Seat.SeatState.OCCUPIED;
                        }
                    }
                    if (Preferences.SpeedEffectsRagdoll)
                    {
                        // The excess change is multiplied by 4 and clamped to 0..2×RagdollTime: a
                        // change of 4 over threshold 3 gives 4 s, under the default cap of 10.
                        DynRagTime = Mathf.Clamp((Mathf.Abs(CurrentVelocity.magnitude - PreviousVelocity.magnitude) - (SpeedThreshold * (Preferences.AvatarMass ? (MassMultiplier * Player.rigManager.avatar._massTotal / 82) : 1))) * 4, 0, 2 * RagdollTime);
                    }

                    Ragdoll();
                    StartTime = Time.time;
                }
                // Damage is the scaled change beyond the threshold: a change of 6 × multiplier 5 =
                // 30, minus 20, deals 10.
                if (Preferences.IsDamageEnabled && Mathf.Abs((CurrentVelocity.magnitude - PreviousVelocity.magnitude) * DamageMultiplier) > DamageThreshold)
                {
                    Player.rigManager.health.TAKEDAMAGE(Mathf.Abs((CurrentVelocity.magnitude - PreviousVelocity.magnitude) * DamageMultiplier) - DamageThreshold);
                }
            }
            // Between 0.5 s and 1 s after a fling, the player is ragdolled again if the legs are
            // not kinematic. This is also where the vehicle velocity of a fling from a seat gets
            // applied.
            if (Time.time - StartTime >= 0.5 && Time.time - StartTime <= 1 && !Player.physicsRig._legsKinematic && Preferences.IsVehicleEnabled)
            {
                Ragdoll();
                if (Preferences.CarryVehicleForces && SeatedFling)
                {
                    // Runs on every frame of the window and replaces chest velocity with a third
                    // of the pre-fling velocity, e.g. 15 m/s becomes 5 m/s at multiplier 1.
                    Player.physicsRig.torso.rbChest.velocity = VehicleVelocity * ForceMultiplier / 3;
                }
            }

            // Must stay last; the airborne early return does the same, so each comparison spans
            // one frame.
            PreviousVelocity = CurrentVelocity;
        }
        public void Ragdoll()
        {
            RagdollState = true;
            Player.physicsRig.RagdollRig();
            if (Preferences.KeepArmControl)
            {
                // Set after RagdollRig, so these values are the ones left in place while
                // ragdolled.
                Player.physicsRig.leftHand.physHand.forceMultiplier = 1;
                Player.physicsRig.rightHand.physHand.forceMultiplier = 1;
            }
        }
    }
}
