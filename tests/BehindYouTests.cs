/*
 * Checks when and where the BehindYou mod teleports the local rig after a hit from another player.
 * The static constructor spawns both rigs, registers the attacker, loads both melons, keeps the
 * preferences read right after loading and zeroes the cooldown. The tests share this static state,
 * so values one test leaves behind, such as the raised distance or the held item, reach the tests
 * that run after it.
 */
using System.Linq;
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
using Xunit;

public class BehindYouTests
{
    private static readonly Vector3 AttackerFeet = new Vector3(4, 0, 4);
    private static readonly RigManager Local = RigManager.Spawn(Vector3.zero, new Vector3(0, 0, 1));
    private static readonly NetworkPlayer Attacker = new NetworkPlayer { PlayerID = new PlayerID { SmallID = 1 } };
    private static readonly (bool, float, float) Loaded;

    static BehindYouTests()
    {
        RigData.Refs.RigManager = Local;
        // The rig faces -z, so the checked positions follow the head facing that HitBy sets, not
        // the rig's.
        Attacker.RigRefs.RigManager = RigManager.Spawn(AttackerFeet, new Vector3(0, 0, -1));
        NetworkPlayerManager.Players.Add(Attacker);
        NetworkInfo.HasServer = true;
        MelonMod.Load(typeof(LabFusion.FusionMod).Assembly);
        MelonMod.Load(typeof(BehindYouMod).Assembly).OnInitializeMelon();
        Loaded = (BehindYouMod.Enabled.Value, BehindYouMod.DistanceBehind.Value, BehindYouMod.CooldownSeconds.Value);
        BehindYouMod.CooldownSeconds.Value = 0f;
    }

    private static Vector3 HitBy(Vector3 head)
    {
        Attacker.RigRefs.Head = new Transform { forward = head };
        LocalHealth.OnAttackedByPlayer(new Attack(), PlayerDamageReceiver.BodyPart.Chest, Attacker.PlayerID);
        return Local.physicsRig.feet.transform.position;
    }

    [Fact]
    public void LoadsPreferencesAndBuildsTheMenuOnceItsRootExists()
    {
        Assert.Equal((true, 1.25f, 0.75f), Loaded);
        // Scene 0 comes while Page.Root is null, so the one page checked below comes from scene 1,
        // and scene 2 must not add a second.
        MelonEvents.OnSceneWasLoaded.Invoke(0, "Loading");
        Page.Root = new Page("Root");
        MelonEvents.OnSceneWasLoaded.Invoke(1, "Arena");
        MelonEvents.OnSceneWasLoaded.Invoke(2, "Arena");

        Page page = Assert.IsType<Page>(Assert.Single(Page.Root.Elements));
        Assert.Equal("BehindYou", page.Name);
        Assert.Equal(new[] { "Enabled", "Distance Behind (m)", "Cooldown (s)" }, page.Elements.Select(e => e.Name));
        // Eight increases from the loaded 1.25 must end at exactly 3, so the mod's step and range,
        // clamped by the stub, must reach 3 and stop there.
        for (int i = 0; i < 8; i++)
        {
            ((FloatElement)page.Elements[1]).Increase();
        }

        Assert.Equal(3f, BehindYouMod.DistanceBehind.Value);
        ((BoolElement)page.Elements[0]).Toggle();
        Assert.False(BehindYouMod.Enabled.Value);
        ((BoolElement)page.Elements[0]).Toggle();
        Assert.True(BehindYouMod.Enabled.Value);
    }

    [Fact]
    public void TeleportsBehindTheAttackerAlongItsHorizontalFacing()
    {
        // The head's (0.6, 0.8, 0) loses its vertical part and normalizes to (1, 0, 0), so at 1.25
        // m, for example, the feet land at (2.75, 0, 4), behind the attacker and facing +x;
        // strings compare at two decimals.
        Assert.Equal((AttackerFeet - new Vector3(BehindYouMod.DistanceBehind.Value, 0, 0)).ToString(), HitBy(new Vector3(0.6f, 0.8f, 0)).ToString());
        Assert.Equal("(1.00, 0.00, 0.00)", Local.transform.forward.ToString());
    }

    [Fact]
    public void CarriesAnItemHeldInBothHandsOnceAndStopsIt()
    {
        Rigidbody item = new GameObject().AddComponent<Rigidbody>();
        item.velocity = item.angularVelocity = new Vector3(1, 1, 1);
        Hand hand = Local.physicsRig.leftHand;
        hand.AttachedReceiver = item.gameObject.AddComponent<HandReciever>();
        Local.physicsRig.rightHand.AttachedReceiver = item.gameObject.AddComponent<HandReciever>();
        Vector3 handBefore = hand.rb.position;

        HitBy(new Vector3(-1, 0, 0));

        // The item started at the origin, so its position is its whole shift; matching one hand's
        // shift means it moved once, though both hands held it.
        Assert.Equal(hand.rb.position - handBefore, item.position);
        Assert.Equal(Vector3.zero, item.velocity);
        Assert.Equal(Vector3.zero, item.angularVelocity);
    }

    [Fact]
    public void SkipsWithinCooldownWhenDisabledWithoutServerForOwnedEntityOrVerticalFacing()
    {
        // Later hits give a +z facing, so getting the first position back means the hit was
        // skipped.
        Vector3 first = HitBy(new Vector3(1, 0, 0)), other = new Vector3(0, 0, 1);
        BehindYouMod.CooldownSeconds.Value = 100f;
        Assert.Equal(first, HitBy(other));
        BehindYouMod.CooldownSeconds.Value = 0f;
        BehindYouMod.Enabled.Value = false;
        Assert.Equal(first, HitBy(other));
        BehindYouMod.Enabled.Value = true;
        NetworkInfo.HasServer = false;
        Assert.Equal(first, HitBy(other));
        NetworkInfo.HasServer = true;
        Attacker.NetworkEntity.IsOwner = true;
        Assert.Equal(first, HitBy(other));
        Attacker.NetworkEntity.IsOwner = false;
        // Straight up has no horizontal part, and normalizing zero gives NaN in this stub, so this
        // hit must be skipped too.
        Assert.Equal(first, HitBy(new Vector3(0, 1, 0)));
    }
}
