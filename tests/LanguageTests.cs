/*
 * Compiles and runs short scripts of the game's language through TestUtil and checks either the
 * lines they print or the text of the error they raise. Compile faults are read with compileError
 * and run-time faults with machineError. Tests that need a whole level play it with TestUtil.play
 * and read the returned Level instead. The level's verdict, such as Success!, appears among the
 * user machine's terminal messages after the lines the script printed.
 */
using System.Collections.Generic;
using Xunit;

public class LanguageTests
{
    [Fact]
    public void CompileErrorsNameTheFault()
    {
        Assert.Contains("Missing closing parantesis.", TestUtil.compileError("print(1"));
        // The if is never closed by endif, so the script ends with the block still open.
        Assert.Contains("unclosed if/while/for/function", TestUtil.compileError("if (1)\nprint(1)"));
        Assert.Contains("Found else without matching if.", TestUtil.compileError("else\nendif"));
        // Print differs from print only by its capital letter, and it is still refused as a
        // variable name.
        Assert.Contains("Disallowed var name: Print", TestUtil.compileError("Print = 1"));
        // 99999999999 is larger than 2147483647, the largest 32-bit int, so the literal cannot be
        // read as one.
        Assert.Contains("Failed to parse integer.", TestUtil.compileError("a = 99999999999"));
        // The message carries the line where the error is.
        Assert.StartsWith("Line: 1\nSource: print(\"a\" b)", TestUtil.compileError("a = 1\nprint(\"a\" b)"));
        // A nested compile of the subexpression leaves the outer line's information in place.
        Assert.StartsWith("Line: 1\nSource: x = 5 +", TestUtil.compileError("a = 1\nx = 5 +"));
    }

    [Fact]
    public void OperatorsBindByLevel()
    {
        // Traced: 2 * 3 binds first, so both orders give 7. 10 - 3 - 2 groups to the left and
        // gives 5. 7 / 2 is integer division, giving 3. (6 & 3) | 8 is 2 | 8, which is 10. 6 ^ 3
        // is XOR, giving 5. a++ prints 7 and leaves 8, and a -= 1 brings it back to 7.
        Assert.Equal(new List<string> { "7", "7", "5", "3", "1", "True", "10", "5", "False", "True", "True", "ab", "7", "7" },
            TestUtil.printed("print(1 + 2 * 3)\nprint(2 * 3 + 1)\nprint(10 - 3 - 2)\nprint(7 / 2)\nprint(7 % 3)\n" +
                "print(1 + 2 == 3)\nprint((6 & 3) | 8)\nprint(6 ^ 3)\nprint((1 == 1) && (2 == 3))\nprint((1 == 2) || true)\n" +
                "print(true ^^ false)\nprint(\"a\" + \"b\")\na = 7\nprint(a++)\na -= 1\nprint(a)"));
        // Dividing by zero is caught as a machine error rather than a compile error.
        Assert.Equal("Division by zero detected.", TestUtil.machineError("print(1 / 0)"));
        // An int and a string are not added together; mixing them fails at run time.
        Assert.StartsWith("Operators must be of identical type", TestUtil.machineError("print(1 + \"a\")"));
        Assert.Equal("Undefined variable b.", TestUtil.machineError("print(b)"));
        // A negative literal, or an index holding an operator, stays whole on an operator's right.
        Assert.Equal(new List<string> { "2", "-15", "4" }, TestUtil.printed("print(5 + -3)\nprint(5 * -3)\nl = [1, 2, 3]\nprint(1 + l[1 + 1])"));
    }

    [Fact]
    public void NamesThatBeginWithAKeywordAreNames()
    {
        // nullable begins with null and funcy begins with func, yet both are read as ordinary
        // names.
        Assert.Equal(new List<string> { "1", "in" }, TestUtil.printed("nullable = 1\nprint(nullable)\nfunc funcy()\nprint(\"in\")\nendfunc\nfuncy()"));
    }

