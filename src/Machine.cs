/*
 * Runs a compiled program one statement per execute() call, for one named machine in a game
 * network. Each Scope holds an execution pointer and variables. The root scope runs the program,
 * and each active function call pushes another scope on m_scopes. A single flow stack, m_flow,
 * records the open if, while, for and call blocks so that closing statements can check and unwind
 * them. Statements signal control changes by returning FlowChange values, which execute() turns
 * into pointer jumps using scanForNext. Statements can also queue function calls, which later
 * steps start and whose results go back to the calling scope. Sleep conditions, the hacked flag,
 * input and output buffers and a Network inbox are shared by all of these steps.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class Machine
{
    public enum MACHINE_CAPABILITY
    {
        SECRETS,
        THINK,
        SAY,
        DBAUTH
    }
    public enum MACHINE_STATE
    {
        RUNNING,
        SLEEPING,
        DONE
    }

    /// <summary>
    /// Default cap on execute() calls per executeUntilDone run; passing -1 there removes the cap.
    /// </summary>
    public const int EXECLIMIT = 10000;

    private bool m_trace = false;
    /// <summary>
    /// When true, a MachineException thrown by a statement puts the machine into the hacked state
    /// instead of propagating to the caller.
    /// </summary>
    private bool m_crashHack = false;
    private bool m_evalExploitable = true;
    private string m_name;
    /// <summary>
    /// While set, execute() and getState() report DONE without running anything.
    /// </summary>
    private bool m_hacked = false;

    private CompiledCode m_code;

    /// <summary>
    /// Number of execute() calls made by the most recent executeUntilDone run.
    /// </summary>
    private int m_execed;

    private List<object> m_output = new List<object>();
    /// <summary>
    /// Consumed front-first by getInput.
    /// </summary>
    private List<object> m_input = new List<object>();

    private List<string> m_terminalMessages = new List<string>();

    /// <summary>
    /// Non-null while the machine waits; execute() asks it each step whether to keep waiting.
    /// </summary>
    private CompilerUtils.Wait m_sleepCond = null;
    /// <summary>
    /// Used whenever no function call is active; m_scopes holds one scope per active call, with the
    /// innermost call last.
    /// </summary>
    private Scope m_rootScope = new Scope(0);
    private List<Scope> m_scopes = new List<Scope>();
    /// <summary>
    /// One stack shared by every scope; a call pushes FUNCTION_CALL so that RETURN knows how far to
    /// unwind.
    /// </summary>
    private List<CompilerUtils.FLOW> m_flow = new List<CompilerUtils.FLOW>();
    private Network m_network = null;

    /// <summary>
    /// Inbox filled by Network.Message.deliver.
    /// </summary>
    private List<Network.Message> m_messages = new List<Network.Message>();

    /// <summary>
    /// Shared seed base for every machine's secrets; it stays -1 until updateTimestamp runs.
    /// </summary>
    public static int m_timestamp = -1;

    public Machine(String name = "machine")
    {
        m_name = name;
        resetAll();
    }

    /// <summary>
    /// Sets only the code: no reset runs and the name stays null.
    /// </summary>
    public Machine(CompiledCode code)
    {
        m_code = code;
    }

    /// <summary>
    /// Fluent setters return this so that they can be chained after construction.
    /// </summary>
    public Machine withEvalExploitable(bool s)
    {
        m_evalExploitable = s;
        return this;
    }

    public Machine withCrashHackable(bool s)
    {
        m_crashHack = s;
        return this;
    }

    public static void updateTimestamp()
    {
        // Re-seeds every machine's secrets at once, so getSecret results change after each call.
        m_timestamp = DateTime.Now.GetHashCode();
    }

    /// <summary>
    /// Added to the secret seed so that machines with different offsets draw different strings for
    /// the same number.
    /// </summary>
    protected int m_secretOffset = 0; 
    /// <summary>
    /// Deterministic for a given timestamp, number and offset: the seed is m_timestamp + s*100 +
    /// offset, so s=2 on a UserMachine (offset 50) seeds with m_timestamp + 250 and returns the
    /// same string on every call until updateTimestamp.
    /// </summary>
    public string getSecret(int s)
    {
        // Compute a secret string based on the secret num.
        System.Random rand = new System.Random(m_timestamp + s * 100 + m_secretOffset);
        // Random.Next() is non-negative, so the length is 5 to 14.
        int size = rand.Next() % 10 + 5;
        String ret = String.Empty;
        for(int i = 0; i < size; i++)
        {
            // Each character lies in FIRST_CHAR up to FIRST_CHAR + CHAR_RANGE - 1.
            int ch = rand.Next() % CompilerUtils.CHAR_RANGE + CompilerUtils.FIRST_CHAR;
            ret += (char)ch;
        }
        return ret;
    }

    /// <summary>
    /// Drops the code, the network link and pending terminal messages, then clears runtime state
    /// through softReset.
    /// </summary>
    public void resetAll()
    {
        m_code = null;
        m_network = null;
        m_terminalMessages.Clear();
        softReset();
    }

    public void softReset(bool hacked = false)
    {
        m_scopes.Clear();
        m_rootScope.reset();
        m_sleepCond = null;
        m_flow.Clear();
        m_messages.Clear();
        m_output.Clear();
        m_input.Clear();
        m_hacked = hacked;

        if (m_hacked)
        {
            if(m_trace)
            {
                Debug.Log(m_name + " hacked!");
            }
            m_terminalMessages.Add("Remote terminal protocol daemon starting");
        } 
    }

    public String getName()
    {
        return m_name;
    }

    public void insertCode(CompiledCode code)
    {
        softReset();
        m_code = code;
    }

    public void addToTerminalMessages(string o)
    {
        m_terminalMessages.Add(o);
    }

    /// <summary>
    /// Hands over the current list and starts a fresh one, so each message is returned exactly once
    /// and the caller owns the returned list.
    /// </summary>
    public List<string> getTerminalMessages()
    {
        List<string> ret = m_terminalMessages;
        m_terminalMessages = new List<string>();
        return ret;
    }

    public void addToOutput(object o)
    {
        m_output.Add(o);
    }

    /// <summary>
    /// Same hand-over as getTerminalMessages: each output item is returned once.
    /// </summary>
    public List<object> getOutput()
    {
        List<object> ret = m_output;
        m_output = new List<object>();
        return ret;
    }

    /// <summary>
    /// Inside a function call this returns only that call's locals, not the root variables.
    /// </summary>
    public Dictionary<string, object> getVariables()
    {
        return this.getScope().m_vars;
    }

    public int getExeced()
    {
        return m_execed;
    }

    public bool getHacked()
    {
        return m_hacked;
    }

    public void setHacked(bool h)
    {
        m_hacked = h;
    }

    public CompiledCode getCode()
    {
        return m_code;
    }

    public void setEvalExploit(bool s)
    {
        m_evalExploitable = s;
    }

    public bool getEvalExploit()
    {
        return m_evalExploitable;
    }

    /// <summary>
    /// Returns null once the pointer has run past the end; getCodeLine also rejects negative
    /// pointers.
    /// </summary>
    public Line getCurrentLine()
    {
        Scope scope = getScope();
        if (scope.m_execPtr < m_code.lines.Count)
        {
            return m_code.lines[scope.m_execPtr];
        }
        return null;
    }

    /// <summary>
    /// Requires code to be loaded and the pointer to be on a valid line, since it indexes without a
    /// bounds check.
    /// </summary>
    public void debug(string msg)
    {
        Scope scope = getScope();
        Debug.Log(m_name + ":" + m_code.lines[scope.m_execPtr].m_line + " - " + msg);
    }

    /// <summary>
    /// Keeps the caller's list itself, and getInput removes items from it.
    /// </summary>
    public void setInput(List<object> input)
    {
        m_input = input;
    }

    /// <summary>
    /// Works first in, first out; it throws MACHINE_INPUT_ERROR when the input is null or empty.
    /// </summary>
    public object getInput()
    {
        if (m_input == null || m_input.Count == 0)
        {
            throw new MachineException("No input available.", this,
                GameException.GAME_EXCEPTION_TYPE.MACHINE_INPUT_ERROR);
        }
        object ret = m_input[0];
        m_input.RemoveAt(0);
        return ret;

    }

    public Line getCodeLine()
    {
        Scope scope = getScope();
        if (0 <= scope.m_execPtr && scope.m_execPtr < m_code.lines.Count)
        {
            return m_code.lines[scope.m_execPtr];
        }
        return null;
    }

    /// <summary>
    /// The base machine has no capabilities; subclasses override this.
    /// </summary>
    public virtual List<MACHINE_CAPABILITY> getCapabilities()
    {
        return new List<MACHINE_CAPABILITY>();
    }

    public bool hasCapability(MACHINE_CAPABILITY c)
    {
        return getCapabilities().Contains(c);
    }

    public bool hasInput()
    {
        return m_input.Count != 0;
    }

    /// <summary>
    /// Moves the current scope's pointer (starting with the current line) down or up until it finds
    /// a statement type in t at nesting depth zero, and leaves the pointer on it. Types in anti
    /// raise the depth and types in downCount (t by default) lower it. Example: scanning down for
    /// EndIf with anti If across "If, EndIf, EndIf" gives depth 1, then 0, then a return on the
    /// second EndIf. It throws if either end of the code is passed.
    /// </summary>
    public System.Type scanForNext(List<System.Type> t, List<System.Type> anti, List<System.Type> downCount = null, bool down = true)
    {
        if(downCount == null)
        {
            downCount = t;
        }
        int numMatch = 0;
        Scope scope = getScope();
        while (scope.m_execPtr < m_code.lines.Count && scope.m_execPtr >= 0)
        {
            // Inside a nested block, target types only close the block and never match; the same
            // line can still open a new level below.
            if (numMatch > 0)
            {
                if (downCount.Contains(m_code.lines[scope.m_execPtr].m_statement.GetType()))
                {
                    numMatch--;
                }
            }
            else
            if (t.Contains(m_code.lines[scope.m_execPtr].m_statement.GetType()))
            {
                return m_code.lines[scope.m_execPtr].m_statement.GetType();
            }
            if (anti != null && anti.Contains(m_code.lines[scope.m_execPtr].m_statement.GetType()))
            {
                numMatch++;
            }
            if (down)
            {
                scope.m_execPtr++;
            }
            else
            {
                scope.m_execPtr--;
            }
        }
        throw new MachineException("Could not find flow control element.", this,
            GameException.GAME_EXCEPTION_TYPE.MACHINE_FLOW_ERROR);
    }

    /// <summary>
    /// Returns NONE on an empty stack so that callers can compare without checking the count.
    /// </summary>
    public CompilerUtils.FLOW getTopFlow()
    {
        if (m_flow.Count == 0)
        {
            return CompilerUtils.FLOW.NONE;
        }
        return m_flow[m_flow.Count - 1];
    }

    /// <summary>
    /// Discards the markers above the innermost FOR or WHILE, leaving the loop marker on top; it
    /// throws if the stack holds no loop.
    /// </summary>
    private void popUntilLoop()
    {
        while (getTopFlow() != CompilerUtils.FLOW.FOR && getTopFlow() != CompilerUtils.FLOW.WHILE && getTopFlow() != CompilerUtils.FLOW.NONE)
        { 
            popTopFlow();
        }
        if (getTopFlow() == CompilerUtils.FLOW.NONE)
        {
            throw new MachineException("Couldn't find for/while in stack.", this,
                GameException.GAME_EXCEPTION_TYPE.MACHINE_FLOW_ERROR);
        }
    }

    /// <summary>
    /// Requires a non-empty stack.
    /// </summary>
    private void popTopFlow()
    {
        if (m_trace)
        {
            Debug.Log("popping");
            Debug.Log(getTopFlow());
        }
        m_flow.RemoveAt(m_flow.Count - 1);
        if (m_trace)
        {
            Debug.Log(getTopFlow());
        }
    }

    public void popScope()
    {
        m_scopes.RemoveAt(m_scopes.Count - 1);
    }

    public void addScope()
    {
        m_scopes.Add(new Scope(0));
    }

    public Scope getScope()
    {
        if (m_scopes.Count > 0)
        {
            return m_scopes[m_scopes.Count - 1];
        }
        return m_rootScope;
    }

    /// <summary>
    /// Queued in the current scope; the next execute() starts the oldest queued call before running
    /// any line.
    /// </summary>
    public void registerFunctionCall(CompilerUtils.FlowChange fc)
    {
        getScope().m_functionCalls.Add(fc);
    }

    /// <summary>
    /// Results are taken oldest first; check hasFunctionResult first, because indexing an empty
    /// list throws.
    /// </summary>
    public List<object> getFunctionResult()
    {
        Scope scope = getScope();
        List<object> ret = scope.m_functionResults[0];
        scope.m_functionResults.RemoveAt(0);
        return ret;
    }

    public bool hasFunctionResult()
    {
        return getScope().m_functionResults.Count > 0;
    }

    public void addFunctionResult(List<object> ret)
    {
        getScope().m_functionResults.Add(ret);
    }

    /// <summary>
    /// Looks only in the current scope, so a function body cannot read the root variables; it
    /// throws MACHINE_VAR_NOT_FOUND.
    /// </summary>
    public object getVar(string name)
    {
        Scope scope = getScope();
        if (!scope.m_vars.ContainsKey(name))
        {
            throw new MachineException("Undefined variable " + name + ".", this,
                GameException.GAME_EXCEPTION_TYPE.MACHINE_VAR_NOT_FOUND);
        }
        return scope.m_vars[name];
    }

    public void resetLineMemory()
    {
        getScope().resetLineMemory();
    }

    public void storeVar(string name, object v)
    {
        Scope scope = getScope();

        if(m_trace)
        {
            debug((v != null ? v.ToString() : CompilerUtils.NULL_STRING) + " stored as " + name);
        }
        scope.m_vars[name] = v;
    }

    /// <summary>
    /// Runs one step in this order: the hacked check, the sleep check, the end-of-code check, any
    /// queued function call, and otherwise the current line followed by the handling of its flow
    /// result.
    /// </summary>
    public MACHINE_STATE execute(bool trace = false)
    {
        // Captured before any scope push or pop, so the rest of the step keeps working on this
        // scope even after a call starts or returns.
        Scope scope = getScope();
        m_trace = trace;
        if(m_hacked)
        {
            return MACHINE_STATE.DONE;
        }
        if (m_sleepCond != null)
        {
            if (m_sleepCond.shouldWait(this))
            {
                return MACHINE_STATE.SLEEPING;
            }
            m_sleepCond = null;
            // A wait set by the last line leaves the pointer past the end, so waking can finish
            // the program.
            if (scope.m_execPtr >= m_code.lines.Count)
            {
                return MACHINE_STATE.DONE;
            }
        }
        if (m_code == null || scope.m_execPtr >= m_code.lines.Count)
        {
            return MACHINE_STATE.DONE;
        }

        if(m_trace)
        {
            if (scope.m_execPtr < m_code.lines.Count)
            {
                debug(m_code.lines[scope.m_execPtr].m_source);
            }
        }

        if(scope.m_functionCalls.Count > 0)
        {
            List<object> args = new List<object>();
            CompilerUtils.FlowChange fc = scope.m_functionCalls[0];
            // Arguments are evaluated in the caller's scope before the call's scope exists.
            foreach(NonFlowStatement nfs in fc.m_params)
            {
                args.Add(nfs.exec(this));
            }
            if(!m_code.m_entryPoints.ContainsKey(fc.m_funcName))
            {
                throw new MachineException("Function not found: " + fc.m_funcName + ".", this,
                    GameException.GAME_EXCEPTION_TYPE.MACHINE_FUNCTION_NOT_FOUND);
            }
            Function fndef = m_code.m_entryPoints[fc.m_funcName];
            if (fndef.m_fs.m_parameters.Count != args.Count)
            {
                throw new MachineException("Incorrect number of parameters for " +
                    fc.m_funcName + ", got: " + args.Count + ", expected: " + fndef.m_fs.m_parameters.Count + ".", this,
                    GameException.GAME_EXCEPTION_TYPE.MACHINE_MALFORMED_CALL);
            }
            // Both checks run in the caller's scope, so an error names the calling line.
            addScope();
            m_flow.Add(CompilerUtils.FLOW.FUNCTION_CALL);
            Scope funcScope = getScope();
            // m_line is the declaration line; the body starts on the next line.
            funcScope.m_execPtr = fndef.m_line + 1;
            for (int i = 0; i < args.Count; i++)
            {
                // storeVar writes to the top scope, which is now the call's scope, so parameters
                // become its locals.
                storeVar(fndef.m_fs.m_parameters[i].getVarName(), args[i]);
            }
            // Removed from the caller's queue only after setup succeeds.
            scope.m_functionCalls.RemoveAt(0);
            return MACHINE_STATE.RUNNING;
        }
        else
        {
            object statementResult = null;
            try
             {
                statementResult = m_code.lines[scope.m_execPtr].exec(this);
            }
            catch(FunctionCallSignal e)
            {
                // The line queued a call. The pointer is not advanced and line memory is kept, so
                // once the call returns the same line runs again and reads its result.
                return MACHINE_STATE.RUNNING;
            }
            catch (HackedSignal e)
            {
                // The machine becomes hacked; the step still finishes, and getState then reports
                // DONE.
                softReset(true);
            }
            catch(MachineException me)
            {
                if(m_crashHack)
                {
                    softReset(true);
                }
                else
                {
                    throw me;
                }
            }
     
            // Resetting after a For line would also clear m_reEntry, which the FOR branch below
            // reads to choose between inc and init; that branch resets line memory itself.
            if (!(m_code.lines[scope.m_execPtr].m_statement is ForStatement))
            {
                resetLineMemory();
            }
            // Advanced before flow handling, so the handlers below work relative to the following
            // line, which is why they use the -1 and -2 offsets.
            scope.m_execPtr++;
            // Set when NOT_IF lands on an Elsif that must be evaluated, which stops the Elsif skip
            // at the end of the step.
            bool dontScan = false;
            if (statementResult != null)
            {
                if (statementResult is CompilerUtils.FlowChange)
                {
                    CompilerUtils.FlowChange fc = (CompilerUtils.FlowChange)statementResult;
                    CompilerUtils.FLOW flow = fc.m_fl;
                    if (flow == CompilerUtils.FLOW.IF)
                    {
                        // A true condition followed directly by Elsif means an empty body, so the
                        // whole chain is skipped past its EndIf without pushing a marker.
                        if (m_code.lines.Count > scope.m_execPtr && m_code.lines[scope.m_execPtr].m_statement is ElsifStatement)
                        {
                            scanForNext(new List<System.Type>() { typeof(EndIfStatement) },
                                new List<System.Type>() { typeof(IfStatement) }, new List<System.Type>() { typeof(EndIfStatement) });
                            scope.m_execPtr++;
                        }
                        else
                        { 
                            // Lets a later Else or EndIf check that it belongs to a taken branch.
                            m_flow.Add(flow);
                        }
                    } else if (flow == CompilerUtils.FLOW.NOT_IF)
                    {
                        // A false condition jumps to the next Else, Elsif or EndIf of the same
                        // chain. Nested Ifs are skipped, and only EndIf closes them, so the Else
                        // and Elsif lines inside them are ignored.
                        if (scanForNext(new List<System.Type>() { typeof(ElseStatement), typeof(EndIfStatement), typeof(ElsifStatement) },
                            new List<System.Type>() { typeof(IfStatement) }, new List<System.Type>() { typeof(EndIfStatement) }) == typeof(ElseStatement))
                        {
                            // Landing on Else enters the else body past the Else line, so its
                            // EndIf needs a marker to pop.
                            m_flow.Add(flow);
                        }
                        // An Elsif is left under the pointer so that its condition runs next step;
                        // an EndIf is stepped over with nothing pushed.
                        if (m_code.lines[scope.m_execPtr].m_statement is ElsifStatement)
                        {
                            dontScan = true;
                        }
                        else
                        {
                            scope.m_execPtr++;
                        }
                        
                    }
                    else if (flow == CompilerUtils.FLOW.ELSE)
                    {
                        // Reaching Else by normal flow means a taken branch's body has ended, so
                        // the rest of the chain is skipped to past its EndIf.
                        if (getTopFlow() != CompilerUtils.FLOW.IF)
                        {
                            throw new MachineException("Invalid flow state.", this,
                                GameException.GAME_EXCEPTION_TYPE.MACHINE_FLOW_CRITICAL_ERROR);
                        }
                        popTopFlow();
                        scanForNext(new List<System.Type>() { typeof(EndIfStatement) },
                            new List<System.Type>() { typeof(IfStatement) });
                        scope.m_execPtr++;
                    }
                    else if (flow == CompilerUtils.FLOW.ENDIF)
                    {
                        CompilerUtils.FLOW prev = getTopFlow();
                        if (prev != CompilerUtils.FLOW.IF && prev != CompilerUtils.FLOW.NOT_IF)
                        {
                            throw new MachineException("Invalid flow state.", this,
                                GameException.GAME_EXCEPTION_TYPE.MACHINE_FLOW_CRITICAL_ERROR);
                        }
                        popTopFlow();
                    }
                    else if (flow == CompilerUtils.FLOW.WHILE)
                    {
                        m_flow.Add(flow);
                    }
                    else if (flow == CompilerUtils.FLOW.WHILE_JUMP)
                    {
                        // Comes from EndWhile. The pointer sits one past it, so -2 starts the
                        // upward scan just above the EndWhile; starting on it would count it as
                        // nested and skip the matching While. Example: While on 3 and EndWhile on
                        // 7 give a pointer of 8, then 6, then a scan up to 3.
                        if(getTopFlow() != CompilerUtils.FLOW.WHILE)
                        {
                            throw new MachineException("Invalid flow state", this,
                                GameException.GAME_EXCEPTION_TYPE.MACHINE_FLOW_CRITICAL_ERROR);
                        }
                        // The While line runs again next step and pushes a new marker only if its
                        // condition still holds.
                        popTopFlow();
                        scope.m_execPtr -= 2;
                        scanForNext(new List<System.Type>() { typeof(WhileStatement) }, 
                            new List<System.Type>() { typeof(EndWhileStatement) }, null, false);
                    }
                    else if (flow == CompilerUtils.FLOW.END_WHILE)
                    {
                        // Jumps from the line after the While to past its matching EndWhile, with
                        // nested Whiles raising the depth.
                        scanForNext(new List<System.Type>() { typeof(EndWhileStatement) },
                            new List<System.Type>() { typeof(WhileStatement) });
                        scope.m_execPtr++;
                    }
                    else if (flow == CompilerUtils.FLOW.SUSPEND)
                    {
                        m_sleepCond = new CompilerUtils.Sleep(1);
                        // Stepping back makes the suspending line run again once the sleep ends.
                        scope.m_execPtr--;
                    }
                    else if (flow == CompilerUtils.FLOW.FOR)
                    {
                        try
                        {
                            // The pointer is already past the For line, so -1 addresses it.
                            ForStatement fs = (ForStatement)m_code.lines[scope.m_execPtr - 1].m_statement;
                            // m_reEntry is set by FOR_JUMP, so the first arrival initialises and
                            // each later arrival increments before the condition is tested.
                            if (scope.m_reEntry)
                            {
                                fs.inc(this);
                            }
                            else
                            { 
                                fs.init(this);
                            }
                            if (fs.cond(this))
                            {
                                m_flow.Add(flow);
                            }
                            else
                            {
                                // A false condition skips to past the matching EndFor, with nested
                                // Fors raising the depth.
                                scanForNext(new List<System.Type>() { typeof(EndForStatement) }, new List<System.Type>() { typeof(ForStatement) });
                                scope.m_execPtr++;
                            }
                            scope.m_reEntry = false;
                            resetLineMemory();
                        }
                        catch(FunctionCallSignal fcs)
                        {
                            // init, inc or cond queued a call, so the For line is re-run with its
                            // line memory intact, including m_reEntry.
                            scope.m_execPtr--;
                            return MACHINE_STATE.RUNNING;
                        }
                    }
                    else if (flow == CompilerUtils.FLOW.FOR_JUMP) {
                        if (getTopFlow() != CompilerUtils.FLOW.FOR)
                        {
                            throw new MachineException("Invalid flow state.", this,
                                GameException.GAME_EXCEPTION_TYPE.MACHINE_FLOW_CRITICAL_ERROR);
                        }
                        // Same -2 offset as WHILE_JUMP, so the scan up from just above the EndFor
                        // finds the matching For.
                        scope.m_execPtr -= 2;
                        scanForNext(new List<System.Type>() { typeof(ForStatement) }, new List<System.Type>() {
                            typeof(EndForStatement)
                        }, null, false);
                        scope.m_reEntry = true;
                        popTopFlow();
                        
                    }
                    else if (flow == CompilerUtils.FLOW.BREAK)
                    {
                        // Leaves the loop marker on top, then scans from the line after Break to
                        // the first EndFor or EndWhile at depth zero, steps past it and pops that
                        // marker.
                        popUntilLoop();
                        scanForNext(new List<System.Type>() { typeof(EndForStatement), typeof(EndWhileStatement) }, new List<System.Type>() { typeof(ForStatement), typeof(WhileStatement) });
                        scope.m_execPtr++;
                        popTopFlow();
                    }
                    else if (flow == CompilerUtils.FLOW.CONTINUE)
                    {
                        popUntilLoop();
                        // Scans up from the Continue line itself to the enclosing For or While.
                        scope.m_execPtr--;
                        scanForNext(new List<System.Type>() { typeof(ForStatement), typeof(WhileStatement) }, 
                            new List<System.Type>() { typeof(EndForStatement), typeof(EndWhileStatement) }, null, false);
                        if (m_code.lines[scope.m_execPtr].m_statement is ForStatement)
                        {
                            ForStatement fs = (ForStatement)m_code.lines[scope.m_execPtr].m_statement;
                            // A For is incremented and tested here rather than re-run, because
                            // re-running it would initialise it again.
                            fs.inc(this);
                            if (fs.cond(this))
                            {
                                scope.m_execPtr++;
                            }
                            else
                            {
                                // Starting one past the For keeps the For itself out of the depth
                                // count, so the scan stops at its own EndFor.
                                scope.m_execPtr++;
                                scanForNext(new List<System.Type>() { typeof(EndForStatement) },
                                    new List<System.Type>() { typeof(ForStatement) });
                                popTopFlow();
                                scope.m_execPtr++;
                            }
                        }
                        else
                        {
                            // A While loses its marker and is re-evaluated next step, where it
                            // pushes again if still true.
                            popTopFlow();
                        }
                    }
                    else if (flow == CompilerUtils.FLOW.FUNCTION_DECLARE)
                    {
                        // Running into a declaration skips its body, since bodies run only through
                        // calls; declarations are not nested, so no anti types are given.
                        scanForNext(new List<System.Type>() { typeof(EndFunctionStatement) }, null);
                        scope.m_execPtr++;
                    }
                    else if (flow == CompilerUtils.FLOW.RETURN)
                    {
                        // The call's scope is dropped before the result is stored, so the result
                        // goes to the caller's scope. The blocks the call left open go with it.
                        while (getTopFlow() != CompilerUtils.FLOW.FUNCTION_CALL)
                        {
                            popTopFlow();
                        }
                        popTopFlow();
                        popScope();
                        addFunctionResult(fc.m_returnVals);
                    }
                    else if (flow == CompilerUtils.FLOW.END_FUNCTION)
                    {
                        popTopFlow();
                        popScope();
                        // Falling off the end of a body gives the caller a one-element result
                        // holding null.
                        addFunctionResult(new List<object>() { null });
                    }
                    else
                    {
                        throw new MachineException("Unhandled flow control.", this,
                                GameException.GAME_EXCEPTION_TYPE.MACHINE_FLOW_CRITICAL_ERROR);
                    }
                }
                else if (statementResult is CompilerUtils.Wait)
                {
                    // The pointer has already advanced, so execution resumes at the next line when
                    // the wait ends.
                    m_sleepCond = (CompilerUtils.Wait)statementResult;
                }
            }

            // Reaching an Elsif after any other line means a taken branch has just ended. The
            // pointer skips to the chain's Else or EndIf, whose own flow then pops the IF marker.
            if (m_code.lines.Count > scope.m_execPtr && !dontScan && m_code.lines[scope.m_execPtr].m_statement is ElsifStatement)
            {
                scope.m_execPtr++;
                scanForNext(new List<System.Type>() { typeof(ElseStatement), typeof(EndIfStatement) },
                    new List<System.Type>() { typeof(IfStatement) },
                    new List<System.Type>() { typeof(EndIfStatement) });
            }

            return getState();
        }
    }

    /// <summary>
    /// Repeats execute() until DONE. Unless ignoreWait is set, it stops after the first step that
    /// leaves a sleep condition; with it set, the waiting steps keep running and count toward the
    /// limit. It throws once m_execed exceeds execLimit, unless the limit is -1.
    /// </summary>
    public MACHINE_STATE executeUntilDone(bool ignoreWait = false, int execLimit = EXECLIMIT, bool trace = false)
    {
        m_execed = 0;
        m_trace = trace;
        bool keepGoing = true;
        while (keepGoing)
        {
            keepGoing = execute(trace) != MACHINE_STATE.DONE;
            if(m_trace)
            { 
                Debug.Log(keepGoing);
            } 
            m_execed++;
            if (m_execed > execLimit && execLimit != -1)
            {
                throw new MachineException("Execution limit of " + execLimit + " broken.", this,
                    GameException.GAME_EXCEPTION_TYPE.MACHINE_NUM_EXEC_BROKEN);
            }
            if (!ignoreWait && m_sleepCond != null)
            {
                keepGoing = false;
            }
        }
        return getState();
    }

    /// <summary>
    /// Priority: hacked, then sleeping, then running while the pointer is inside the code.
    /// </summary>
    public MACHINE_STATE getState()
    {
        Scope scope = getScope();
        if(m_hacked)
        {
            return MACHINE_STATE.DONE;
        }
        if (m_sleepCond != null)
        {
            return MACHINE_STATE.SLEEPING;
        }
        if(m_code != null && scope.m_execPtr < m_code.lines.Count)
        {
            return MACHINE_STATE.RUNNING;
        }
        return MACHINE_STATE.DONE;
    }

    /// <summary>
    /// Registers under this machine's name, replacing any machine already registered under it.
    /// </summary>
    public void setNetwork(Network n)
    {
        m_network = n;
        m_network.addMachine(this);
    }

    public void addMessageToQueue(Network.Message m)
    {
        m_messages.Add(m);
    }

    /// <summary>
    /// Returns the live inbox, not a copy.
    /// </summary>
    public List<Network.Message> getMessageQueue()
    {
        return m_messages;
    }

    /// <summary>
    /// Removes and returns the oldest message from the named sender, leaving the others in order;
    /// it returns null if there is none.
    /// </summary>
    public Network.Message getMessage(string machine)
    {
        for (int i = 0; i < m_messages.Count; i++)
        {
            if(m_messages[i].source.getName().Equals(machine))
            {
                Network.Message ret = m_messages[i];
                m_messages.RemoveAt(i);
                return ret;
            }
        }
        return null;
    }

    /// <summary>
    /// Removes and returns the oldest message, or returns null when the inbox is empty.
    /// </summary>
    public Network.Message getMessage()
    {

        Network.Message msg = null;
        if (m_messages.Count > 0)
        {
            msg = m_messages[0];
            m_messages.RemoveAt(0);
        }
        return msg;
    }

    /// <summary>
    /// An empty destination lets the network choose the recipient.
    /// </summary>
    public void sendMessage(string msg, string destination)
    {
        if (m_network == null)
        {
            throw new MachineException("No network defined.", this,
                GameException.GAME_EXCEPTION_TYPE.MAHCINE_NETWORK_ERROR);
        }
        m_network.send(destination, msg, this);
    }

    public void broadcastMessage(string msgContent)
    {
        m_network.broadcast(msgContent, this);
    }
}

/// <summary>
/// The name "hacker" and an offset of 50 seed its secrets differently from machines using offset 0.
/// </summary>
public class UserMachine : Machine
{
    public UserMachine() : base("hacker")
    {
        m_secretOffset = 50;
    }

    public override List<MACHINE_CAPABILITY> getCapabilities()
    {
        return new List<MACHINE_CAPABILITY>();
    }
}

/// <summary>
/// Capabilities are whatever withCapability added, duplicates included; getCapabilities returns the
/// live list.
/// </summary>
public class SpecialMachine : Machine
{
    List<MACHINE_CAPABILITY> m_capabilities = new List<MACHINE_CAPABILITY>();
    public SpecialMachine(string name) : base(name)
    {

    }

    public SpecialMachine withCapability(MACHINE_CAPABILITY c)
    {
        m_capabilities.Add(c);
        return this;
    }

    public override List<MACHINE_CAPABILITY> getCapabilities()
    {
        return m_capabilities;
    }
}
