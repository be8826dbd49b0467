// The example host: loads a scene and plays it at 60 frames a second under commands read from
// standard input, one a line, until the input ends. See README.md.
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        string scene = args.Length > 0 ? args[0] : "stage";
        switch (scene)
        {
            case "stage":
                StageScene.Load();
                break;
            case "dropdown":
                DropdownScene.Load();
                break;
            default:
                Console.Error.WriteLine("unknown scene: " + scene + " (stage or dropdown)");
                return 2;
        }

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string output = Commands.Run(line);
            if (output != null)
            {
                Console.WriteLine(output);
            }
        }

        return 0;
    }
}
