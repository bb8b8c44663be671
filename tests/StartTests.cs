/*
 * Runs Program.Main with the arguments 200, 2 and 90 while console output goes into a
 * StringWriter, then checks the log for both CPUs spawning on frame 1 and the red pad player
 * joining and spawning on frame 90 with lives counter 6.
 */
using System;
using System.IO;
using Xunit;

public class StartTests {
    [Fact]
    public void TheStartSpawnsTheCpusAndThePadPlayerJoinsWithItsLivesCounter() {
        Game.Reset();
        var output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        // The finally puts the console back even when Main throws, so later tests never write into
        // this StringWriter.
        try { Program.Main(new[] { "200", "2", "90" }); } finally { Console.SetOut(console); }
        string text = output.ToString();
        Assert.Contains("frame 1: CPU -2 playing, spawned", text);
        Assert.Contains("frame 1: CPU -1 playing, spawned", text);
        Assert.Contains("Red Player joined!", text);
        Assert.Contains("frame 90: player 0 playing, spawned", text);
        Assert.Contains("player 0 playing, spawned, lives counter 6", text);
    }
}
