using UnityEngine;
using Xunit;

public class InputTests
{
    [Fact]
    public void TapOnTheFloorWalksThePlayerThere()
    {
        Scene scene = Scene.Build();
        scene.game.sleepCheat = true;
        scene.Tap(scene.ScreenOf(5f, 9f));
        scene.Frames(1f);
        Assert.Equal(new Vector2Int(5, 9), Play.Tile(scene.player));
    }
}
