/*
 * Runs the game from standard input. After building the scene and running one frame, it treats
 * each line as "wait", "tap" or a gameManager method name with arguments, and prints a status line
 * after every line. A load of scene 0 rebuilds everything through sceneLoaded.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

// The example host: it builds the game scene and runs the engine on typed commands (see README.md),
// printing the game's state after each line.
public static class Program
{
    private static gameManager gm;

    private static void load()
    {
        gm = GameScene.Build();
        // One frame, so every active behaviour has had Start and a first Update before the first
        // command.
        Engine.Run(1 / 60f);
    }

    public static void Main(string[] args)
    {
        Application.persistentDataPath = args.Length > 0 ? args[0] : "save";
        SceneManager.sceneLoaded += scene =>
        {
            if (scene.buildIndex == 0)
            {
                load();
            }
            else
            {
                Console.WriteLine("scene " + scene.buildIndex + " loaded");
            }
        };
        load();
        for (string line; (line = Console.ReadLine()) != null;)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }

            try
            {
                run(words);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("bad argument in: " + line);
            }
            catch (Exception e)
            {
                // Invoke wraps the method's exception, so the inner one carries the game's own
                // message.
                Console.WriteLine(words[0] + " failed: " + (e.InnerException ?? e).Message);
            }

            // Printed even after a failure. Only gameManager's own public fields holding a single
            // GameObject are listed, so arrays such as joystickController never appear.
            Console.WriteLine("score " + gm.score + " | best " + gm.highScore + " | coins " + gm.coin + " | car "
                + gm.activePlayerSkin.GetSiblingIndex() + " | gameStarted " + gm.gameStarted + " | timeScale "
                + Time.timeScale + " | active: " + string.Join(" ", typeof(gameManager).GetFields()
                    .Where(f => f.DeclaringType == typeof(gameManager)).Select(f => f.GetValue(gm) as GameObject)
                    .Where(o => o != null && o.activeInHierarchy).Select(o => o.name)));
        }
    }

    private static void run(string[] words)
    {
        // Seconds become whole frames: 0.5 gives 30, and 1/120 or less gives none.
        if (words[0] == "wait")
        {
            Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
            return;
        }

        if (words[0] == "tap")
        {
            Engine.Tap();
            Engine.Run(1 / 60f);
            return;
        }

        MethodInfo method = typeof(gameManager).GetMethod(words[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (method == null || method.GetParameters().Length != words.Length - 1)
        {
            Console.WriteLine("unknown command or wrong number of arguments: " + words[0]);
            return;
        }

        // A GameObject parameter takes a gameManager field name, so "revivePanel" passes
        // gm.revivePanel. An unknown name or a null field throws FormatException, which is
        // reported as a bad argument. Other types go through ChangeType, so "3" becomes an int.
        object[] values = method.GetParameters().Select((p, i) => p.ParameterType == typeof(GameObject)
            ? typeof(gameManager).GetField(words[i + 1])?.GetValue(gm) as GameObject ?? throw new FormatException()
            : Convert.ChangeType(words[i + 1], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        if (method.Invoke(gm, values) is IEnumerator routine)
        {
            gm.StartCoroutine(routine);
        }
    }
}
