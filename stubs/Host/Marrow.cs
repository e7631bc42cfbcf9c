// Stand-in for the game's Marrow rig types (a host, not rebuilt): plain holders, and Spawn, which
// builds a player's rig as the game does.
using UnityEngine;

namespace Il2CppSLZ.Marrow
{
    public class RigManager : Component
    {
        public PhysicsRig physicsRig;

        public static RigManager Spawn(Vector3 feet, Vector3 facing)
        {
            RigManager rig = new GameObject().AddComponent<RigManager>();
            rig.transform.forward = facing;
            Vector3 chest = feet + new Vector3(0, 1, 0);
            rig.physicsRig = new PhysicsRig { feet = new GameObject(), leftHand = new Hand(chest), rightHand = new Hand(chest) };
            rig.physicsRig.feet.transform.position = feet;
            return rig;
        }
    }

    public class PhysicsRig
    {
        public Hand leftHand, rightHand;
        public GameObject feet;
    }

    /// <summary>
    /// Hand is a plain class here, while in the game it is a MonoBehaviour on the rig's hand
    /// object.
    /// </summary>
    public class Hand
    {
        public Rigidbody rb = new GameObject().AddComponent<Rigidbody>();
        public HandReciever AttachedReceiver;

        public Hand(Vector3 position) => rb.position = position;

        public bool HasAttachedObject() => AttachedReceiver != null;
    }

    public class HandReciever : Component
    {
    }

    public static class PlayerDamageReceiver
    {
        public enum BodyPart { Chest }
    }
}

namespace Il2CppSLZ.Marrow.Combat
{
    public class Attack
    {
    }
}