    [Fact]
    public void IfElsifElseTakeOneBranch()
    {
        // Traced per i: 0 prints zero and 1 prints one. 2 reaches the inner else and prints many,
        // and 3 prints big. if (0) skips its body, so 0 counts as false.
        Assert.Equal(new List<string> { "zero", "one", "many", "big", "done" },
            TestUtil.printed("for(i=0; i<4; i++)\nif (i == 0)\nprint(\"zero\")\nelsif (i == 1)\nprint(\"one\")\nelse\n" +
                "if (i == 3)\nprint(\"big\")\nelse\nprint(\"many\")\nendif\nendif\nendfor\nif (0)\nprint(\"never\")\nendif\nprint(\"done\")"));
        // A string is not accepted as an if-test, unlike an int such as 0 or 1.
        Assert.Equal("Invalid if-test.", TestUtil.machineError("if (\"a\")\nendif"));
    }

    [Fact]
    public void EndKeywordsAcceptCapitalLetters()
    {
        // endIf, endWhile, endFor and endFunc close their blocks like the lower-case forms; the
        // empty f compiles and is never called.
        Assert.Equal(new List<string> { "1", "2", "3" },
            TestUtil.printed("if (1)\nprint(1)\nendIf\ni = 2\nwhile(i < 3)\nprint(i++)\nendWhile\nfor(j=3; j<4; j++)\nprint(j)\nendFor\nfunc f()\nendFunc"));
    }

    [Fact]
    public void LoopsBreakAndContinue()
    {
        // i++ runs before continue, so the loop advances. Even values are skipped, and 9 is the
        // first odd value above 7, so it breaks before printing.
        Assert.Equal(new List<string> { "1", "3", "5", "7" },
            TestUtil.printed("i = 0\nwhile(true)\ni++\nif ((i % 2) == 0)\ncontinue\nendif\nif (i > 7)\nbreak\nendif\nprint(i)\nendwhile"));
        // In a for loop continue still runs i++, so 2 is skipped and the loop goes on to 3; break
        // at 5 then leaves the loop, and the code after it still runs.
        Assert.Equal(new List<string> { "0", "1", "3", "4", "done" },
            TestUtil.printed("for(i=0; i<10; i++)\nif (i == 2)\ncontinue\nendif\nif (i == 5)\nbreak\nendif\nprint(i)\nendfor\nprint(\"done\")"));
        // The inner loop restarts at j = 0 for each i; string() turns the ints into text so +
        // concatenates instead of adding.
        Assert.Equal(new List<string> { "00", "01", "10", "11" },
            TestUtil.printed("for(i=0; i<2; i++)\nfor(j=0; j<2; j++)\nprint(string(i) + string(j))\nendfor\nendfor"));
        // break is rejected when compiling, not when running.
        Assert.Contains("Can't break outside of loops.", TestUtil.compileError("break"));
    }

    [Fact]
    public void FunctionsRecurseAndReturn()
    {
        // fact(5) recurses down to 1 and returns 5 * 4 * 3 * 2 * 1 = 120. A function with no
        // return gives null, printed as <null>.
        Assert.Equal(new List<string> { "120", "<null>", "ab" },
            TestUtil.printed("func fact(n)\nif (n <= 1)\nreturn(1)\nendif\nreturn(n * fact(n - 1))\nendfunc\n" +
                "func nothing()\nendfunc\nfunc cat(a, b)\nreturn(a + b)\nendfunc\nprint(fact(5))\nprint(nothing())\nprint(cat(\"a\", \"b\"))"));
        // f takes one parameter, and the message gives the count passed and the count wanted.
        Assert.StartsWith("Incorrect number of parameters for f, got: 2, expected: 1.", TestUtil.machineError("func f(a)\nendfunc\nf(1, 2)"));
        // Calling a function that is never declared fails only when the call runs.
        Assert.Equal("Function not found: g.", TestUtil.machineError("g()"));
        // The error names the calling line, not a line of the call's new scope.
        Assert.Equal("g(1, 2)", Assert.Throws<MachineException>(() => TestUtil.printed("a = 1\ng(1, 2)")).m_machine.getCurrentLine().m_source);
        // return is refused when compiling if it lies outside every function.
        Assert.Contains("Can't return outside of functions.", TestUtil.compileError("return(1)"));
        // A func inside an if block is refused, even though the if would run.
        Assert.Contains("Functions must be declared on top level.", TestUtil.compileError("if (1)\nfunc f()\nendfunc\nendif"));
    }

