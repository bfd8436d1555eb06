// A plain stand-in for the game's player rig, in the SLZ namespaces that the Fling mod names; the
// game cannot be had here. Ragdolling only leaves a state that the host reads and prints.
using UnityEngine;

namespace SLZ.Interaction
{
    public class PhysicsRig : MonoBehaviour
    {
        public Vector3 wholeBodyVelocity;
        public bool _legsKinematic;
        public GameObject feet = new GameObject(new SLZ.VRMK.PhysGrounder());
        public PhysTorso torso = new PhysTorso();
        public Hand leftHand = new Hand();
        public Hand rightHand = new Hand();

        /// <summary>Whether the rig is ragdolled; for the host to read.</summary>
        public bool ragdolled;

        /// <summary>Ragdolls the body; the hands go limp.</summary>
        public void RagdollRig()
        {
            ragdolled = true;
            leftHand.physHand.forceMultiplier = rightHand.physHand.forceMultiplier = 0.1f;
        }

        public void UnRagdollRig()
        {
            ragdolled = false;
            leftHand.physHand.forceMultiplier = rightHand.physHand.forceMultiplier = 1f;
        }
    }

    public class PhysTorso
    {
        public Rigidbody rbChest = new Rigidbody();
    }

    public class Hand : MonoBehaviour
    {
        public PhysHand physHand = new PhysHand();
    }

    public class PhysHand : MonoBehaviour
    {
        public float forceMultiplier = 1f;
    }

    public class RigManager : MonoBehaviour
    {
        public Avatar avatar = new Avatar();
        public SLZ.Vehicle.Seat activeSeat;
        public Health health = new Health();
    }

    public class Avatar : MonoBehaviour
    {
        public float _height = 1.8f;
        public float _massTotal = 80f;
    }

    public class Health : MonoBehaviour
    {
        public float currentHealth = 100f;

        public void TAKEDAMAGE(float damage) => currentHealth -= damage;
    }
}

namespace SLZ.VRMK
{
    public class PhysGrounder : MonoBehaviour
    {
    }
}

namespace SLZ.Vehicle
{
    public class Seat : MonoBehaviour
    {
        /// <summary>NONE is this stand-in's own starting state.</summary>
        public enum SeatState
        {
            NONE,
            OCCUPIED,
        }

        public SeatState seatState;
    }
}
