/*
 * Defines the statement tree that the interpreter executes against a Machine. Each class converts
 * its children at construction, usually with asNonFlow, and evaluates them in execInternal.
 * Expression statements return values such as ints, bools, strings, ListType, DictionaryType,
 * Buffer or Buffer.BufferPtr. Control statements return FlowChange markers (IF/NOT_IF, FOR,
 * FOR_JUMP, WHILE_JUMP, BREAK, FUNCTION_DECLARE and others) for the machine to act on. A function
 * call registers a FlowChange and throws FunctionCallSignal; a later execution that finds a stored
 * function result returns it. Type mismatches, bad indices and null operands become
 * MachineException with a GAME_EXCEPTION_TYPE code.
 */
using System;
using System.Collections.Generic;

public class Function {
	public int m_line;
	public FunctionStatement m_fs;

	/// <summary>
	/// Records the line a function is declared on together with its declaration statement.
	/// </summary>
	public Function(int line, FunctionStatement f) {
		m_line = line;
		m_fs = f;
	}
}

/// <summary>
/// One compiled script line: its statement, the source text and the line number. exec simply
/// forwards to the statement.
/// </summary>
public class Line
{
	public Statement m_statement;
	public String m_source;
	public int m_line;

	public Line(Statement s, String source, int line)
	{
		m_statement = s;
		m_source = source;
		m_line = line;
	}

	public Object exec(Machine m)
	{
		return m_statement.exec(m);
	}
}

public class AccessorStatement : NonFlowStatement, Assignable
{
	private NonFlowStatement m_varStatement;
	private NonFlowStatement m_indexStatement;

	public AccessorStatement(Statement varStatement, List<Statement> indexStatements) : base(indexStatements)
	{
		m_varStatement = asNonFlow(varStatement);
		// Only the first index statement is kept; the accepted parameter count listed below is 1.
		m_indexStatement = asNonFlow(indexStatements[0]);
	}

	public override List<int> getAcceptableNumParams()
	{
		List<int> ret = new List<int>();
		ret.Add(1);
		return ret;
	}

	protected override object execInternal(Machine m)
	{
		Object v = m_varStatement.exec(m);
		Object i = m_indexStatement.exec(m);

		// Indexing a buffer yields a pointer rather than a character: b[3] becomes BufferPtr(b,
		// 3), which arithmetic, insert or base can then use.
		if (v is Buffer)
			return new Buffer.BufferPtr(asBuffer(v, m), asInt(i, m));

		Object ret = null;
		if (v is CompilerUtils.ListType)
		{
			try
			{
				// The List indexer throws ArgumentOutOfRangeException for an index below 0 or at
				// or beyond Count; that is reported as a machine index failure.
				ret = ((CompilerUtils.ListType)v)[asInt(i, m)];
			}
			catch (ArgumentOutOfRangeException)
			{
				throw new MachineException(i + " is not a valid index in " + v + ".", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_INDEX_FAILURE);
			}
		}
		else if (v is CompilerUtils.DictionaryType)
		{
			try
			{
				// The raw index object is the key. ListType overrides Equals and GetHashCode, so
				// lists with equal contents find the same entry.
				ret = ((CompilerUtils.DictionaryType)v)[i];
			}
			catch (KeyNotFoundException)
			{
				throw new MachineException(i + " does not exist in " + v + ".", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_INDEX_FAILURE);
			}
		}
		else
			throw new MachineException((v != null ? v.ToString() : CompilerUtils.NULL_STRING) + " can't be indexed.", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_INDEX_FAILURE);

		return ret;
	}

