/*
 * Checks the handover from the updater script to the game: onDownloadFinished returning 0 starts
 * the game, and 1 runs the update again, counted here through the global tries.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void UpdaterHandsOverToTheGame()
    {
        using (var run = new GameRun("function onDownloadFinished() return 0 end").Start())
        {
            Assert.True(run.RunUntil(() => GameGlobal.IsAppStarted));
            Assert.True(run.Logged("[GameAppLoad]StartLoad"));
            // One more frame after start lets the GameUpdater object be removed.
            EngineLoop.Frame();
            Assert.Null(GameObject.Find("GameUpdater"));
        }
    }

    [Fact]
    public void ExitCodeOneRetriesTheUpdate()
    {
        const string script = @"
tries = (tries or 0) + 1
function onDownloadFinished()
    if tries < 2 then return 1 end
    m6aux.SetVersion('retried')
    return 0
end";
        using (var run = new GameRun(script).Start())
        {
            Assert.True(run.RunUntil(() => GameGlobal.IsAppStarted));
            Assert.Equal("retried", Waste.AssetBundleUri.currentVersion);
        }
    }
}
