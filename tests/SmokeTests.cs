using Xunit;

public class SmokeTests
{
    [Fact]
    public void NewGameStartsPlay()
    {
        string screen = Scene.NewGame("Autumn");
        Assert.Contains("You begin your quest", screen);
        Assert.True(GameController.gameStarted);
        float before = TurnController.GameTime;
        Scene.Do("Space");
        Assert.True(TurnController.GameTime > before);
    }
}