	/// <summary>
	/// Evaluates the container and index statements again, separately from any read. Buffers are
	/// not accepted here and fall through to the final throw.
	/// </summary>
	public void assign(Machine m, Object o)
	{
		Object v = m_varStatement.exec(m);
		Object i = m_indexStatement.exec(m);

		if (v is CompilerUtils.ListType)
		{
			try
			{
				((CompilerUtils.ListType)v)[asInt(i, m)] = o;
			}
			catch (ArgumentOutOfRangeException)
			{
				throw new MachineException(i + " is not a valid index in " + v + ".", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_INDEX_FAILURE);
			}
		}
		else if (v is CompilerUtils.DictionaryType)
		{
			try
			{
				((CompilerUtils.DictionaryType)v)[i] = o;
			}
			catch (KeyNotFoundException)
			{
				throw new MachineException(i + " does not exist in " + v + ".", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_INDEX_FAILURE);
			}
		}
		else
			throw new MachineException((v != null ? v.ToString() : CompilerUtils.NULL_STRING) + " can't be assigned by index.", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_INDEX_FAILURE);
	}
}

public class AddStatement : NonFlowStatement
{
	private NonFlowStatement m_listStatement;
	private List<NonFlowStatement> m_statements = new List<NonFlowStatement>();

	public AddStatement(Statement curr, List<Statement> s) : base(s)
	{
		m_listStatement = asNonFlow(curr);
		foreach (Statement param in s)
			m_statements.Add(asNonFlow(param));
	}

	public override List<int> getAcceptableNumParams()
	{
		List<int> ret = new List<int>();
		ret.Add(-1);
		return ret;
	}

	protected override object execInternal(Machine m)
	{
		List<Object> ret = new List<Object>();
		// The target must be a variable statement. The list is fetched by name through getVar and
		// extended in place, so the variable itself changes.
		String name = asVariable(m_listStatement, m).getVarName();
		// All arguments are evaluated before the list is fetched. Example: with x = [0], x.add(1,
		// 2) leaves x as [0, 1, 2] and the statement returns null.
		foreach (NonFlowStatement s in m_statements)
			ret.Add(s.exec(m));

		Object var = m.getVar(name);
		if (var is CompilerUtils.ListType)
			((CompilerUtils.ListType)var).AddRange(ret);
		else
			throw new MachineException("Can't apply method add on " + (var != null ? var.ToString() : CompilerUtils.NULL_STRING) + ".", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_TYPE_MISMATCH);

		return null;
	}
}

/// <summary>
/// Marks statements usable as values; the other statements pass their children through asNonFlow
/// before storing them.
/// </summary>
abstract public class NonFlowStatement : Statement
{
	public NonFlowStatement(List<Statement> s) : base(s) { }
}

public class ArithmeticStatement : NonFlowStatement
{
	private NonFlowStatement m_lhs;
	private NonFlowStatement m_rhs;
	private CompilerUtils.OPERATOR m_op;

	public ArithmeticStatement(Statement lhs, Statement rhs, CompilerUtils.OPERATOR op) : base(null)
	{
		m_lhs = asNonFlow(lhs);
		m_rhs = asNonFlow(rhs);
		m_op = op;
	}

