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
}
