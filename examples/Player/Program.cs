// The player's start: sets up the host, starts the first scene (or, with the argument "shell", the
// books shell) and runs the frame loop, playing the user's part from commands read one a line from
// standard input: wait N | tap X Y | swipe X1 Y1 X2 Y2 | key Menu | key Escape | quit.
// Screen coordinates are pixels of the 1024 x 768 screen with the origin at the bottom left.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static int Main(string[] p_args)
    {
        string folder = Path.Combine(Path.GetTempPath(), "ndbook-player");
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
        SampleBook.Setup(folder);
        UnityHost.Logged += e => Console.WriteLine("[{0}] {1}", e.Type, e.Message);
        bool shell = p_args.Length > 0 && p_args[0] == "shell";
        UnityHost.LoadScene(shell ? SampleBook.ShellScene : SampleBook.StartScene);
        UnityHost.Step(5);

        string line;
        while (!UnityHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) continue;
            try
            {
                if (w[0] == "quit") break;
                Run(w);
                Status();
            }
            catch (Exception e)
            {
                Console.WriteLine("Bad command '{0}': {1}", line, e.Message);
            }
        }
        Console.WriteLine("Stopped at frame {0}", Time.frameCount);
        return 0;
    }

    static void Run(string[] p_words)
    {
        switch (p_words[0])
        {
            case "wait":
                UnityHost.Step(int.Parse(p_words[1]));
                break;
            case "tap":
                Tap(float.Parse(p_words[1]), float.Parse(p_words[2]));
                break;
            case "swipe":
                Swipe(float.Parse(p_words[1]), float.Parse(p_words[2]), float.Parse(p_words[3]), float.Parse(p_words[4]));
                break;
            case "key":
                UnityHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), p_words[1]));
                UnityHost.Step();
                break;
            default:
                throw new ArgumentException("unknown command");
        }
    }

    /// <summary>Prints what the user sees: the book's page, the index and the narration with its
    /// highlighted text, or what the shell's GUI shows.</summary>
    static void Status()
    {
        NDBook book = (NDBook)UnityEngine.Object.FindObjectOfType(typeof(NDBook));
        if (book == null)
        {
            foreach (GuiDraw d in GuiLog.Drawn) Console.WriteLine("-- frame {0}: GUI {1}", Time.frameCount, d);
            return;
        }
        SpriteText text = (SpriteText)UnityEngine.Object.FindObjectOfType(typeof(SpriteText));
        Console.WriteLine("-- frame {0}: page {1} of {2}, index {3}, narration {4}, text \"{5}\"", Time.frameCount,
            PUBLIC.CurrentPageNo + 1, PUBLIC.TotalPagesCount, Events.Self.SendR<bool>("NDBook.Game.IndexIsActive") ? "shown" : "hidden",
            PUBLIC.DictorIsPlayed ? "playing" : "off", text != null ? text.Text : string.Empty);
    }

    /// <summary>Presses at the point for one frame and releases it the next.</summary>
    public static void Tap(float p_x, float p_y)
    {
        UnityHost.SetMouse(p_x, p_y, true);
        UnityHost.Step();
        UnityHost.SetMouse(p_x, p_y, false);
        UnityHost.Step();
    }

    /// <summary>Presses at the start, moves to the end over ten frames and releases there.</summary>
    public static void Swipe(float p_x1, float p_y1, float p_x2, float p_y2)
    {
        const int steps = 10;
        for (int i = 0; i <= steps; i++)
        {
            UnityHost.SetMouse(p_x1 + (p_x2 - p_x1) * i / steps, p_y1 + (p_y2 - p_y1) * i / steps, true);
            UnityHost.Step();
        }
        UnityHost.SetMouse(p_x2, p_y2, false);
        UnityHost.Step();
    }
}