	protected override Object execInternal(Machine m)
	{
		Object lhsC = m_lhs.exec(m);
		Object rhsC = m_rhs.exec(m);

		// Null operands are rejected before any type dispatch, so null + 1 fails with
		// MACHINE_NULL_VALUE.
		if (lhsC == null)
			throw new MachineException("lhs is null.", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_NULL_VALUE);
		if (rhsC == null)
			throw new MachineException("rhs is null.", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_NULL_VALUE);

		try
		{
			// If either side is a pointer, the other side must convert to an int, and the
			// operation applies to the pointer's offset. getBufferPtr always puts the offset on
			// the left, so with p at offset 10, "3 - p" gives offset 7.
			if (lhsC is Buffer.BufferPtr)
				return getBufferPtr(asBufferPtr(lhsC, m), asInt(rhsC, m), m);
			else if (rhsC is Buffer.BufferPtr)
				return getBufferPtr(asBufferPtr(rhsC, m), asInt(lhsC, m), m);
			else if (lhsC.GetType() != rhsC.GetType())
				throw new MachineException("Operators must be of identical type or buffer and int: " + lhsC.ToString() + " - " + rhsC.ToString() + ".", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_TYPE_MISMATCH);

			if (lhsC is int)
			{
				int lhs = asInt(lhsC, m);
				int rhs = asInt(rhsC, m);

				// Int division truncates toward zero: -7 / 2 is -3 and -7 % 2 is -1.
				if (m_op == CompilerUtils.OPERATOR.PLUS)
					return lhs + rhs;
				else if (m_op == CompilerUtils.OPERATOR.MINUS)
					return lhs - rhs;
				else if (m_op == CompilerUtils.OPERATOR.MULTIPLICATION)
					return lhs * rhs;
				else if (m_op == CompilerUtils.OPERATOR.DIVISION)
					return lhs / rhs;
				else if (m_op == CompilerUtils.OPERATOR.MODULO)
					return lhs % rhs;

				throw new MachineException("Not a valid operator for: " + lhsC.ToString() + ".", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_OPERATOR_INVALID);
			}
			else if (lhsC is String && m_op == CompilerUtils.OPERATOR.PLUS)
				return ((String)lhsC) + ((String)rhsC);
			throw new MachineException("Not a compatible type for arithemetic operations: " + lhsC.ToString() + ".", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_OPERATOR_INVALID);
		}
		catch (DivideByZeroException)
		{
			throw new MachineException("Division by zero detected.", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_DIV_BY_ZERO);
		}
	}

	/// <summary>
	/// Builds a new pointer into the same buffer; the resulting offset is not range-checked here.
	/// </summary>
	public Buffer.BufferPtr getBufferPtr(Buffer.BufferPtr ptr, int other, Machine m)
	{
		int result = ptr.m_offset;

		if (m_op == CompilerUtils.OPERATOR.PLUS)
			result += other;
		else if (m_op == CompilerUtils.OPERATOR.MINUS)
			result -= other;
		else if (m_op == CompilerUtils.OPERATOR.MULTIPLICATION)
			result *= other;
		else if (m_op == CompilerUtils.OPERATOR.DIVISION)
			result /= other;
		else if (m_op == CompilerUtils.OPERATOR.MODULO)
			result %= other;
		else
			throw new MachineException("Not a valid operator for: " + ptr.ToString() + ".", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_OPERATOR_INVALID);

		return new Buffer.BufferPtr(ptr.m_buffer, result);
	}
}

public class AssignStatement : NonFlowStatement
{
	private NonFlowStatement m_variable;
	private NonFlowStatement m_statement;

	public AssignStatement(Statement varStatement, Statement s) : base(null)
	{
		m_variable = asNonFlow(varStatement);
		m_statement = asNonFlow(s);
	}

	/// <summary>
	/// The value is evaluated before the target's assign runs. Returning it lets an assignment be
	/// used inside a larger expression.
	/// </summary>
	protected override Object execInternal(Machine m)
	{
		Object o = m_statement.exec(m);
		asAssignable(m_variable, m).assign(m, o);
		return o;
	}
}

public class BaseStatement : NonFlowStatement
{
	private NonFlowStatement m_statement;
	public BaseStatement(Statement curr, List<Statement> s) : base(s)
	{
		m_statement = asNonFlow(curr);
	}

	public override List<int> getAcceptableNumParams()
	{
		List<int> ret = new List<int>();
		ret.Add(0);
		return ret;
	}

	protected override object execInternal(Machine m)
	{
		// Gives back the buffer that a pointer refers to; the statement takes no parameters.
		return asBufferPtr(m_statement.exec(m), m).m_buffer;
	}
}

public class BitOperatorStatement : NonFlowStatement
{
	private NonFlowStatement m_lhs;
	private NonFlowStatement m_rhs;
	private CompilerUtils.BOOLOPERATOR m_op;

	public BitOperatorStatement(Statement lhs, Statement rhs, CompilerUtils.BOOLOPERATOR op) : base(null)
	{
		m_lhs = asNonFlow(lhs);
		m_rhs = asNonFlow(rhs);
		m_op = op;
	}

