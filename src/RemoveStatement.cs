/*
 * Removes elements by index from a list held in a named variable. The receiver must be a plain
 * variable, and every argument is an index.
 */
using System.Collections.Generic;
using UnityEngine;
public class RemoveStatement : NonFlowStatement
{
    NonFlowStatement m_listStatement;
    List<NonFlowStatement> m_statements = new List<NonFlowStatement>();

    public RemoveStatement(Statement curr, List<Statement> s)
        : base(s)
    {
        m_listStatement = asNonFlow(curr);
        foreach (var i in s)
            m_statements.Add(asNonFlow(i));
    }

    public override List<int> getAcceptableNumParams()
    {
        var tmp = new List<int>();
        tmp.Add(-1);
        return tmp;
    }

    protected override object execInternal(Machine m)
    {
        var exps = new List<object>();
        // All index expressions are evaluated before the list is read, so a failure in any of them
        // throws before anything is removed.
        var varName = asVariable(m_listStatement, m).getVarName();
        foreach (var i in m_statements)
            exps.Add(i.exec(m));

        {
            var result = m.getVar(varName);
            // Removals run one at a time in argument order, so a later index counts against the
            // list as already shortened by the earlier ones.
            if (result is CompilerUtils.ListType)
                foreach (var i in exps)
                    ((CompilerUtils.ListType)result).RemoveAt(asInt(i, m));
            else
                throw new MachineException("Can't apply method remove on " + (result != null ? result.ToString() : CompilerUtils.NULL_STRING) + ".", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_TYPE_MISMATCH);
        }

        return null;
    }

}
