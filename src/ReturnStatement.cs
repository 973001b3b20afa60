/*
 * Evaluates any number of arguments in order and hands their values back inside a FlowChange,
 * which the caller receives in place of a plain value. With no arguments the list is empty.
 */
using System.Collections.Generic;
using UnityEngine;
public class ReturnStatement : Statement
{
    public List<NonFlowStatement> m_parameters;

    public ReturnStatement(List<Statement> parameters)
        : base(parameters)
    {
        m_parameters = new List<NonFlowStatement>();
        foreach (var i in parameters)
            m_parameters.Add(asNonFlow(i));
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
        foreach (var i in m_parameters)
        {
            exps.Add(i.exec(m));
        }
        return new CompilerUtils.FlowChange(exps);
    }

}