	protected override Object execInternal(Machine m)
	{
		// Both operands are evaluated in every branch. Examples: 6 & 3 is 2, 6 | 3 is 7, 6 ^ 3 is
		// 5.
		if (m_op == CompilerUtils.BOOLOPERATOR.AND)
			return asInt(m_lhs.exec(m), m) & asInt(m_rhs.exec(m), m);
		else if (m_op == CompilerUtils.BOOLOPERATOR.OR)
			return asInt(m_lhs.exec(m), m) | asInt(m_rhs.exec(m), m);
		else if (m_op == CompilerUtils.BOOLOPERATOR.XOR)
			return asInt(m_lhs.exec(m), m) ^ asInt(m_rhs.exec(m), m);

		throw new MachineException("Invalid boolean operator.", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_OPERATOR_INVALID);
	}
}

public class BoolOperatorStatement : NonFlowStatement
{
	private NonFlowStatement m_lhs;
	private NonFlowStatement m_rhs;
	private CompilerUtils.BOOLOPERATOR m_op;

	public BoolOperatorStatement(Statement lhs, Statement rhs, CompilerUtils.BOOLOPERATOR op) : base(null)
	{
		m_lhs = asNonFlow(lhs);
		m_rhs = asNonFlow(rhs);
		m_op = op;
	}

	protected override Object execInternal(Machine m)
	{
		// Both sides are evaluated before the operator is chosen, so there is no short-circuit and
		// side effects on the right always run.
		bool lhs = asBool(m_lhs.exec(m), m);
		bool rhs = asBool(m_rhs.exec(m), m);

		if (m_op == CompilerUtils.BOOLOPERATOR.AND)
			return !lhs ? false : rhs;
		else if (m_op == CompilerUtils.BOOLOPERATOR.OR)
			return lhs ? true : rhs;
		else if (m_op == CompilerUtils.BOOLOPERATOR.XOR)
			return lhs ^ rhs;

		throw new MachineException("Invalid boolean operator.", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_OPERATOR_INVALID);
	}
}

public class BreakStatement : Statement
{
	public BreakStatement() : base(null) { }
	protected override object execInternal(Machine m)
	{
		// Returns a BREAK marker for the machine to act on.
		return new CompilerUtils.FlowChange(CompilerUtils.FLOW.BREAK);
	}
}

public class BroadcastStatement : Statement
{
	private NonFlowStatement m_statement;

	public BroadcastStatement(List<Statement> s) : base(s)
	{
		m_statement = asNonFlow(s[0]);
	}

	public override List<int> getAcceptableNumParams()
	{
		List<int> ret = new List<int>();
		ret.Add(1);
		return ret;
	}

	protected override object execInternal(Machine m)
	{
		// Any value is sent as its ToString text; the statement itself yields null.
		m.broadcastMessage(m_statement.exec(m).ToString());
		return null;
	}
}

public class BufferStatement : NonFlowStatement
{
	private NonFlowStatement m_statement;

	public BufferStatement(List<Statement> s) : base(s)
	{
		m_statement = asNonFlow(s[0]);
	}

	public override List<int> getAcceptableNumParams()
	{
		List<int> ret = new List<int>();
		ret.Add(1);
		return ret;
	}

	protected override object execInternal(Machine m)
	{
		// Creates a new Buffer whose size comes from the single int argument.
		Buffer b = new Buffer(asInt(m_statement.exec(m), m));
		return b;
	}
}

public class ClearStatement : NonFlowStatement
{
	NonFlowStatement m_var;

	public ClearStatement(Statement curr, List<Statement> s) : base(s)
	{
		m_var = asNonFlow(curr);
	}

	public override List<int> getAcceptableNumParams()
	{
		List<int> ret = new List<int>();
		ret.Add(0);
		return ret;
	}

	protected override object execInternal(Machine m)
	{
		// The target must be a Buffer itself, not a pointer into one.
		asBuffer(m_var.exec(m), m).clear();
		return null;	
	}
}

