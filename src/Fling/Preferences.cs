/*
 * Persists the mod's settings in a MelonPreferences category and exposes them on a BoneMenu page.
 * BonemenuCreator must run before any handler here: it creates each entry and copies its value
 * into a static property here or a tuning static on Main. It then builds sub-panels whose elements
 * start from those cached values. Each menu change goes through a handler that updates the cached
 * value, writes the entry and saves the category file. As a result, Main's per-frame reads use
 * plain statics rather than preference entries.
 */
using BoneLib.BoneMenu.Elements;
using MelonLoader;

namespace Fling
{
    public class Preferences : MelonMod
    {
        /// <summary>
        /// Set by BonemenuCreator; every handler saves this whole category after changing one
        /// entry.
        /// </summary>
        public static MelonPreferences_Category MelonPrefCategory { get; private set; }

        /// <summary>
        /// Each bool entry is paired with a cached copy that Main reads every frame; the two are
        /// kept in step only by BonemenuCreator and the OnSet handlers.
        /// </summary>
        public static MelonPreferences_Entry<bool> MelonPrefEnabled { get; private set; }
        public static bool IsEnabled { get; private set; }

        public static MelonPreferences_Entry<bool> MelonPrefAirborneOnly { get; private set; }
        public static bool AirborneOnly { get; private set; }

        /// <summary>
        /// Float entries have no cached property here; their values live in Main's public statics,
        /// such as Main.SpeedThreshold.
        /// </summary>
        public static MelonPreferences_Entry<float> MelonPrefSpeedThreshold { get; private set; }

        public static MelonPreferences_Entry<bool> MelonPrefAvatarMass { get; private set; }
        public static bool AvatarMass { get; private set; }
        /// <summary>
        /// When AvatarMass is on, this scales the fling threshold together with the avatar's total
        /// mass.
        /// </summary>
        public static MelonPreferences_Entry<float> MelonPrefMassMultiplier { get; private set; }

        public static MelonPreferences_Entry<bool> MelonPrefRagdollEnabled { get; private set; }
        public static bool IsRagdollEnabled { get; private set; }

        public static MelonPreferences_Entry<bool> MelonPrefSpeedEffects { get; private set; }
        public static bool SpeedEffectsRagdoll { get; private set; }

        /// <summary>
        /// The base ragdoll duration, and also half of the cap on the dynamic duration that Main
        /// computes.
        /// </summary>
        public static MelonPreferences_Entry<float> MelonPrefRagdollTime { get; private set; }

        /// <summary>
        /// Seconds after an un-ragdoll during which Main detects no new fling.
        /// </summary>
        public static MelonPreferences_Entry<float> MelonPrefImmunityTime { get; private set; }

        public static MelonPreferences_Entry<bool> MelonPrefArmControl { get; private set; }
        public static bool KeepArmControl { get; private set; }

        public static MelonPreferences_Entry<bool> MelonPrefDamageEnabled { get; private set; }
        public static bool IsDamageEnabled { get; private set; }

        /// <summary>
        /// Damage is dealt only for the part of the scaled speed change above this value.
        /// </summary>
        public static MelonPreferences_Entry<float> MelonPrefDamageThreshold { get; private set; }

        public static MelonPreferences_Entry<float> MelonPrefDamageMultiplier { get; private set; }

        public static MelonPreferences_Entry<bool> MelonPrefVehicleEnabled { get; private set; }
        public static bool IsVehicleEnabled { get; private set; }

        public static MelonPreferences_Entry<bool> MelonPrefVehicleForces { get; private set; }
        public static bool CarryVehicleForces { get; private set; }

        /// <summary>
        /// Main divides this by 3 when applying the carried velocity to the chest.
        /// </summary>
        public static MelonPreferences_Entry<float> MelonPrefForceMultiplier { get; private set; }

