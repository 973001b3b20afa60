/*
 * Holds the shared runtime pieces of a small script interpreter: the list and dictionary value
 * types scripts work on, a countdown Wait that a Machine can poll, the operator and flow enums,
 * truth testing, and the FlowChange record. Statements return FlowChange objects to signal control
 * flow. Each one carries a FLOW kind and, for calls and returns, a function name, parameter
 * statements or return values. Every FlowChange draws a fresh number from one static counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

public static class CompilerUtils
{
	public static readonly int FIRST_CHAR = 32;
	public static readonly int CHAR_RANGE = 94;
	public static readonly String EXPLOIT_STRING = "tj4924g24gj";
	public static readonly String NULL_STRING = "<null>";

	/// <summary>
	/// The class is negated, so a match is any single character outside the listed digits, letters,
	/// space, newline and punctuation; finding a match therefore marks disallowed input.
	/// </summary>
	public static Regex InputRegex = new Regex(@"[^\da-zA-Z\(\),.\*\+\-=/\n"" \!<>|\^&%\$;\\\[\]:\!\?_]");

	public class ListType : List<Object>, Lengthable
	{
		public ListType() : base() { }
		public int length()
		{
			return Count;
		}

		/// <summary>
		/// Lists compare equal element by element, in order.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is ListType))
				return false;

			ListType l = (ListType)obj;

			if (Count != l.Count)
				return false;

			for (int i = 0; i < Count; i++)
				if (!Equals(this[i], l[i]))
					return false;

			return true;
		}

		/// <summary>
		/// Built from the elements, so lists that are Equals hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			// Example for the list [1, 2]: the seed is 2, then 2*31+1 = 63, then 63*31+2 = 1955,
			// since an int hashes to itself.
			int hash = Count;
			foreach (Object o in this)
				hash = hash * 31 + (o != null ? o.GetHashCode() : 0);
			return hash;
		}

		public override string ToString()
		{
			String r = String.Empty;
			for (int i = 0; i < Count; i++)
			{
				if (r.Length != 0)
					r += ", ";

				r += this[i] != null ? this[i].ToString() : NULL_STRING;
			}

			// Example: a list holding 1 and null prints as "< List length: 2 data: [1, <null>] >".
			return String.Format("< List length: {0} data: [{1}] >", Count, r);
		}
	}

	public class DictionaryType : Dictionary<Object, Object>
	{
		public DictionaryType() : base() { }
	}

	public abstract class Wait
	{
		public abstract bool shouldWait(Machine m);
	}

	public class Sleep : Wait
	{
		private int m_counter;
		public Sleep(int c)
		{
			// Negative counts are clamped to zero, so they never wait.
			m_counter = Math.Max(0, c);
		}

		/// <summary>
		/// Answers true on each of the first c polls and false after that; for example, Sleep(2)
		/// yields true, true, false, false, and so on.
		/// </summary>
		public override bool shouldWait(Machine m)
		{
			if (m_counter == 0)
				return false;

			bool ret = m_counter != 0;
			m_counter--;
			return ret;
		}
	}

	public enum FLOW
	{
		IF,
		NOT_IF,
		ELSE,
		ENDIF,

		FOR,
		FOR_JUMP,
		NOT_FOR,

		WHILE,
		WHILE_JUMP,
		END_WHILE,

		SUSPEND,

		BREAK,
		CONTINUE,

		NONE,

		FUNCTION_DECLARE,
		END_FUNCTION,
		FUNCTION_CALL,
		RETURN,
	}

	public enum OPERATOR
	{
		PLUS,
		MINUS,
		DIVISION,
		MULTIPLICATION,
		MODULO
	}

	public enum COMPOPERATOR
	{
		EQUALS,
		LESSTHAN,
		GREATERTHAN,
		LESSTHANOREQUAL,
		GREATERTHANOREQUAL,
		UNEQUAL
	}

	public enum BOOLOPERATOR
	{
		AND,
		OR,
		XOR
	}

	/// <summary>
	/// Ints are true when nonzero, bools keep their value and null is false. Any other type, such
	/// as a string or a list, throws; the message names the statement type, for example "Invalid
	/// if-test.".
	/// </summary>
	public static bool evalTruth(Object obj, String statementType, Machine m)
	{
		if (obj is int)
			return (int)obj != 0;
		else if (obj is bool)
			return (bool)obj;
		else if (obj == null)
			return false;

		throw new MachineException("Invalid " + statementType + "-test.", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_EVAL_TRUTH);
	}

	public class FlowChange
	{
		/// <summary>
		/// This counter is shared by all instances. Every constructor chains to FlowChange(FLOW),
		/// so each object increments it exactly once.
		/// </summary>
		static int callInstance = 0;

		public FLOW m_fl;
		/// <summary>
		/// The call constructor sets m_funcName and m_params, and the return constructor sets
		/// m_returnVals.
		/// </summary>
		public String m_funcName;
		public List<NonFlowStatement> m_params;
		public List<Object> m_returnVals;

		public int m_callInstance;

		public FlowChange(FLOW fl)
		{
			m_fl = fl;
			m_callInstance = callInstance++;
		}

		public FlowChange(List<Object> ret) : this(FLOW.RETURN)
		{
			m_returnVals = ret;
		}

		public FlowChange(String funcName, List<NonFlowStatement> param) : this(FLOW.FUNCTION_CALL)
		{
			m_funcName = funcName;
			m_params = param;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is FlowChange))
				return false;

			FlowChange f = (FlowChange)obj;
			// List<T> does not override Equals, so m_params matches only when both sides hold the
			// same list object. m_returnVals and m_callInstance take no part in the comparison.
			return m_fl == f.m_fl && m_funcName == f.m_funcName && (m_params == null && f.m_params == null || m_params != null && m_params.Equals(f.m_params)); // lazy
		}

		public override int GetHashCode()
		{
			return m_fl.GetHashCode() ^ (m_funcName == null ? 0 : m_funcName.GetHashCode()) ^ (m_params == null ? 0 : m_params.GetHashCode());
		}
	}

	public interface Lengthable
	{
		int length();
	}
}