public class ComparisonStatement : NonFlowStatement
{
	private NonFlowStatement m_lhs;
	private NonFlowStatement m_rhs;
	private CompilerUtils.COMPOPERATOR m_op;

	public ComparisonStatement(Statement lhs, Statement rhs, CompilerUtils.COMPOPERATOR op) : base(null)
	{
		m_lhs = asNonFlow(lhs);
		m_rhs = asNonFlow(rhs);
		m_op = op;
	}

	protected override Object execInternal(Machine m)
	{
		Object lhs = m_lhs.exec(m);
		Object rhs = m_rhs.exec(m);

		// If either side is null, only reference equality counts: null == 0 is false, null != 0 is
		// true and null == null is true. Ordering operators with a null side also take this path.
		if (lhs == null || rhs == null)
			return (lhs == rhs) ^ (m_op == CompilerUtils.COMPOPERATOR.UNEQUAL);

		// Uses Object.Equals, so boxed ints and strings compare by value and ListType compares by
		// contents, but 1 and true are unequal.
		if (m_op == CompilerUtils.COMPOPERATOR.EQUALS || m_op == CompilerUtils.COMPOPERATOR.UNEQUAL)
			return lhs.Equals(rhs) ^ (m_op == CompilerUtils.COMPOPERATOR.UNEQUAL);
		else if (m_op == CompilerUtils.COMPOPERATOR.LESSTHAN)
			return asInt(lhs, m) < asInt(rhs, m);
		else if (m_op == CompilerUtils.COMPOPERATOR.GREATERTHAN)
			return asInt(lhs, m) > asInt(rhs, m);
		else if (m_op == CompilerUtils.COMPOPERATOR.LESSTHANOREQUAL)
			return asInt(lhs, m) <= asInt(rhs, m);
		else if (m_op == CompilerUtils.COMPOPERATOR.GREATERTHANOREQUAL)
			return asInt(lhs, m) >= asInt(rhs, m);

		throw new MachineException("Invalid comparison!", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_OPERATOR_INVALID);
	}
}

public class ConstStatement : NonFlowStatement
{
	private Object m_value;
	public ConstStatement(Object v) : base(null)
	{
		m_value = v;
	}

	protected override Object execInternal(Machine m)
	{
		// Returns the value fixed when the statement was built on each execution.
		return m_value;
	}
}

public class ContinueStatement : Statement
{
	public ContinueStatement() : base(null) { }

	protected override object execInternal(Machine m)
	{
		return new CompilerUtils.FlowChange(CompilerUtils.FLOW.CONTINUE);
	}
}

public class ElseStatement : Statement
{
	public ElseStatement() : base(null) { }

	protected override object execInternal(Machine m)
	{
		return new CompilerUtils.FlowChange(CompilerUtils.FLOW.ELSE);
	}
}

public class ElsifStatement : Statement
{
	private NonFlowStatement m_statement;

	public ElsifStatement(List<Statement> s) : base(s)
	{
		m_statement = asNonFlow(s[0]);
	}

	public override List<int> getAcceptableNumParams()
	{
		List<int> ret = new List<int>();
		ret.Add(1);
		return ret;
	}

	protected override object execInternal(Machine m)
	{
		Object result = m_statement.exec(m);
		// Uses the same truth rule as if, turning the result into IF or NOT_IF.
		return new CompilerUtils.FlowChange(CompilerUtils.evalTruth(result, "if", m) ? CompilerUtils.FLOW.IF : CompilerUtils.FLOW.NOT_IF);
	}
}

public class EndForStatement : Statement
{
	public EndForStatement() : base(null) { }

	protected override object execInternal(Machine m)
	{
		// The end of a for loop is signalled as FOR_JUMP.
		return new CompilerUtils.FlowChange(CompilerUtils.FLOW.FOR_JUMP);
	}
}

public class EndFunctionStatement : Statement
{
	public EndFunctionStatement() : base(null) { }

