/*
 * Holds the execution state of one scope: the root program or a single function call. That state
 * is the line pointer, the local variables and the per-line memory that a statement keeps while it
 * re-runs. resetLineMemory clears only the per-line memory, and reset also rewinds the pointer and
 * drops the variables.
 */
using System.Collections.Generic;
public class Scope
{
    public int m_execPtr = 0;
    /// <summary>
    /// Set when a For line is re-entered from its EndFor, so that the next run increments instead
    /// of initialising.
    /// </summary>
    public bool m_reEntry = false;
    public Dictionary<string, object> m_vars = new Dictionary<string, object>();
    public List<CompilerUtils.FlowChange> m_functionCalls = new List<CompilerUtils.FlowChange>();
    public List<List<object>> m_functionResults = new List<List<object>>();
    public Dictionary<int, object> m_statementResults = new Dictionary<int, object>();
    public Dictionary<int, Statement> m_evalResults = new Dictionary<int, Statement>();
    public Scope(int execPtr)
    {
        m_execPtr = execPtr;
    }
    public void reset()
    {
        m_execPtr = 0;
        m_vars.Clear();
        resetLineMemory();
    }

    /// <summary>
    /// Also clears pending calls and unread function results.
    /// </summary>
    public void resetLineMemory()
    {
        m_evalResults.Clear();
        m_reEntry = false;
        m_functionCalls.Clear();
        m_functionResults.Clear();
        m_statementResults.Clear();
    }
}
