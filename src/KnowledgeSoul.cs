/*
 * When the LabFusion mod is present, hooks the local player's attacked-by-player event so that
 * each accepted hit teleports the local player to a point behind the attacker. Three preference
 * entries (enable flag, distance, cooldown) are created at startup. Both a BoneMenu page and the
 * damage handler read and write those same static entries. The handler filters hits by session,
 * cooldown and attacker validity. It then computes the target from the attacker's feet and
 * horizontal facing and teleports. Any object held in either hand is moved by the same distance
 * the hand moved.
 */
using System;
using System.Collections.Generic;
using BoneLib.BoneMenu;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Combat;
using LabFusion.Data;
using LabFusion.Entities;
using LabFusion.Network;
using LabFusion.Player;
using MelonLoader;
using UnityEngine;

[assembly: MelonInfo(typeof(BehindYou.BehindYouMod), "BehindYou", "1.0.0", "BehindYou")]

namespace BehindYou
{
    public class BehindYouMod : MelonMod
    {
        internal static MelonPreferences_Category Category;
        internal static MelonPreferences_Entry<bool> Enabled;
        internal static MelonPreferences_Entry<float> DistanceBehind;
        internal static MelonPreferences_Entry<float> CooldownSeconds;
        internal static bool MenuBuilt;
        private static bool _noBoneLib;

        public override void OnInitializeMelon()
        {
            Category = MelonPreferences.CreateCategory("BehindYou");
            Enabled = Category.CreateEntry("Enabled", true, "Teleport behind your attacker when hit");
            DistanceBehind = Category.CreateEntry("DistanceBehind", 1.25f, "Meters behind the attacker to appear");
            CooldownSeconds = Category.CreateEntry("CooldownSeconds", 0.75f, "Min seconds between teleports");

            // The Fusion hook is only attempted here at initialization, so if LabFusion is absent
            // now, nothing subscribes to damage events later.
            if (FindMelon("LabFusion", "Lakatrazz") != null)
            {
                HookFusion();
            }
            else
            {
                LoggerInstance.Msg("LabFusion not found. BehindYou is idle until you join a Fusion lobby with it installed.");
            }

            MelonEvents.OnSceneWasLoaded.Subscribe(OnSceneLoaded);
        }

        private static void OnSceneLoaded(int buildIndex, string sceneName)
        {
            // Once the page exists, or BoneMenu has thrown once, later scene loads skip the
            // attempt entirely.
            if (MenuBuilt || _noBoneLib)
            {
                return;
            }

            try
            {
                // A false result means the BoneMenu root is not ready yet, so the attempt repeats
                // on the next scene load.
                if (BoneMenuSetup.TryBuildMenu())
                {
                    MenuBuilt = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception disables further attempts for the session; the preferences still
                // work through the config file.
                _noBoneLib = true;
                MelonLogger.Warning("BoneMenu unavailable, using config file only: " + ex.GetType().Name);
            }
        }

        private static void HookFusion()
        {
            FusionCounterStep.Initialize();
        }
    }

    internal static class BoneMenuSetup
    {
        public static bool TryBuildMenu()
        {
            // Returns false rather than throwing so the caller can retry once the root page
            // exists.
            if (Page.Root == null)
            {
                return false;
            }

            Page page = Page.Root.CreatePage("BehindYou", Color.red, 0, true);
            page.CreateBool("Enabled", Color.white, BehindYouMod.Enabled.Value, v => BehindYouMod.Enabled.Value = v);
            // The callbacks write straight into the preference entries, so a change takes effect
            // on the next hit. Distance steps by 0.25 between 0.5 and 3, and cooldown between 0
            // and 2.
            page.CreateFloat("Distance Behind (m)", Color.white, BehindYouMod.DistanceBehind.Value, 0.25f, 0.5f, 3f, v => BehindYouMod.DistanceBehind.Value = v);
            page.CreateFloat("Cooldown (s)", Color.white, BehindYouMod.CooldownSeconds.Value, 0.25f, 0f, 2f, v => BehindYouMod.CooldownSeconds.Value = v);

            MelonLogger.Msg("[BehindYou] BoneMenu page created.");
            return true;
        }
    }

    internal static class FusionCounterStep
    {
        /// <summary>
        /// Starting at float.MinValue makes the first cooldown check pass, since Time.time minus it
        /// is huge.
        /// </summary>
        private static float _lastTeleportTime = float.MinValue;

        public static void Initialize()
        {
            LocalHealth.OnAttackedByPlayer += OnAttackedByPlayer;
            MelonLogger.Msg("[BehindYou] Hooked Fusion damage events. You will now teleport behind anyone who hits you.");
        }

