/*
    Accessing a variable.
*/

public class VarStatement : NonFlowStatement, Assignable
{
    private string m_varName;

    /// <summary>
    /// Passes null to the base and keeps the base's null getAcceptableNumParams, so argument
    /// counting is skipped.
    /// </summary>
    public VarStatement(string varName)
        : base(null)
    {
        m_varName = varName;
    }

    public string getVarName()
    {
        return m_varName;
    }

    protected override object execInternal(Machine m)
    {
        return m.getVar(m_varName);
    }

    /// <summary>
    /// Writes through Machine.storeVar under the same name that execInternal reads with getVar.
    /// </summary>
    public void assign(Machine m, object obj)
    {
        m.storeVar(m_varName, obj);
    }

}
