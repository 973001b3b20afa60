// Stand-in for the engine's player: it builds the scene that Terminal expects, starts the
// components and runs frames, reading the player's keys from standard input, one command a line:
//   type TEXT                 TEXT typed in one frame, then one frame with no key
//   key NAME[+NAME...]        KeyCode names pressed together in one frame, then one frame with no
//                             key (the keys are released), e.g. key LeftControl+R
//   wait SECONDS              frames with no key for that long
// After each command the text of "in" and "out" is printed when it changed, without rich-text tags;
// marked text (the cursor, the current line) is shown in reverse video.
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public class EnginePlayer
{
    const float FRAME_TIME = 1 / 60f;
    static readonly Regex s_tags = new Regex("</?(color|mspace)[^>]*>");
    static readonly Regex s_markOn = new Regex("<mark[^>]*>");

    MonoBehaviour[] m_behaviours;
    TextMeshPro[] m_meshes;
    string[] m_printed = new string[2];

    public EnginePlayer()
    {
        Screen.width = 1280;
        Screen.height = 720;
        Camera.main = new Camera();
        Camera.main.orthographicSize = 5;
        Camera.main.aspect = (float)Screen.width / Screen.height;
        Camera.main.rect = new Rect(1, 1);

        m_meshes = new TextMeshPro[] { makeText("in"), makeText("out") };
        TerminalEffect effect = new GameObject("effect").AddComponent<TerminalEffect>();
        effect.m_shader = new Shader();
        m_behaviours = new MonoBehaviour[] { new GameObject("terminal").AddComponent<Terminal>(), effect };

        foreach (MonoBehaviour b in m_behaviours)
        {
            call(b, "Start");
        }
    }

    static TextMeshPro makeText(string name)
    {
        GameObject o = new GameObject(name);
        o.AddComponent<RectTransform>();
        return o.AddComponent<TextMeshPro>();
    }

    static void call(MonoBehaviour b, string method)
    {
        b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(b, null);
    }

    /// <summary>
    /// Runs one frame; an exception from Update is printed and the frames go on, as in the engine.
    /// </summary>
    public void frame()
    {
        Time.deltaTime = FRAME_TIME;
        foreach (MonoBehaviour b in m_behaviours)
        {
            try
            {
                call(b, "Update");
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }
        Input.keys.Clear();
        Input.inputString = string.Empty;
        Input.anyKeyDown = false;
    }

    /// <summary>
    /// Plays one command line: its frames, with the keys it presses held in the first of them and
    /// released in the next.
    /// </summary>
    public void command(string line)
    {
        string[] parts = line.Split(new char[] { ' ' }, 2);
        string arg = parts.Length > 1 ? parts[1] : string.Empty;
        int frames = 2;
        if (parts[0] == "type")
        {
            Input.inputString = arg;
            Input.anyKeyDown = true;
        }
        else if (parts[0] == "key")
        {
            foreach (string name in arg.Split('+'))
            {
                KeyCode k;
                if (!Enum.TryParse(name.Trim(), out k))
                {
                    Console.Error.WriteLine("Unknown key: " + name);
                    Input.keys.Clear();
                    return;
                }
                Input.keys.Add(k);
            }
            Input.anyKeyDown = true;
        }
        else if (parts[0] == "wait")
        {
            frames = (int)Math.Ceiling(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture) / FRAME_TIME);
        }
        else
        {
            Console.Error.WriteLine("Unknown command: " + line);
            return;
        }
        for (int i = 0; i < frames; i++)
        {
            frame();
        }
    }

    /// <summary>
    /// The text of each mesh that changed since it was last given out, with rich-text tags taken out.
    /// </summary>
    public string screen()
    {
        string ret = string.Empty;
        for (int i = 0; i < m_meshes.Length; i++)
        {
            if (m_meshes[i].text != m_printed[i])
            {
                m_printed[i] = m_meshes[i].text;
                ret += "==== " + m_meshes[i].gameObject.name + " ====\n" + s_markOn.Replace(s_tags.Replace(m_printed[i], string.Empty), "\x1b[7m").Replace("</mark>", "\x1b[27m") + "\n";
            }
        }
        return ret;
    }

    public static void Main()
    {
        EnginePlayer player = new EnginePlayer();
        player.frame();
        Console.Write(player.screen());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            player.command(line);
            Console.Write(player.screen());
        }
    }
}