        private static void OnAttackedByPlayer(Attack attack, PlayerDamageReceiver.BodyPart bodyPart, PlayerID attackerId)
        {
            if (!BehindYouMod.Enabled.Value || !NetworkInfo.HasServer)
            {
                return;
            }

            // Example: cooldown 0.75, last teleport at 10.0, hit at 10.5 gives 0.5 < 0.75, so the
            // hit is ignored.
            if (Time.time - _lastTeleportTime < BehindYouMod.CooldownSeconds.Value)
            {
                return;
            }

            if (!NetworkPlayerManager.TryGetPlayer((byte)attackerId, out NetworkPlayer attacker))
            {
                return;
            }

            // An owned entity is the local player's own, so self-inflicted hits are ignored; a rig
            // is needed to locate the attacker.
            if (attacker.NetworkEntity == null || attacker.NetworkEntity.IsOwner || !attacker.HasRig)
            {
                return;
            }

            RigManager attackerRig = attacker.RigRefs.RigManager;
            if (attackerRig == null || attackerRig.physicsRig == null)
            {
                return;
            }

            // The head's forward is preferred so "behind" follows where the attacker is looking,
            // falling back to the rig's root.
            Vector3 forward = attacker.RigRefs.Head != null ? attacker.RigRefs.Head.forward : attackerRig.transform.forward;
            forward.y = 0f;
            // Flattening keeps the target level; a head looking nearly straight up or down leaves
            // an almost zero vector, so the hit is dropped.
            if (forward.sqrMagnitude < 0.0001f)
            {
                return;
            }

            forward = forward.normalized;
            // Example: feet at (0,0,0), forward (0,0,1), distance 1.25 gives target (0,0,-1.25),
            // facing the attacker's back.
            Vector3 target = attackerRig.physicsRig.feet.transform.position - forward * BehindYouMod.DistanceBehind.Value;
            TeleportKeepingGrip(target, forward);
            // Only successful teleports restart the cooldown; rejected hits do not.
            _lastTeleportTime = Time.time;
        }

        private static void TeleportKeepingGrip(Vector3 targetPos, Vector3 facing)
        {
            // Without a local physics rig, the teleport happens with no held-item handling.
            RigManager localRig = RigData.Refs.RigManager;
            if (localRig == null || localRig.physicsRig == null)
            {
                LocalPlayer.TeleportToPosition(targetPos, facing);
                return;
            }

            PhysicsRig physicsRig = localRig.physicsRig;
            // Index 0 is the left hand and 1 the right; the before-positions array and held
            // indices use the same indices.
            Hand[] hands = new Hand[] { physicsRig.leftHand, physicsRig.rightHand };
            Vector3[] handPositionsBefore = new Vector3[hands.Length];
            List<int> heldHandIndices = new List<int>();
            List<Rigidbody> heldBodies = new List<Rigidbody>();
            // Instance IDs deduplicate an object held in both hands, so it is moved once, using
            // the left hand's displacement.
            HashSet<int> seenBodies = new HashSet<int>();

            for (int i = 0; i < hands.Length; i++)
            {
                Hand hand = hands[i];
                if (hand == null || hand.rb == null)
                {
                    continue;
                }

                handPositionsBefore[i] = hand.rb.position;

                if (!hand.HasAttachedObject())
                {
                    continue;
                }

                HandReciever receiver = hand.AttachedReceiver;
                if (receiver == null)
                {
                    continue;
                }

                Rigidbody body = receiver.GetComponent<Rigidbody>();
                if (body != null && seenBodies.Add(body.GetInstanceID()))
                {
                    heldHandIndices.Add(i);
                    heldBodies.Add(body);
                }
            }

            // Hand positions are captured before this call and compared after it, so this order
            // must stay.
            LocalPlayer.TeleportToPosition(targetPos, facing);

            try
            {
                for (int i = 0; i < heldBodies.Count; i++)
                {
                    Rigidbody body = heldBodies[i];
                    Hand hand = hands[heldHandIndices[i]];
                    if (body == null || hand == null || hand.rb == null)
                    {
                        continue;
                    }

                    // The held body is shifted by the hand's displacement and its velocities are
                    // cleared so it does not keep momentum from before the move.
                    Vector3 delta = hand.rb.position - handPositionsBefore[heldHandIndices[i]];
                    body.position += delta;
                    body.velocity = Vector3.zero;
                    body.angularVelocity = Vector3.zero;
                }
            }
            catch (Exception ex)
            {
                // A failure here only skips moving held items; the player has already been
                // teleported.
                MelonLogger.Warning("[BehindYou] Held-item carry skipped: " + ex.GetType().Name);
            }
        }
    }
}
