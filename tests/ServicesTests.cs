/*
 * Boots the loading scene through Play.Start and works on LocalUser and its archive. The first
 * test saves changes and reads them back from disk. The second moves TimerManager.timeDiff forward
 * to advance life refills, then restarts on the same folder. The third adds and destroys a copy
 * Director object, then checks the first one's services.
 */
using System.IO;
using System.Linq;
using Xunit;

public class ServicesTests
{
    [Fact]
    public void LoadingShowsTouchToStartAndTheSaveArchiveReadsBackWhatWasSaved()
    {
        string dir = Play.Start();
        Play.Until(() => Play.Screen().Contains("Touch to start"));
        Assert.Matches(@"VersionText: v1\.0\.1\.\d+", Play.Screen());
        Assert.Empty(Play.Errors());

        LocalUser user = LocalUser.Instance;
        Assert.True(user.ChangeGem(-25));
        user.ChangeItemCount("magic_item_2", 3);
        int gem = user.gem;
        // The two changes above must already have written exactly one archive file into the
        // folder; no save is called here.
        Assert.Single(Directory.GetFiles(dir, "*.zyr"));

        // Spoiling the in-memory values first shows that LoadArchive restores them from the file
        // rather than keeping what was there.
        user.gem = 1;
        user.itemCounts.Clear();
        user.LoadArchive();
        Assert.Equal(gem, user.gem);
        Assert.Equal(3, user.GetItemCount("magic_item_2"));
    }

    [Fact]
    public void ALifeComesBackWhenTheRefillTimerFiresAndTheRefillGoesOnAcrossARestart()
    {
        string dir = Play.Start();
        Play.Until(() => Play.Screen().Contains("Touch to start"));
        LocalUser user = LocalUser.Instance;
        int max = user.life;
        Assert.True(user.ChangeLife(-2));
        Assert.True(user.lifeTimer.running);
        Assert.Equal(max - 2, user.life);

        // One refill period plus a second lets the timer fire on the next frames, so one of the
        // two lost lives returns.
        TimerManager.timeDiff += LobbyMeta.lifeRecoverDuration + 1;
        Play.Wait(0.1f);
        Assert.Equal(max - 1, user.life);

        // The archive keeps the timer's start, so a period that passes while the game is closed still counts.
        TimerManager.timeDiff += LobbyMeta.lifeRecoverDuration;
        Play.Start("LoadingScene", dir);
        Play.Until(() => Play.Screen().Contains("Touch to start"));
        Assert.Equal(max, LocalUser.Instance.life);
        Assert.False(LocalUser.Instance.lifeTimer.running);
        // timeDiff is static and would shift the clock of every later test, so it goes back to
        // zero.
        TimerManager.timeDiff = 0;
    }

    [Fact]
    public void ASecondServicesObjectThatIsDestroyedLeavesTheFirstOnesSetupWorking()
    {
        Play.Start("LoadingScene", null, "--param", "launch_big_pic=1");
        Play.Until(() => Play.Screen().Contains("Touch to start"));
        UnityEngine.GameObject copy = new UnityEngine.GameObject("Director");
        copy.AddComponent<ZYTools>();
        copy.AddComponent<BusinessManager>();
        // The copy is destroyed right away. The launch option and the rate reward below must still
        // work through the first Director's setup.
        UnityEngine.Object.Destroy(copy);
        Play.Wait(0.1f);

        Assert.True(BusinessManager.IsLaunchBigPicEnable());
        int gem = LocalUser.Instance.gem;
        Director.Instance.SendMessage("RateBlock");
        Assert.Equal(gem + (int)LobbyMeta.rateRewardGem, LocalUser.Instance.gem);
    }
}