	protected override object execInternal(Machine m)
	{
		return new CompilerUtils.FlowChange(CompilerUtils.FLOW.END_FUNCTION);
	}
}

public class EndIfStatement : Statement
{
	public EndIfStatement() : base(null) { }

	protected override object execInternal(Machine m)
	{
		return new CompilerUtils.FlowChange(CompilerUtils.FLOW.ENDIF);
	}
}

public class EndWhileStatement : Statement
{
	public EndWhileStatement() : base(null) { }

	protected override object execInternal(Machine m)
	{
		// The end of a while loop is signalled as WHILE_JUMP.
		return new CompilerUtils.FlowChange(CompilerUtils.FLOW.WHILE_JUMP);
	}
}

public class EvalStatement : NonFlowStatement
{
	NonFlowStatement m_statement;

	public EvalStatement(List<Statement> s) : base(s)
	{
		m_statement = asNonFlow(s[0]);
	}

	public override List<int> getAcceptableNumParams()
	{
		List<int> ret = new List<int>();
		ret.Add(1);
		return ret;
	}

	protected override object execInternal(Machine m)
	{
		Statement s = null;
		bool evalExploit = m.getEvalExploit();

		Scope scope = m.getScope();

		// Compiled code is cached per scope under this statement's id. On later executions in the
		// same scope the argument is not evaluated again, so a changed code string has no effect
		// there.
		if (scope.m_evalResults.ContainsKey(m_id))
		{
			s = scope.m_evalResults[m_id];
		}
		else
		{
			String code = (String)m_statement.exec(m);
			if (code == null)
				throw new MachineException("Can't run eval on null.", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_NULL_VALUE);

			// When the machine enables this check, code equal to EXPLOIT_STRING raises
			// HackedSignal before any compilation.
			if (evalExploit && code == CompilerUtils.EXPLOIT_STRING)
				throw new HackedSignal(m);
			try
			{
				List<Line> lines = Compiler.compile(code).lines;
				// The code must compile to exactly one line; zero or several lines are rejected
				// with COMPILER_NUM_PARAMS.
				if (lines.Count == 1)
					scope.m_evalResults[m_id] = s = lines[0].m_statement;
				else
					throw new MachineException("Eval only takes one statement.", m, GameException.GAME_EXCEPTION_TYPE.COMPILER_NUM_PARAMS);
			}
			catch (CompilerException e)
			{
				// Compiler errors are rethrown as machine errors carrying the compiler's text.
				throw new MachineException(e.ToString(), m, GameException.GAME_EXCEPTION_TYPE.MACHINE_EVAL_FAILED);
			}
		}

		Object result = asNonFlow(s).exec(m);

		// The same check runs on the result, so code that evaluates to EXPLOIT_STRING also raises
		// HackedSignal.
		if (evalExploit && result != null && result is String && (String)result == CompilerUtils.EXPLOIT_STRING)
			throw new HackedSignal(m);

		return result;
	}
}

public class ExploitString : NonFlowStatement
{
	public ExploitString() : base(null) { }

	protected override object execInternal(Machine m)
	{
		// Yields the string that EvalStatement checks for.
		return CompilerUtils.EXPLOIT_STRING;
	}
}

public class ForStatement : Statement
{
	NonFlowStatement m_init;
	NonFlowStatement m_cond;
	NonFlowStatement m_inc;

	public ForStatement(List<Statement> s) : base(s)
	{
		m_init = asNonFlow(s[0]);
		m_cond = asNonFlow(s[1]);
		m_inc  = asNonFlow(s[2]);
	}

	public override List<int> getAcceptableNumParams()
	{
		List<int> ret = new List<int>();
		ret.Add(3);
		return ret;
	}

	/// <summary>
	/// Executing only signals FOR. The machine drives init, cond and inc through the methods below.
	/// </summary>
	protected override object execInternal(Machine m)
	{
		return new CompilerUtils.FlowChange(CompilerUtils.FLOW.FOR);
	}

