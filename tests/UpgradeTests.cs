using System.Linq;
using UnityEngine;
using Xunit;

public class UpgradeTests : SceneTest
{
    [Fact]
    public void CaveRollGivesTheWeathersPairAndSetsBothSigns()
    {
        scene.weather.currentWeather = WeatherType.Rain;
        scene.caves.smartRollChance = 100;
        scene.caves.RollNewUpgrades();

        var pair = new[] { scene.caves.leftCaveUpgrade, scene.caves.rightCaveUpgrade };
        Assert.Equal(new[] { UpgradeType.Hound, UpgradeType.Lizard }, pair.OrderBy(t => t));
        Sprite Expected(UpgradeType t) => t == UpgradeType.Hound ? scene.signs.houndSprite : scene.signs.lizardSprite;
        Assert.Same(Expected(pair[0]), scene.signs.leftSign.sprite);
        Assert.Same(Expected(pair[1]), scene.signs.rightSign.sprite);
    }

    [Fact]
    public void RandomCaveRollNeverGivesTwoEqualCaves()
    {
        scene.caves.smartRollChance = 0;
        for (int i = 0; i < 50; i++)
        {
            scene.caves.RollNewUpgrades();
            Assert.NotEqual(scene.caves.leftCaveUpgrade, scene.caves.rightCaveUpgrade);
            Assert.DoesNotContain(UpgradeType.None, new[] { scene.caves.leftCaveUpgrade, scene.caves.rightCaveUpgrade });
        }
    }
}
