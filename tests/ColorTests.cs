/*
 * Checks Color32's grayscale() against black, white and one mixed colour; the assembly attribute
 * runs all tests one at a time, because Player and Application keep static state.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ColorTests
{
    [Fact]
    public void GrayscaleWeighsRedGreenBlue30_59_11AndRounds()
    {
        Assert.Equal(255, new Color32(255, 255, 255, 255).grayscale());
        Assert.Equal(0, new Color32(0, 0, 0, 255).grayscale());
        // 0.30·200 + 0.59·100 + 0.11·50 = 124.5, which must round up to 125.
        Assert.Equal(125, new Color32(200, 100, 50, 255).grayscale());
    }
}