	public void init(Machine m)
	{
		m_init.exec(m);
	}

	public bool cond(Machine m)
	{
		// The condition goes through asBool, not evalTruth as if and elsif do.
		return asBool(m_cond.exec(m), m);
	}

	public void inc(Machine m)
	{
		m_inc.exec(m);
	}
}

public class FunctionCallStatement : NonFlowStatement
{
	public String m_funcName;
	public List<NonFlowStatement> m_parameters;

	public FunctionCallStatement(String funcName, List<Statement> parameters) : base(parameters)
	{
		m_funcName = funcName;
		m_parameters = new List<NonFlowStatement>();
		foreach (Statement s in parameters)
			m_parameters.Add(asNonFlow(s));
	}

	public override List<int> getAcceptableNumParams()
	{
		List<int> ret = new List<int>();
		ret.Add(-1);
		return ret;
	}

	protected override object execInternal(Machine m)
	{
		// When the machine holds a function result, this execution returns its first value instead
		// of starting another call.
		if (m.hasFunctionResult())
			return m.getFunctionResult()[0];

		// Parameters are passed as unevaluated statements together with the name. The throw
		// unwinds the current statement so the machine can run the call.
		m.registerFunctionCall(new CompilerUtils.FlowChange(m_funcName, m_parameters));
		throw new FunctionCallSignal(m);
	}
}

public class FunctionStatement : Statement
{
	public String m_funcName;
	public List<VarStatement> m_parameters = new List<VarStatement>();

	public FunctionStatement(String funcName, List<Statement> inputs) : base(inputs)
	{
		m_funcName = funcName;
		// Each declared parameter must be a variable statement.
		foreach (Statement s in inputs)
			m_parameters.Add(asVariable(s));	
	}

	public override List<int> getAcceptableNumParams()
	{
		List<int> ret = new List<int>();
		ret.Add(-1);
		return ret;
	}

	protected override object execInternal(Machine m)
	{
		return new CompilerUtils.FlowChange(CompilerUtils.FLOW.FUNCTION_DECLARE);
	}
}

public class HasInputStatement : NonFlowStatement
{
	public HasInputStatement(List<Statement> s) : base(s) { }

	public override List<int> getAcceptableNumParams()
	{
		List<int> ret = new List<int>();
		ret.Add(0);
		return ret;
	}

	protected override object execInternal(Machine m)
	{
		// Asks the machine whether input is available; takes no parameters.
		return m.hasInput();
	}
}

public class IfStatement : Statement
{
	NonFlowStatement m_statement;

	public IfStatement(List<Statement> s) : base(s)
	{
		m_statement = asNonFlow(s[0]);
	}

	public override List<int> getAcceptableNumParams()
	{
		List<int> ret = new List<int>();
		ret.Add(1);
		return ret;
	}

	protected override object execInternal(Machine m)
	{
		Object result = m_statement.exec(m);
		// The condition goes through evalTruth, so if(0) and if(null) both produce NOT_IF, and a
		// string condition throws.
		return new CompilerUtils.FlowChange(CompilerUtils.evalTruth(result, "if", m) ? CompilerUtils.FLOW.IF : CompilerUtils.FLOW.NOT_IF);
	}
}

public class InputStatement : NonFlowStatement
{
	public InputStatement(List<Statement> s) : base(s) { }

	public override List<int> getAcceptableNumParams()
	{
		List<int> ret = new List<int>();
		ret.Add(0);
		return ret;
	}

	protected override object execInternal(Machine m)
	{
		// Returns whatever the machine supplies as input.
		return m.getInput();
	}
}

public class InsertStatement : NonFlowStatement
{
	private NonFlowStatement m_var;
	private NonFlowStatement m_value;

	public InsertStatement(Statement curr, List<Statement> s) : base(s)
	{
		m_var = asNonFlow(curr);
		m_value = asNonFlow(s[0]);
	}

	public override List<int> getAcceptableNumParams()
	{
		List<int> ret = new List<int>();
		ret.Add(1);
		return ret;
	}

