// Plays the host's part: spawns the players, loads the melons and scenes, raises one hit.
using System;
using System.IO;
using BehindYou;
using BoneLib.BoneMenu;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Combat;
using LabFusion.Data;
using LabFusion.Entities;
using LabFusion.Network;
using LabFusion.Player;
using MelonLoader;
using UnityEngine;

RigManager local = RigManager.Spawn(Vector3.zero, new Vector3(0, 0, 1));
Hand hand = local.physicsRig.rightHand;
Rigidbody item = new GameObject().AddComponent<Rigidbody>();
// The item sits 0.2 m ahead of the right hand and is held through its receiver, so the final
// output shows whether it moved with the hand.
item.position = hand.rb.position + new Vector3(0, 0, 0.2f);
hand.AttachedReceiver = item.gameObject.AddComponent<HandReciever>();
// LocalPlayer.TeleportToPosition in the host stub moves the rig stored here.
RigData.Refs.RigManager = local;

NetworkPlayer attacker = new NetworkPlayer { PlayerID = new PlayerID { SmallID = 1 } };
attacker.RigRefs.RigManager = RigManager.Spawn(new Vector3(10, 0, 4), new Vector3(1, 0, 0));
NetworkPlayerManager.Players.Add(attacker);
NetworkInfo.HasServer = true;

MelonMod.Load(typeof(LabFusion.FusionMod).Assembly);
MelonMod.Load(typeof(BehindYouMod).Assembly).OnInitializeMelon();
MelonEvents.OnSceneWasLoaded.Invoke(0, "Loading");
try
{
    // OpenMenu is a separate method because the runtime loads BoneLib when it compiles a method
    // that uses Page; kept apart, a missing BoneLib.dll throws at this call, where the catch can
    // take it.
    OpenMenu();
}
catch (FileNotFoundException)
{
    Console.WriteLine("No BoneLib.dll: no menu.");
}

MelonEvents.OnSceneWasLoaded.Invoke(1, "Arena");
LocalHealth.OnAttackedByPlayer(new Attack(), PlayerDamageReceiver.BodyPart.Chest, attacker.PlayerID);
Console.WriteLine($"Hit by a player at (10, 0, 4) facing +x. Feet: {local.physicsRig.feet.transform.position}, hand: {hand.rb.position}, item: {item.position}");

static void OpenMenu() => Page.Root = new Page("Root");