    [Fact]
    public void ReturnFromInsideABlockLeavesTheCallersLoopIntact()
    {
        // return(true) leaves odd from inside its if block, and the caller's while loop must go on
        // with the next input for the level to be won.
        Level level = TestUtil.play(LevelLoader.LEVEL_ENUM.PROGRAMMING_IS_ODD,
            "func odd(a)\n  if ((a % 2) == 1)\n    return(true)\n  endif\n  return(false)\nendfunc\n" +
            "while(hasInput())\n  output(odd(input()))\nendwhile");
        Assert.Contains("Success!", level.m_userMachine.getTerminalMessages());
        // Traced: l[0] = 1 and l[1] = 2 each reach break, which leaves only the while. At l[2] =
        // 3, return exits while, for and the function together. The caller's k loop then ends
        // normally and done prints.
        Assert.Equal(new List<string> { "3", "done" },
            TestUtil.printed("func first(l)\nfor(i=0; i<l.length(); i++)\nwhile(true)\nif (l[i] > 2)\nreturn(l[i])\nendif\nbreak\nendwhile\nendfor\nendfunc\n" +
                "l = [1, 2, 3, 4]\nfor(k=0; k<1; k++)\nprint(first(l))\nendfor\nprint(\"done\")"));
    }

    [Fact]
    public void EvalRunsOneStatement()
    {
        // eval returns the value of its statement, so 1 + 2 prints 3.
        Assert.Equal(new List<string> { "3" }, TestUtil.printed("print(eval(\"1 + 2\"))"));
        // An empty string holds no statement, and eval wants exactly one.
        Assert.Equal("Eval only takes one statement.", TestUtil.machineError("eval(\"\")"));
        Assert.Equal("Can't run eval on null.", TestUtil.machineError("eval(null)"));
        // A compile fault inside the evaluated text is reported as a MachineException of type
        // MACHINE_EVAL_FAILED, not as a compile error of the outer script.
        Assert.Equal(GameException.GAME_EXCEPTION_TYPE.MACHINE_EVAL_FAILED,
            Assert.Throws<MachineException>(() => TestUtil.printed("eval(\"print(\")")).m_type);
    }

    [Fact]
    public void EvalOfTheExploitHacksTheTarget()
    {
        // Code that yields the exploit string hacks as the string itself does.
        Level level = TestUtil.play(LevelLoader.LEVEL_ENUM.HACKING_SIMPLE_EVAL, "send(\"exploit\", \"target\")");
        // Index 1 is the level's second machine, the one whose hacked flag decides the verdict
        // here.
        Assert.True(level.m_machines[1].getHacked());
        Assert.Contains("Success!", level.m_userMachine.getTerminalMessages());

        // Any other text reaches the target without hacking it, so the level reports failure.
        level = TestUtil.play(LevelLoader.LEVEL_ENUM.HACKING_SIMPLE_EVAL, "send(\"1\", \"target\")");
        Assert.Contains("Failure, target was not hacked.", level.m_userMachine.getTerminalMessages());

        // A target that is not eval-exploitable is only broken by a crash.
        level = TestUtil.play(LevelLoader.LEVEL_ENUM.TEST_LEVEL_CRASH, "send(\"exploit\", \"target\")");
        Assert.False(level.m_machines[1].getHacked());
    }

    [Fact]
    public void MachinesTalkOverTheNetwork()
    {
        Level level = new Level(LevelLoader.LEVEL_ENUM.SANDBOX_EMPTY);
        // Traced: nreceive runs before anything has arrived, so x and last print <null>. Echo
        // returns hi!, so y is hi! and last is echo. receive(z, "echo") then takes bye from echo's
        // broadcast. The level's verdict follows the printed lines.
        level.addMachine(new UserMachine(),
            "nreceive(x, \"\")\nprint(x)\nprint(last)\nsend(\"hi\", \"echo\")\nreceive(y, \"\")\nprint(y)\nprint(last)\nreceive(z, \"echo\")\nprint(z)");
        // last holds the sender of the latest message, so the reply goes back to whoever sent it.
        level.addMachine(new Machine("echo"), "receive(a, \"\")\nsend(a + \"!\", last)\nbroadcast(\"bye\")");
        // The broadcast also reaches this machine, which names echo as its sender.
        level.addMachine(new Machine("listener"), "receive(m, \"echo\")\nprint(m + \" from \" + last)");
        level.reset();
        level.run();
        Assert.Equal(new List<string> { "<null>", "<null>", "hi!", "echo", "bye", "Failure, echo was not hacked." },
            level.m_userMachine.getTerminalMessages());
        Assert.Equal(new List<string> { "bye from echo" }, level.m_machines[2].getTerminalMessages());

        Assert.Equal("Machine not found: nobody", TestUtil.machineError("send(\"x\", \"nobody\")"));
        // A null target is rejected as a string, before any machine lookup.
        Assert.Equal("Invalid value attempted to be used as string <null>.", TestUtil.machineError("send(\"x\", null)"));
    }