	protected override object execInternal(Machine m)
	{
		// The value is evaluated before the pointer.
		char[] chars = asString(m_value.exec(m), m).ToCharArray();
		Buffer.BufferPtr ptr = asBufferPtr(m_var.exec(m), m);

		for (int i = 0; i < chars.Length; i++)
		{
			// Writing stops at the end of the buffer. Example: for a buffer of size 5 and offset
			// 3, inserting "abcd" writes 'a' and 'b' at 3 and 4 and drops the rest.
			if (ptr.m_offset >= ptr.m_buffer.m_contents.Length)
				break;
			ptr.m_buffer.m_contents[ptr.m_offset] = chars[i];
			ptr.m_offset++;
		}
		return null;
	}
}

public class InvertStatement : NonFlowStatement
{
	private NonFlowStatement m_statement;

	public InvertStatement(List<Statement> s) : base(s)
	{
		m_statement = asNonFlow(s[0]);
	}

	public override List<int> getAcceptableNumParams()
	{
		List<int> ret = new List<int>();
		ret.Add(1);
		return ret;
	}

	protected override object execInternal(Machine m)
	{
		// XOR with int.MinValue flips only the sign bit, so 5 becomes -2147483643 and 0 becomes
		// int.MinValue; this differs from ~5, which is -6.
		return asInt(m_statement.exec(m), m) ^ int.MinValue;
	}
}

public class LengthStatement : NonFlowStatement
{
	NonFlowStatement m_statement;

	public LengthStatement(Statement curr, List<Statement> s) : base(s)
	{
		m_statement = asNonFlow(curr);
	}

	public override List<int> getAcceptableNumParams()
	{
		List<int> ret = new List<int>();
		ret.Add(0);
		return ret;
	}

	protected override object execInternal(Machine m)
	{
		Object result = m_statement.exec(m);
		// Strings report their character count, and ListType reports Count through Lengthable.
		// DictionaryType does not implement Lengthable, so it reaches the throw.
		if (result is String)
			return ((String)result).Length;
		else if (result is CompilerUtils.Lengthable)
			return ((CompilerUtils.Lengthable)result).length();
		else
			throw new MachineException("Can't get length of " + (result != null ? result.ToString() : CompilerUtils.NULL_STRING) + ".", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_TYPE_MISMATCH);
	}
}

public class ListStatement : NonFlowStatement
{
	List<NonFlowStatement> m_statements = new List<NonFlowStatement>();

	public ListStatement(List<Statement> s) : base(s)
	{
		foreach (Statement param in s)
			m_statements.Add(asNonFlow(param));
	}

	public override List<int> getAcceptableNumParams()
	{
		List<int> ret = new List<int>();
		ret.Add(-1);
		return ret;
	}

	protected override object execInternal(Machine m)
	{
		// Builds a new list on each execution, evaluating the elements in order, so two runs never
		// share a list.
		CompilerUtils.ListType ret = new CompilerUtils.ListType();
		foreach (NonFlowStatement s in m_statements)
			ret.Add(s.exec(m));

		return ret;
	}
}

public class ModStatement : NonFlowStatement
{
	NonFlowStatement m_varStatement;
	NonFlowStatement m_statement;

	public ModStatement(Statement v, Statement s, CompilerUtils.OPERATOR op) : base(null)
	{
		m_varStatement = asNonFlow(v);
		// A compound assignment such as x += s, built as an ArithmeticStatement over the same
		// target.
		m_statement = new ArithmeticStatement(m_varStatement, s, op);
	}

	protected override object execInternal(Machine m)
	{
		// Returns the value read before assigning. With x = 5, x += 2 stores 7 and yields 5. The
		// target expression is evaluated several times (here, inside the arithmetic and again by
		// assign), so its side effects repeat.
		Object ret = m_varStatement.exec(m);
		asAssignable(m_varStatement, m).assign(m, m_statement.exec(m));
		return ret;
	}
}
