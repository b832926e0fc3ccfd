/*
 * Tests the shared helpers: refund bonuses kept in AppDomain data, player light scaling,
 * French-or-English text, Safe's caught and logged exceptions, the end-of-run check and the player
 * check. Tests that use a registry clear it first. The Safe test redirects Console because the log
 * sources here write to it.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Xunit;

namespace LanteFen.Tests;

public class SharedTests
{
    [Fact]
    public void RefundBonusesAddUpAndAnyCheckActivatesSalvage()
    {
        // Both registries are AppDomain data, so they are cleared to keep only the providers
        // registered below.
        AppDomain.CurrentDomain.SetData("evrivik.refund.providers", null);
        AppDomain.CurrentDomain.SetData("evrivik.refund.active", null);
        RefundBonus.Register("a", () => 0.25f, () => false);
        RefundBonus.Register("negative", () => -1f, () => throw new InvalidOperationException());
        RefundBonus.Register("broken", () => throw new InvalidOperationException(), () => false);
        // The negative bonus and the throwing one add nothing, and a check that throws counts as
        // inactive.
        Assert.Equal(0.25f, RefundBonus.Total);
        Assert.False(RefundBonus.SalvageActive);

        RefundBonus.Register("b", () => 0.5f, () => true);
        Assert.Equal(0.75f, RefundBonus.Total);
        Assert.True(RefundBonus.SalvageActive);
    }

    [Fact]
    public void PlayerLightScalesEachTransformOnceAndLeavesBuildsAlone()
    {
        var shared = new Transform();
        var own = new Transform();
        var emitter = new LightEmitter
        {
            transform = new Transform(),
            lightRenderer = new Component { transform = shared },
            smallLightRenderer = new Component { transform = shared },
            bigMask = new Component { transform = own },
        };
        PlayerLight.Scale(emitter, 2f);
        // Two renderers share this transform, yet it is scaled once to 2, not to 4. The components
        // left null are skipped.
        Assert.Equal(new Vector3(2f, 2f, 2f), shared.localScale);
        Assert.Equal(new Vector3(2f, 2f, 2f), own.localScale);

        var building = new Transform();
        _ = new Build { transform = building };
        var lamp = new LightEmitter { transform = new Transform { parent = building }, lightRenderer = new Component { transform = new Transform() } };
        PlayerLight.Scale(lamp, 2f);
        // GetComponentInParent finds the Build on the lamp's parent, so the lamp's light stays at
        // scale 1.
        Assert.Equal(new Vector3(1f, 1f, 1f), lamp.lightRenderer.transform.localScale);
    }

    [Fact]
    public void FrenchLocalePicksFrenchTextOthersEnglish()
    {
        // The language is read at each ToString. fr-FR gives the French text; en or no locale
        // gives the English.
        var text = ObvoVia.Text.Of("bonjour", "hello");
        LocalizationSettings.SelectedLocale = new Locale { Identifier = new LocaleIdentifier("fr-FR") };
        Assert.Equal("bonjour", text.ToString());
        LocalizationSettings.SelectedLocale = new Locale { Identifier = new LocaleIdentifier("en") };
        Assert.Equal("hello", ObvoVia.Text.Pick("bonjour", "hello"));
        LocalizationSettings.SelectedLocale = null;
        Assert.Equal("hello", text.ToString());
    }

    [Fact]
    public void SafeBodiesSwallowAndReportOnce()
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            Safe.Run("Essai", () => throw new InvalidOperationException("panne"));
            Safe.Run("Essai", () => throw new InvalidOperationException("panne"));
            Assert.True(Safe.Prefix("Essai", () => throw new InvalidOperationException("panne")));
            Assert.False(Safe.Prefix("Essai", () => false));
        }
        finally
        {
            Console.SetOut(console);
        }

        // Three failures under the same label produce one report. Prefix returns true when its
        // body throws, and the body's own value otherwise.
        Assert.Single(Regex.Matches(output.ToString(), "panne"));
    }

    [Fact]
    public void RunEndsOnlyWhenTheTimerTickReachesOneInARunningGame()
    {
        Time.deltaTime = 0.5f;
        // A tick of 0.5 plus deltaTime 0.5 reaches 1, but 0.4 + 0.5 does not. A timer above zero,
        // a pause, an ended or unstarted run and a null game all return false.
        Assert.True(RunEnd.WillEndThisFrame(new Game { started = true, _runTimerTick = 0.5f }));
        Assert.False(RunEnd.WillEndThisFrame(new Game { started = true, _runTimerTick = 0.4f }));
        Assert.False(RunEnd.WillEndThisFrame(new Game { started = true, _runTimerTick = 0.5f, _runTimer = 1f }));
        Assert.False(RunEnd.WillEndThisFrame(new Game { started = true, _runTimerTick = 0.5f, paused = true }));
        Assert.False(RunEnd.WillEndThisFrame(new Game { started = true, _runTimerTick = 0.5f, _runEnded = true }));
        Assert.False(RunEnd.WillEndThisFrame(new Game { _runTimerTick = 0.5f }));
        Assert.False(RunEnd.WillEndThisFrame(null));
    }

    [Fact]
    public void OnlyAPlayerIsAPlayer()
    {
        // Driller, the base class of Player, does not count as a player.
        Assert.True(Il2CppUtil.IsPlayer(new Player()));
        Assert.False(Il2CppUtil.IsPlayer(new Driller()));
        Assert.False(Il2CppUtil.IsPlayer(null));
    }
}