    [Fact]
    public void BuffersPointersAndTokens()
    {
        // Traced: insert at offset 2 writes ab,cd and leaves p at 7. token(",") from 2 returns ab
        // and moves q past the comma to 5. q + 3 gives offset 8 without moving q. Searching for x
        // finds nothing, so null is returned. clear() refills the buffer with spaces.
        Assert.Equal(new List<string> { "7", "< Buffer length: 10 data: \"  ab,cd   \" >", "ab", "5", "8", "True", "10", "<null>", "< Buffer length: 10 data: \"          \" >" },
            TestUtil.printed("b = buffer(10)\np = b[2]\np.insert(\"ab,cd\")\nprint(p.offset())\nprint(b)\nq = b[2]\nprint(q.token(\",\"))\n" +
                "print(q.offset())\nprint((q + 3).offset())\nprint(q.base() == b)\nprint(b.length())\nprint(q.token(\"x\"))\nb.clear()\nprint(b)"));
        // b[0] - 1 is offset -1, and the fault appears only when token uses it.
        Assert.StartsWith("BufferPtr offset is out of bounds: -1", TestUtil.machineError("b = buffer(3)\np = b[0] - 1\np.token(\",\")"));
        // insert works only on a pointer such as b[0], not on the buffer itself.
        Assert.Equal("Variable must be a bufferptr.", TestUtil.machineError("b = buffer(3)\nb.insert(\"a\")"));
        // b[0] gives a pointer, so a buffer cannot be assigned through an index.
        Assert.EndsWith("can't be assigned by index.", TestUtil.machineError("b = buffer(3)\nb[0] = 5"));
        // A token longer than one character is skipped whole.
        Assert.Equal(new List<string> { "ab", "cd" },
            TestUtil.printed("b = buffer(8)\np = b[0]\np.insert(\"ab::cd::\")\np = b[0]\nprint(p.token(\"::\"))\nprint(p.token(\"::\"))"));
    }

    [Fact]
    public void ListsGrowShrinkAndCompare()
    {
        // Traced: add(4, 5) appends both, giving length 5. remove(0) drops the 3, giving [1, 2, 4,
        // 5]. l[1] = 9 makes [1, 9, 4, 5], which equals m element by element.
        Assert.Equal(new List<string> { "5", "1", "< List length: 4 data: [1, 9, 4, 5] >", "True", "0" },
            TestUtil.printed("l = [3, 1, 2]\nl.add(4, 5)\nprint(l.length())\nl.remove(0)\nprint(l[0])\nl[1] = 9\nprint(l)\n" +
                "m = [1, 9, 4, 5]\nprint(l == m)\nprint([].length())"));
        // Index 10 is past the end of a one-element list, so reading it fails at run time.
        Assert.StartsWith("10 is not a valid index in", TestUtil.machineError("l = [1]\nprint(l[10])"));
        Assert.StartsWith("Can't apply method add on", TestUtil.machineError("l = 1\nl.add(2)"));
        Assert.Equal("Can't get length of <null>.", TestUtil.machineError("l = null\nprint(l.length())"));
        // List literals inside a call, null elements, and true as the index 1.
        Assert.Equal(new List<string> { "True", "True", "< List length: 2 data: [1, <null>] >", "6" },
            TestUtil.printed("print([1, 2] == [1, 2])\nl = [1, null]\nm = [1, null]\nprint(l == m)\nprint(l)\nl = [5, 6]\nprint(l[true])"));
    }
}
