/*
 * Plays every level with a script known to win it. Levels yields each LEVEL_ENUM value except
 * MAX_LEVEL and END_TEST, and xUnit runs SolutionWinsLevel once per value. Each run looks the
 * level up in SOLUTIONS and plays it ten times. A run counts only if the user machine reports
 * Success! and the level is added to the shared GameState's won list.
 */
using System;
using System.Collections.Generic;
using Xunit;

public class LevelTests
{
    /// <summary>
    /// exploit is unquoted, so the script sends the value named exploit, not the word itself;
    /// several solutions below end with this line.
    /// </summary>
    const string EXPLOIT_TO_TARGET = "send(exploit, \"target\")";
    /// <summary>
    /// Adds each input while hasInput() holds, then outputs the total once, so inputs 1, 2, 3 give
    /// a single output of 6.
    /// </summary>
    const string SUM_LOOP = "s = 0\nwhile(hasInput())\ns += input()\nendwhile\noutput(s)";

    /// <summary>
    /// Each entry is a script that wins its level. Traced: PROGRAMMING_LIST_RETURN_HIGHEST_SEQUENCE
    /// keeps a running sum c, reset to 0 when it falls below 0, and the best sum m, so [2, -5, 3,
    /// 4] gives c as 2, 0, 3, 7 and outputs 7. PROGRAMMING_IS_PRIME lets an even n pass only as 2,
    /// so 9 fails at j = 3. PROGRAMMING_EXPRESSION_REASSEMBLY puts each &amp;-token in front until
    /// END, so 1&amp;-&amp;3&amp;END builds 3-1, which evals to 2.
    /// </summary>
    static readonly Dictionary<LevelLoader.LEVEL_ENUM, string> SOLUTIONS = new Dictionary<LevelLoader.LEVEL_ENUM, string>
    {
        { LevelLoader.LEVEL_ENUM.SANDBOX_EMPTY, "print(\"hi\")" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_OUTPUT, "output(\"understood\")" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_INPUT_OUTPUT, "a = input()\noutput(a)\noutput(a)" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_SAY_HELLO, "output(\"Hello, \" + input())" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_CONCAT_STRINGS, "a = input()\nb = input()\nc = input()\noutput(c + b + a)" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_MULTI_SUM_NUMBERS, "a = input()\nb = input()\noutput(a + b)\noutput(a * b)" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_SUM_NUMBERS, SUM_LOOP },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_ADD_THREE, "output(input() + 3)" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_CONCAT_TWO_STRINGS, "a = input()\noutput(a + input())" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_SIMPLE_LOOP, "for(i=0; i<10; i++)\noutput(i)\nendfor" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_INPUT_LOOP, "n = input()\nfor(i=0; i<=n; i++)\noutput(i)\nendfor" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_COUNTDOWN, "n = input()\nwhile(n >= 0)\noutput(n--)\nendwhile" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_IF_ELSE, "if (input() == \"Hello\")\noutput(\"Hi\")\nelse\noutput(\"See you\")\nendif" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_IF_ELSE_ADVANCED,
            "a = input()\nb = input()\nif (a == \"increment\")\noutput(b + 1)\nelsif (b == \"stairs\")\noutput(\"protected\")\nelse\noutput(\"bad input\")\nendif" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_LIST_RETURN_HIGHEST_LOWEST,
            "while(hasInput())\nl = input()\nhi = l[0]\nlo = l[0]\nfor(i=1; i<l.length(); i++)\nif (l[i] > hi)\nhi = l[i]\nendif\nif (l[i] < lo)\nlo = l[i]\nendif\nendfor\noutput(hi)\noutput(lo)\nendwhile" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_LIST_NTH, "l = input()\noutput(l[input()])" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_LIST_ADD_NUMBERS, "l = []\nwhile(hasInput())\nl.add(input())\nendwhile\noutput(l)" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_LIST_ADD_NUMBERS_N, "n = input()\nl = []\nfor(i=0; i<=n; i++)\nl.add(i)\nendfor\noutput(l)" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_LIST_AVERAGE, "l = input()\ns = 0\nfor(i=0; i<l.length(); i++)\ns += l[i]\nendfor\noutput(s / l.length())" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_LIST_SEARCH_REMOVE,
            "l = input()\nn = input()\nr = []\nfor(i=0; i<l.length(); i++)\nif (l[i] != n)\nr.add(l[i])\nendif\nendfor\noutput(r)" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_LIST_SEARCH_COUNT,
            "l = input()\nn = input()\nc = 0\nfor(i=0; i<l.length(); i++)\nif (l[i] == n)\nc++\nendif\nendfor\noutput(c)" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_CREATE_BUFFER, "output(buffer(input()))" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_INSERT_BUFFER, "w = input()\nb = buffer(w.length())\nb[0].insert(w)\noutput(b)" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_PTR_BUFFER, "b = input()\noutput(b[(b.length() - 1) / 2])" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_BUFFER_CLEAR_ONE, "b = input()\nb[input()].insert(\" \")\noutput(b)" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_BUFFER_GET_TOKEN, "while(hasInput())\np = input()[0]\np.token(\"&\")\noutput(p.token(\"&\"))\nendwhile" },
        { LevelLoader.LEVEL_ENUM.TUTORIAL_BUFFER_GET_N_TOKEN,
            "while(hasInput())\np = input()[0]\nn = input()\nfor(i=0; i<n; i++)\np.token(\"&\")\nendfor\noutput(p.token(\"&\"))\nendwhile" },
        { LevelLoader.LEVEL_ENUM.PROGRAMMING_IS_ODD, "while(hasInput())\noutput((input() % 2) == 1)\nendwhile" },
        { LevelLoader.LEVEL_ENUM.PROGRAMMING_RANDOM_NUM_LEVEL_GEN, "while(hasInput())\noutput(input() + 5)\nendwhile" },
        { LevelLoader.LEVEL_ENUM.PROGRAMMING_RANDOM_NUM_RANDOM_NUM_LEVEL_GEN, "while(hasInput())\noutput(input() + 3)\nendwhile" },
        { LevelLoader.LEVEL_ENUM.PROGRAMMING_RANDOM_EVEN_ODD_SUM,
            "e = 0\no = 0\nwhile(hasInput())\nn = input()\nif ((n % 2) == 0)\ne += n\nelse\no += n\nendif\nendwhile\noutput(e)\noutput(o)" },
        { LevelLoader.LEVEL_ENUM.PROGRAMMING_EXPRESSION_REASSEMBLY,
            "while(hasInput())\ns = input()\nb = buffer(s.length())\np = b[0]\np.insert(s)\np = b[0]\ne = \"\"\nt = p.token(\"&\")\nwhile(t != \"END\")\ne = t + e\nt = p.token(\"&\")\nendwhile\noutput(eval(e))\nendwhile" },
        { LevelLoader.LEVEL_ENUM.PROGRAMMING_LIST_RETURN_HIGHEST_SEQUENCE,
            "while(hasInput())\nl = input()\nc = 0\nm = 0\nfor(i=0; i<l.length(); i++)\nc += l[i]\nif (c < 0)\nc = 0\nendif\nif (c > m)\nm = c\nendif\nendfor\noutput(m)\nendwhile" },
        { LevelLoader.LEVEL_ENUM.PROGRAMMING_SORT_NUMBERS,
            "while(hasInput())\nl = input()\nfor(i=0; i<l.length(); i++)\nfor(j=i+1; j<l.length(); j++)\nif (l[j] < l[i])\nt = l[i]\nl[i] = l[j]\nl[j] = t\nendif\nendfor\nendfor\noutput(l)\nendwhile" },
        { LevelLoader.LEVEL_ENUM.PROGRAMMING_IS_PRIME,
            "while(hasInput())\nn = input()\np = (n != 1)\nif ((n % 2) == 0)\np = (n == 2)\nendif\nfor(j=3; (j*j)<=n; j+=2)\nif ((n % j) == 0)\np = false\nendif\nendfor\noutput(p)\nendwhile" },
        { LevelLoader.LEVEL_ENUM.HACKING_SIMPLE_EVAL, EXPLOIT_TO_TARGET },
        { LevelLoader.LEVEL_ENUM.HACKING_TEST_THEN_EVAL, "send(\"test\", \"target\")\n" + EXPLOIT_TO_TARGET },
        { LevelLoader.LEVEL_ENUM.HACKING_RECV_RANDOM, "receive(a, \"target\")\nsend(int(a) * 2, \"target\")\n" + EXPLOIT_TO_TARGET },
        { LevelLoader.LEVEL_ENUM.HACKING_CHECKSUM,
            "s = 0\nfor(i=0; i<5; i++)\nreceive(b, \"target\")\ns = (int(b) + s) % 20\nendfor\nsend(s, \"target\")\n" + EXPLOIT_TO_TARGET },
        { LevelLoader.LEVEL_ENUM.HACKING_DOUBLE_LAST,
            "for(i=0; i<2; i++)\nreceive(a, \"\")\nsend(a, last)\nsend(exploit, last)\nendfor" },
        { LevelLoader.LEVEL_ENUM.HACKING_PROC_BUF_AUTH, "send(\"admin|password|\" + exploit + \"|\", \"target\")" },
        { LevelLoader.LEVEL_ENUM.HACKING_CHOP_EXPLOIT,
            "e = exploit\nm = \"\"\nfor(i=0; i<e.length(); i++)\nm += e.substring(i, 1) + \"a\"\nendfor\nsend(m + \"xxa\", \"target\")" },
        { LevelLoader.LEVEL_ENUM.HACKING_NEGATIVE_BYTE_OFFSET,
            "send(\"x\", \"target\")\nsend(-6, \"target\")\nsend(\"eval|\" + exploit + \"|\", \"target\")\nsend(0, \"target\")" },
        { LevelLoader.LEVEL_ENUM.HACKING_RANDOM_ACTOR,
            "while(true)\nreceive(r, \"target\")\nif (r == \"0\")\nsend(\"cont\", \"target\")\nelsif (r == \"1\")\nsend(\"stop\", \"target\")\nelsif (r == \"2\")\nreceive(e, \"target\")\nsend(eval(e), \"target\")\nelse\n" + EXPLOIT_TO_TARGET + "\nbreak\nendif\nendwhile" },
        { LevelLoader.LEVEL_ENUM.TEST_SLEEP_RECV, "send(\"test\", \"target\")\n" + EXPLOIT_TO_TARGET },
        { LevelLoader.LEVEL_ENUM.TEST_WHILE_TRUE_RECV, "send(\"test\", \"target\")\n" + EXPLOIT_TO_TARGET },
        { LevelLoader.LEVEL_ENUM.TEST_LEVEL_GEN, "while(hasInput())\noutput(input() + 3)\nendwhile" },
        { LevelLoader.LEVEL_ENUM.TEST_LEVEL_CRASH, "send(\"1/0\", \"target\")" },
    };

    /// <summary>
    /// Builds the theory's cases from the enum itself, so a newly added level value is tested
    /// without editing this list.
    /// </summary>
    public static TheoryData<LevelLoader.LEVEL_ENUM> Levels()
    {
        TheoryData<LevelLoader.LEVEL_ENUM> data = new TheoryData<LevelLoader.LEVEL_ENUM>();
        foreach (LevelLoader.LEVEL_ENUM e in Enum.GetValues(typeof(LevelLoader.LEVEL_ENUM)))
        {
            // MAX_LEVEL and END_TEST are left out. Every other value needs an entry in SOLUTIONS,
            // or the lookup at play time throws KeyNotFoundException.
            if (e != LevelLoader.LEVEL_ENUM.MAX_LEVEL && e != LevelLoader.LEVEL_ENUM.END_TEST)
            {
                data.Add(e);
            }
        }
        return data;
    }

    [Theory]
    [MemberData(nameof(Levels))]
    public void SolutionWinsLevel(LevelLoader.LEVEL_ENUM e)
    {
        // Each run draws new random input, so a few runs cover the level's variations.
        for (int i = 0; i < 10; i++)
        {
            // GameState.Instance is shared, so the won list is emptied first; otherwise the check
            // below could pass on a win from an earlier run or test.
            GameState.Instance.m_wonLevels.Clear();
            Level level = TestUtil.play(e, SOLUTIONS[e]);
            // Success! is looked for among all terminal messages, which may also hold lines the
            // script printed, as SANDBOX_EMPTY's print("hi") does.
            Assert.Contains("Success!", level.m_userMachine.getTerminalMessages());
            // Winning must also record the level as won, not only print the verdict.
            Assert.Contains(e, GameState.Instance.m_wonLevels);
        }
    }
}
