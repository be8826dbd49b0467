using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class PlayTests : StageTest
{
    readonly ITestOutputHelper o;
    public PlayTests(ITestOutputHelper o) { this.o = o; }

    [Fact]
    public void Explore()
    {
        LoadStage();
        o.WriteLine(Commands.Screen());
        Commands.Wait(2f);
        o.WriteLine(Commands.Screen());
        o.WriteLine(Find<WorldWrapManager>().worldSize + " " + Find<WorldWrapManager>().worldCenter + " wrap " + Find<WorldWrapManager>().EnablePositionWrap);
    }
}
