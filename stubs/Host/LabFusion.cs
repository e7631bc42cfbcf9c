// Stand-in for LabFusion, the multiplayer mod (outside code, not served by a registry): one lobby
// in memory, whose hits the host raises through LocalHealth.OnAttackedByPlayer.
using System;
using System.Collections.Generic;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Combat;
using LabFusion.Data;
using MelonLoader;
using UnityEngine;

[assembly: MelonInfo(typeof(LabFusion.FusionMod), "LabFusion", "1.0.0", "Lakatrazz")]

namespace LabFusion
{
    /// <summary>
    /// The body is empty here, so loading it only registers it under its MelonInfo name, while
    /// LabFusion's real FusionMod sets up its networking when initialized.
    /// </summary>
    public class FusionMod : MelonMod
    {
    }
}

namespace LabFusion.Data
{
    public class RigRefs
    {
        public RigManager RigManager;
        public Transform Head;
    }

    public static class RigData
    {
        public static RigRefs Refs = new();
    }
}

namespace LabFusion.Entities
{
    using LabFusion.Player;

    public class NetworkEntity
    {
        public bool IsOwner;
    }

    public class NetworkPlayer
    {
        public PlayerID PlayerID;
        public NetworkEntity NetworkEntity = new();
        public RigRefs RigRefs = new();

        public bool HasRig => RigRefs.RigManager != null;
    }

    public static class NetworkPlayerManager
    {
        public static readonly List<NetworkPlayer> Players = new();

        public static bool TryGetPlayer(byte smallId, out NetworkPlayer player) => (player = Players.Find(p => (byte)p.PlayerID == smallId)) != null;
    }
}

namespace LabFusion.Network
{
    public static class NetworkInfo
    {
        public static bool HasServer;
    }
}

namespace LabFusion.Player
{
    public class PlayerID
    {
        public byte SmallID;

        public static explicit operator byte(PlayerID id) => id.SmallID;
    }

    public static class LocalHealth
    {
        public static Action<Attack, PlayerDamageReceiver.BodyPart, PlayerID> OnAttackedByPlayer;
    }

    public static class LocalPlayer
    {
        // What the hands hold stays behind.
        public static void TeleportToPosition(Vector3 position, Vector3 forward)
        {
            RigManager rig = RigData.Refs.RigManager;
            if (rig?.physicsRig == null)
            {
                return;
            }

            PhysicsRig body = rig.physicsRig;
            Vector3 offset = position - body.feet.transform.position;
            body.feet.transform.position = position;
            body.leftHand.rb.position += offset;
            body.rightHand.rb.position += offset;
            rig.transform.forward = forward;
        }
    }
}
