/*
 * Drives the MainMenu and HelloWorld scenes through Play's commands and checks the printed menu,
 * credits, music and text colour. It also calls SoundManager directly to check which track is
 * playing.
 */
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void StickMovesTheAnimatedOptionWrappingAndASelectsIt()
    {
        // The first show comes after the scene's first frame, as a player sees it.
        string first = Play.Start("MainMenu", "show");
        Assert.Contains("menu: [Play] Credits Quit", first);
        Assert.Contains("credits: hidden", first);
        // "up" from Play wraps around to Quit.
        Assert.Contains("menu: Play Credits [Quit]", Play.Then("wait 0.1", "up", "wait 0.5", "show"));
        // "down" from Quit wraps back to Play.
        Assert.Contains("menu: [Play] Credits Quit", Play.Then("down", "wait 0.5", "show"));
        // A second move inside the 0.3 s repeat delay is ignored.
        Assert.Contains("menu: Play [Credits] Quit", Play.Then("down", "wait 0.1", "down", "show"));

        string credits = Play.Then("wait 0.5", "1a", "show");
        Assert.Contains("credits: shown", credits);
        Assert.Contains("music: Credits", credits);
        // B hides the credits and stops their music.
        string closed = Play.Then("1b", "show");
        Assert.Contains("credits: hidden", closed);
        Assert.Contains("[audio] stop Credits", closed);

        Play.Then("down", "1a");
        // Moving down to Quit and pressing A sets the engine's quit flag.
        Assert.True(Engine.quitRequested);

        string game = Play.Start("MainMenu", "wait 0.1", "1a", "show");
        Assert.Contains("scene: Game", game);
        Assert.Contains("music: Game", game);
    }

    [Fact]
    public void HelloWorldChangesColourEvery075Seconds()
    {
        string before = Play.Start("HelloWorld", "wait 0.7", "show");
        Assert.Contains("text: Hello World color: 1.00 1.00 1.00", before);
        // 0.8 s is past the 0.75 s mark, so the text must no longer be white.
        Assert.DoesNotContain("color: 1.00 1.00 1.00", Play.Then("wait 0.1", "show"));
    }

    [Fact]
    public void SoundManagerKeepsOneLoopingTrackAndStopsItByName()
    {
        Play.Start("MainMenu", "wait 0.1");
        SoundManager.Instance.Play(SoundManager.SoundName.Credits);
        Assert.Equal("Credits", Scenes.Music.clip.name);
        // Stopping a name other than the current track leaves it playing.
        SoundManager.Instance.Stop(SoundManager.SoundName.MainMenu);
        Assert.True(Scenes.Music.isPlaying);
        SoundManager.Instance.Stop(SoundManager.SoundName.Credits);
        Assert.False(Scenes.Music.isPlaying);

        // The private database is read by reflection so Game's clip can be cleared, and playing
        // that entry then starts nothing.
        SoundManager.SoundDataBase database = (SoundManager.SoundDataBase)typeof(SoundManager)
            .GetField("m_soundDatabase", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(SoundManager.Instance);
        database[SoundManager.SoundName.Game].audioClip = null;
        SoundManager.Instance.Play(SoundManager.SoundName.Game);
        Assert.False(Scenes.Music.isPlaying);
    }
}