        public static void BonemenuCreator()
        {
            MelonPrefCategory = MelonPreferences.CreateCategory("Fling");

            // The mod starts disabled on first run, so OnUpdate returns at once until the toggle
            // is turned on.
            MelonPrefEnabled = MelonPrefCategory.CreateEntry("Mod Enabled", false);
            IsEnabled = MelonPrefEnabled.Value;

            MelonPrefAirborneOnly = MelonPrefCategory.CreateEntry("Airborne Only", false);
            AirborneOnly = MelonPrefAirborneOnly.Value;

            // Float entries default to Main's field initialisers; reading Value back then replaces
            // those statics with the entry's current value.
            MelonPrefSpeedThreshold = MelonPrefCategory.CreateEntry("Speed Threshold", Main.SpeedThreshold);
            Main.SpeedThreshold = MelonPrefSpeedThreshold.Value;

            MelonPrefAvatarMass = MelonPrefCategory.CreateEntry("Avatar Mass Effects Fling", false);
            AvatarMass = MelonPrefAvatarMass.Value;
            MelonPrefMassMultiplier = MelonPrefCategory.CreateEntry("Avatar Mass Multiplyer", Main.MassMultiplier);
            Main.MassMultiplier = MelonPrefMassMultiplier.Value;

            // Ragdoll and dynamic timing default to on; every other toggle defaults to off.
            MelonPrefRagdollEnabled = MelonPrefCategory.CreateEntry("Ragdoll Enabled", true);
            IsRagdollEnabled = MelonPrefRagdollEnabled.Value;

            MelonPrefSpeedEffects = MelonPrefCategory.CreateEntry("Dynamic Ragdoll Time", true);
            SpeedEffectsRagdoll = MelonPrefSpeedEffects.Value;
            MelonPrefRagdollTime = MelonPrefCategory.CreateEntry("Ragdoll Time", Main.RagdollTime);
            Main.RagdollTime = MelonPrefRagdollTime.Value;
            MelonPrefImmunityTime = MelonPrefCategory.CreateEntry("Immunity Time", Main.ImmunityTime);
            Main.ImmunityTime = MelonPrefImmunityTime.Value;
            MelonPrefArmControl = MelonPrefCategory.CreateEntry("Keep Arm Control", false);
            KeepArmControl = MelonPrefArmControl.Value;

            MelonPrefDamageEnabled = MelonPrefCategory.CreateEntry("Damage Enabled", false);
            IsDamageEnabled = MelonPrefDamageEnabled.Value;
            MelonPrefDamageThreshold = MelonPrefCategory.CreateEntry("Damage Threshold", Main.DamageThreshold);
            Main.DamageThreshold = MelonPrefDamageThreshold.Value;
            MelonPrefDamageMultiplier = MelonPrefCategory.CreateEntry("Damage Multiplier", Main.DamageMultiplier);
            Main.DamageMultiplier = MelonPrefDamageMultiplier.Value;

            MelonPrefVehicleEnabled = MelonPrefCategory.CreateEntry("Vehicle Enabled", false);
            IsVehicleEnabled = MelonPrefVehicleEnabled.Value;
            MelonPrefVehicleForces = MelonPrefCategory.CreateEntry("Carry Vehicle Forces", false);
            CarryVehicleForces = MelonPrefVehicleForces.Value;
            MelonPrefForceMultiplier = MelonPrefCategory.CreateEntry("Vehicle Force Multiplier", Main.ForceMultiplier);
            Main.ForceMultiplier = MelonPrefForceMultiplier.Value;

            // The menu is built after all entries are read, so each element's start value matches
            // the loaded setting.
            var page = BoneLib.BoneMenu.MenuManager.CreateCategory("Fling", "#6279b8");
            page.CreateBoolElement("Mod Toggle", "#6279b8", IsEnabled, OnSetEnabled);

            SubPanelElement FlingOptions = page.CreateSubPanel("Trigger", "#8ea4d2");
            FlingOptions.CreateBoolElement("Airborne Only", "#49516f", AirborneOnly, OnSetAirborneOnly);
            // Float elements step by 1 within 1..100, so the menu cannot set a value below 1 even
            // if the file holds one.
            FlingOptions.CreateFloatElement("Speed Threshold", "#49516f", Main.SpeedThreshold, 1, 1, 100, (float st) =>
            {
                // These are the same three steps as the bool handlers: update the static Main
                // reads, store the entry, save the file.
                Main.SpeedThreshold = st;
                MelonPrefSpeedThreshold.Value = st;
                MelonPrefCategory.SaveToFile();
            });
            FlingOptions.CreateBoolElement("Mass Effects Fling", "#49516f", AvatarMass, OnSetAvatarMass);
            FlingOptions.CreateFloatElement("Mass Multiplier", "#49516f", Main.MassMultiplier, 1, 1, 100, (float mm) =>
            {
                Main.MassMultiplier = mm;
                MelonPrefMassMultiplier.Value = mm;
                MelonPrefCategory.SaveToFile();
            });

            SubPanelElement RagdollOptions = page.CreateSubPanel("Ragdoll", "#8ea4d2");
            RagdollOptions.CreateBoolElement("Ragdoll Toggle", "#49516f", IsRagdollEnabled, OnSetRagdollEnabled);
            RagdollOptions.CreateBoolElement("Dynamic Ragdoll Time", "#49516f", SpeedEffectsRagdoll, OnSetSpeedEffects);
            // Used as-is when Dynamic Ragdoll Time is off; otherwise it only sets the cap on the
            // computed duration.
            RagdollOptions.CreateFloatElement("Manual Ragdoll Time", "#49516f", Main.RagdollTime, 1, 1, 100, (float rt) =>
            {
                Main.RagdollTime = rt;
                MelonPrefRagdollTime.Value = rt;
                MelonPrefCategory.SaveToFile();
            });
            // A higher value gives a longer window after each un-ragdoll before another fling can
            // register.
            RagdollOptions.CreateFloatElement("Immunity Time", "#49516f", Main.ImmunityTime, 1, 1, 100, (float it) =>
            {
                Main.ImmunityTime = it;
                MelonPrefImmunityTime.Value = it;
                MelonPrefCategory.SaveToFile();
            });
            RagdollOptions.CreateBoolElement("Keep Arm Control", "#49516f", KeepArmControl, OnSetArmControl);

            SubPanelElement DamageOptions = page.CreateSubPanel("Damage", "#8ea4d2");
            DamageOptions.CreateBoolElement("Damage Toggle", "#49516f", IsDamageEnabled, OnSetDamageEnabled);
            // Multiplies the raw speed change before the threshold is subtracted, so it affects
            // both whether damage happens and how much.
            DamageOptions.CreateFloatElement("Damage Multiplier", "#49516f", Main.DamageMultiplier, 1, 1, 100, (float dm) =>
            {
                Main.DamageMultiplier = dm;
                MelonPrefDamageMultiplier.Value = dm;
                MelonPrefCategory.SaveToFile();
            });
            DamageOptions.CreateFloatElement("Damage Threshold", "#49516f", Main.DamageThreshold, 1, 1, 100, (float dt) =>
            {
                Main.DamageThreshold = dt;
                MelonPrefDamageThreshold.Value = dt;
                MelonPrefCategory.SaveToFile();
            });

            SubPanelElement VehicleOptions = page.CreateSubPanel("Vehicle", "#8ea4d2");
            VehicleOptions.CreateBoolElement("Vehicle Toggle", "#49516f", IsVehicleEnabled, OnSetVehicleEnabled);
            // Carry Forces matters only while Vehicle Toggle is on and the fling began in a seat.
            VehicleOptions.CreateBoolElement("Carry Forces", "#49516f", CarryVehicleForces, OnSetVehicleForces);
            // The chosen value is divided by 3 in Main, so the default of 1 carries a third of the
            // vehicle's velocity.
            VehicleOptions.CreateFloatElement("Force Multiplier", "#49516f", Main.ForceMultiplier, 1, 1, 100, (float fm) =>
            {
                Main.ForceMultiplier = fm;
                MelonPrefForceMultiplier.Value = fm;
                MelonPrefCategory.SaveToFile();
            });
        }
        /// <summary>
        /// Takes effect on the next frame, because OnUpdate checks IsEnabled before anything else.
        /// </summary>
        public static void OnSetEnabled(bool value)
        {
            IsEnabled = value;
            MelonPrefEnabled.Value = value;
            MelonPrefCategory.SaveToFile();
        }
        /// <summary>
        /// When true, Main skips fling detection while its downward ray finds ground.
        /// </summary>
        public static void OnSetAirborneOnly(bool value)
        {
            AirborneOnly = value;
            MelonPrefAirborneOnly.Value = value;
            MelonPrefCategory.SaveToFile();
        }
        /// <summary>
        /// Switches Main's threshold from the plain value to one scaled by mass and MassMultiplier.
        /// </summary>
        public static void OnSetAvatarMass(bool value)
        {
            AvatarMass = value;
            MelonPrefAvatarMass.Value = value;
            MelonPrefCategory.SaveToFile();
        }
        /// <summary>
        /// Turning this off also stops Main from un-ragdolling an active ragdoll, since that step
        /// checks this flag too.
        /// </summary>
        public static void OnSetRagdollEnabled(bool value)
        {
            IsRagdollEnabled = value;
            MelonPrefRagdollEnabled.Value = value;
            MelonPrefCategory.SaveToFile();
        }
        /// <summary>
        /// Chooses whether Main keeps the ragdoll for DynRagTime or for RagdollTime.
        /// </summary>
        public static void OnSetSpeedEffects(bool value)
        {
            SpeedEffectsRagdoll = value;
            MelonPrefSpeedEffects.Value = value;
            MelonPrefCategory.SaveToFile();
        }
        /// <summary>
        /// Read only inside Main.Ragdoll, so a change applies from the next ragdoll on.
        /// </summary>
        public static void OnSetArmControl(bool value)
        {
            KeepArmControl = value;
            MelonPrefArmControl.Value = value;
            MelonPrefCategory.SaveToFile();
        }
        /// <summary>
        /// Damage is checked in the same fling branch as ragdolling but regardless of the ragdoll
        /// toggle.
        /// </summary>
        public static void OnSetDamageEnabled(bool value)
        {
            IsDamageEnabled = value;
            MelonPrefDamageEnabled.Value = value;
            MelonPrefCategory.SaveToFile();
        }
        /// <summary>
        /// Also gates Main's repeat ragdoll in the window from 0.5 s to 1 s after a fling.
        /// </summary>
        public static void OnSetVehicleEnabled(bool value)
        {
            IsVehicleEnabled = value;
            MelonPrefVehicleEnabled.Value = value;
            MelonPrefCategory.SaveToFile();
        }
        /// <summary>
        /// Consulted only for flings that began while seated with Vehicle Toggle on.
        /// </summary>
        public static void OnSetVehicleForces(bool value)
        {
            CarryVehicleForces = value;
            MelonPrefVehicleForces.Value = value;
            MelonPrefCategory.SaveToFile();
        }
    }
}
