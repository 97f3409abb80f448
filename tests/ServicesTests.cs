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
        Assert.Single(Directory.GetFiles(dir, "*.zyr"));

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

        TimerManager.timeDiff += LobbyMeta.lifeRecoverDuration + 1;
        Play.Wait(0.1f);
        Assert.Equal(max - 1, user.life);

        // The archive keeps the timer's start, so a period that passes while the game is closed still counts.
        TimerManager.timeDiff += LobbyMeta.lifeRecoverDuration;
        Play.Start("LoadingScene", dir);
        Play.Until(() => Play.Screen().Contains("Touch to start"));
        Assert.Equal(max, LocalUser.Instance.life);
        Assert.False(LocalUser.Instance.lifeTimer.running);
        TimerManager.timeDiff = 0;
    }
}
