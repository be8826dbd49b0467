using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class ZzScratchTests : StageTest
{
    readonly ITestOutputHelper o;
    public ZzScratchTests(ITestOutputHelper o) { this.o = o; }

    [Fact]
    public void Look()
    {
        LoadStage();
        o.WriteLine(Commands.Screen());
        o.WriteLine(Commands.Click("TestTimerButton") ?? "clicked");
        Commands.Wait(1f);
        o.WriteLine(Commands.Screen());
    }
}
