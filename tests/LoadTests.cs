using TZPPlus;
using Xunit;

namespace Tests;

public class LoadTests
{
    [Fact]
    public void Loading_reads_the_cfg_file_clamps_it_and_patches_the_game()
    {
        var host = World.Start("[General]", "Heal per second = 7", "Max damage reduction % = 500");

        Assert.Equal(7f, TZPConfig.Instance!.HealPerSecond.Value);
        Assert.Equal(90f, TZPConfig.Instance.MaxReductionPercent.Value);
        host.Player.health = 50;
        host.Inhale(1f);
        Assert.Equal(57, host.Player.health);
    }
}
