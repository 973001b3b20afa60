/*
 * Compiles script source into a CompiledCode of Line objects, one statement tree per non-empty
 * source line. compile splits the text on newlines and hands each line to compileStatement, which
 * repeatedly strips a leading token with the anchored regexes and builds a Statement from the
 * lookup tables. It calls compile again on the text of each argument, bracket and right-hand side.
 * One flow stack per compile call checks that if/else/endif, while, for and func blocks nest and
 * close. The outermost compile of each line records the static line number and text, so an error
 * raised at any nesting depth is reported once with that line's position and source.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
public class Compiler
{
    private static readonly string m_sep = "|";
    private static readonly string m_nameRegex = "([a-zA-Z_][\\da-zA-Z_]*)";
    /// <summary>
    /// Each name is its own group inside one alternation; the regexes below wrap the alternation in
    /// an outer group, so group 1 holds the whole matched name, which is how compileStatement reads
    /// it.
    /// </summary>
    private static readonly string m_functionNames = "(print)|(sleep)|(if)|(while)|(eval)|(not)|(invert)|(int)|(string)|(buffer)|(receive)|(send)|(random)|(for)|(output)|(input)|(has[iI]nput)|(broadcast)|(return)|(elsif)|(secret)|(nreceive)";
    private static readonly string m_dotMethodNames = "(substring)|(insert)|(token)|(clear)|(base)|(offset)|(length)|(add)|(remove)";
    /// <summary>
    /// The ending keywords accept an upper or lower case second word (endIf, endif);
    /// compileStatement lowercases the match before looking it up in m_noParamClasses and the flow
    /// table.
    /// </summary>
    private static readonly string m_noParamNames = "(else)|(end[iI]f)|(end[wW]hile)|(exploit)|(true)|(false)|(end[fF]or)|(break)|(continue)|(end[fF]unc)|(null)";
    /// <summary>
    /// Two-character operators come before their one-character prefixes because the first matching
    /// alternative wins: with "&lt;=" listed before "&lt;", the text "a &lt;= b" yields "&lt;="
    /// rather than stopping after "&lt;".
    /// </summary>
    private static readonly string m_middleSpecOp = "(\\+\\=)|(-\\=)|(\\*\\=)|(\\!\\=)|(\\%\\=)|(/\\=)|(<=)|(>=)|(\\=\\=)|(<)|(>)";
    private static readonly string m_middleOpLevel1 = "(\\+)|(-)";
    private static readonly string m_middleOpLevel2 = "(\\*)|(/)|(%)";
    /// <summary>
    /// "&amp;&amp;", "||" and "^^" precede "&amp;", "|" and "^" for the same reason, so a doubled
    /// symbol is read as the boolean operator and a single one as the bitwise one (see
    /// m_inMiddleStatements).
    /// </summary>
    private static readonly string m_middleOpLevel3 = "(&&)|(\\|\\|)|(\\^\\^)|(&)|(\\|)|(\\^)";
    private static readonly string m_middleOp = m_middleOpLevel1 + m_sep + m_middleOpLevel2 + m_sep + m_middleOpLevel3;
    /// <summary>
    /// Every built-in word, combined into m_disallowedVarNamesRegex, which compileStatement checks
    /// against lowercased variable names.
    /// </summary>
    private static readonly string m_disallowedVarNames = m_functionNames + m_sep + m_dotMethodNames + m_sep + m_noParamNames;
    /// <summary>
    /// Matches a built-in name, optional spaces and the opening parenthesis, consuming the
    /// parenthesis too so compileParenParam starts right after it; "integer(" does not match
    /// because "(" must follow the name.
    /// </summary>
    private static readonly Regex m_functionRegex = new Regex("^(" + m_functionNames +") *\\(");
    private static readonly Regex m_dotMethodRegex = new Regex("^\\.(" + m_dotMethodNames +") *\\(");
    private static readonly Regex m_encloseRegex = new Regex("^((\\()|(\\[))");
    /// <summary>
    /// The word boundary keeps "trueValue" or "breakpoint" from being split into a keyword plus a
    /// name; those fall through to m_varRegex.
    /// </summary>
    private static readonly Regex m_noParamRegex = new Regex("^("+m_noParamNames+")\\b" );
    /// <summary>
    /// Anchored at both ends, so only a whole name equal to a built-in is rejected: "printer"
    /// passes, "Print" fails once lowercased.
    /// </summary>
    private static readonly Regex m_disallowedVarNamesRegex = new Regex("^("+m_disallowedVarNames+")$" );
    private static readonly Regex m_inMiddleSpecOpRegex = new Regex("^("+m_middleSpecOp+")");
    private static readonly Regex m_inMiddleRegex = new Regex("^("+m_middleOp+")");
    /// <summary>
    /// Checked before the binary operators so that "x++" is an increment rather than "+" with a
    /// missing right operand.
    /// </summary>
    private static readonly Regex m_affixRegex = new Regex("^((\\+\\+)|(--))");
    private static readonly Regex m_stringVarRegex = new Regex("^\"");
    /// <summary>
    /// Only tried when no statement is pending, so in "x-1" the "-1" is not read as a literal and
    /// "-" is parsed as subtraction.
    /// </summary>
    private static readonly Regex m_intVarRegex = new Regex("^(-?[\\d][\\d]*)");
    private static readonly Regex m_varRegex = new Regex("^" + m_nameRegex);
    private static readonly Regex m_assignRegex = new Regex("^\\=");
    private static readonly Regex m_functionDeclareRegex = new Regex("^func +("+m_nameRegex+") *\\(");
    private static readonly Regex m_userFunctionCallRegex = new Regex("^("+m_nameRegex+") *\\(");
    /// <summary>
    /// Strips runs of whitespace and a "$" with everything after it on the line, so "$" starts a
    /// comment; string literals are handled by an earlier branch, so a "$" inside quotes is kept.
    /// </summary>
    private static Regex m_spaceRegex = new Regex("^([\\s]|(\\$.*))+");
    /// <summary>
    /// Shared by every nested compile call; m_lineNum of -1 means no line is recorded. The
    /// outermost compile of each source line sets both and clears m_lineNum afterwards, and
    /// addLineInformation reads them.
    /// </summary>
    private static string m_sourceLine = string.Empty;
    private static int m_lineNum = -1;
    /// <summary>
    /// Stop sets for getUntilRegexOp: an operator's right operand extends until the next operator
    /// in its level's set. "+" and "-" stop only at comparisons, compound assignments and "+"/"-",
    /// so "a + b * c" gives a + (b * c); "*", "/" and "%" also stop at each other and at "+"/"-",
    /// so "a * b + c" gives (a * b) + c.
    /// </summary>
    private static readonly Regex m_arithBindingLevel1 = new Regex("^(" + m_middleSpecOp + m_sep + m_middleOpLevel1 + ")");
    private static readonly Regex m_arithBindingLevel2 = new Regex("^(" + m_middleSpecOp + m_sep + m_middleOpLevel1 + m_sep + m_middleOpLevel2 + ")");
    /// <summary>
    /// The boolean and bitwise operators stop at every operator, so they take only the next single
    /// operand and bind tightest: "a + b &amp;&amp; c" gives a + (b &amp;&amp; c), and "a
    /// &amp;&amp; b + c" gives (a &amp;&amp; b) + c.
    /// </summary>
    private static readonly Regex m_arithBindingLevel3 = new Regex("^(" + m_middleSpecOp + m_sep + m_middleOpLevel1 + m_sep + m_middleOpLevel2 + m_sep + m_middleOpLevel3 + ")");
    /// <summary>
    /// Maps each m_inMiddleRegex token to its stop set; comparison and compound-assignment tokens
    /// have no entry because they take the entire rest of the line.
    /// </summary>
    private static Dictionary<string, Regex> m_arithBindingLevels = new Dictionary<string, Regex>()
    {
        {"+", m_arithBindingLevel1},
        {"-", m_arithBindingLevel1},
        {"/", m_arithBindingLevel2},
        {"*", m_arithBindingLevel2},
        {"%", m_arithBindingLevel2},
        {"&&", m_arithBindingLevel3},
        {"||", m_arithBindingLevel3},
        {"^^", m_arithBindingLevel3},
        {"&", m_arithBindingLevel3},
        {"|", m_arithBindingLevel3},
        {"^", m_arithBindingLevel3},
    };
    /// <summary>
    /// Keyed by lowercase name; compileStatement lowercases the matched name before the lookup,
    /// which turns "hasInput" into "hasinput". Each factory receives the compiled arguments in
    /// order. "receive" and "nreceive" build the same class and differ only in the flag passed.
    /// </summary>
    private static Dictionary<string, Func<List<Statement>, Statement>> m_functionClasses = new Dictionary<string, Func<List<Statement>, Statement>>()
    {
        {"print", (s)=>new PrintStatement(s)},
        {"sleep", (s)=>new SleepStatement(s)},
        {"if", (s)=>new IfStatement(s)},
        {"elsif", (s)=>new ElsifStatement(s)},
        {"while", (s)=>new WhileStatement(s)},
        {"eval", (s)=>new EvalStatement(s)},
        {"not", (s)=>new NotStatement(s)},
        {"invert", (s)=>new InvertStatement(s)},
        {"int", (s)=>new ToIntStatement(s)},
        {"string", (s)=>new ToStringStatement(s)},
        {"buffer", (s)=>new BufferStatement(s)},
        {"send", (s)=>new SendStatement(s)},
        {"receive", (s)=>new ReceiveStatement(s, true)},
        {"nreceive", (s)=>new ReceiveStatement(s, false)},
        {"random", (s)=>new RandomStatement(s)},
        {"for", (s)=>new ForStatement(s)},
        {"output", (s)=>new OutputStatement(s)},
        {"input", (s)=>new InputStatement(s)},
        {"hasinput", (s)=>new HasInputStatement(s)},
        {"broadcast", (s)=>new BroadcastStatement(s)},
        {"return", (s)=>new ReturnStatement(s)},
        {"secret", (s)=>new SecretStatement(s)},
    };
    /// <summary>
    /// Factories for ".name(...)" calls; each wraps the statement built so far together with the
    /// compiled arguments. Names are looked up exactly as matched, and the regex only accepts
    /// lowercase names.
    /// </summary>
    private static Dictionary<string, Func<Statement, List<Statement>, Statement>> m_dotMethods = new Dictionary<string, Func<Statement, List<Statement>, Statement>>()
    {
        {"substring", (curr, s)=>new SubstringStatement(curr, s)},
        {"insert", (curr, s)=>new InsertStatement(curr, s)},
        {"length", (curr, s)=>new LengthStatement(curr, s)},
        {"clear", (curr, s)=>new ClearStatement(curr, s)},
        {"base", (curr, s)=>new BaseStatement(curr, s)},
        {"offset", (curr, s)=>new OffsetStatement(curr, s)},
        {"token", (curr, s)=>new TokenStatement(curr, s)},
        {"add", (curr, s)=>new AddStatement(curr, s)},
        {"remove", (curr, s)=>new RemoveStatement(curr, s)},
    };
    /// <summary>
    /// Keywords that take no parentheses; "true", "false" and "null" become constants, the rest
    /// become flow or marker statements.
    /// </summary>
    private static Dictionary<string, Func<Statement>> m_noParamClasses = new Dictionary<string, Func<Statement>>()
    {
        {"else", ()=>new ElseStatement()},
        {"endif", ()=>new EndIfStatement()},
        {"endwhile", ()=>new EndWhileStatement()},
        {"endfor", ()=>new EndForStatement()},
        {"endfunc", ()=>new EndFunctionStatement()},
        {"break", ()=>new BreakStatement()},
        {"continue", ()=>new ContinueStatement()},
        {"exploit", ()=>new ExploitString()},
        {"true", ()=>new ConstStatement(true)},
        {"false", ()=>new ConstStatement(false)},
        {"null", ()=>new ConstStatement(null)},
    };
    /// <summary>
    /// Compile-time checks of block structure, applied to the flow stack of the current compile
    /// call when the keyword is matched, before its arguments are compiled. The last element is the
    /// innermost open block.
    /// </summary>
    private static Dictionary<string, Action<List<CompilerUtils.FLOW>>> m_stackSideEffect = new Dictionary<string, Action<List<CompilerUtils.FLOW>>>()
    {
        {"if", (stack)=>stack.Add(CompilerUtils.FLOW.IF) },
        {"else", (stack)=>
        {
            // else replaces IF with ELSE, so a second else in the same block fails because the top
            // is then ELSE. Example: [WHILE, IF] becomes [WHILE, ELSE].
            int stackIndex = stack.Count -1;
            if(stack.Count > 0 && stack[stackIndex] == CompilerUtils.FLOW.IF)
            {
                stack.RemoveAt(stackIndex);
                stack.Add(CompilerUtils.FLOW.ELSE);
            }
            else
            {
                throw new CompilerException("Found else without matching if.", GameException.GAME_EXCEPTION_TYPE.COMPILER_FLOW_ERROR); 
            }
        }},
        {"elsif", (stack)=>
        {
            // elsif only checks that the top is IF and leaves the stack unchanged; an elsif after
            // else fails because the top is ELSE.
            int stackIndex = stack.Count -1;
            if(stack.Count <= 0 || stack[stackIndex] != CompilerUtils.FLOW.IF)
            {
                throw new CompilerException("Found elsif without matching if.", GameException.GAME_EXCEPTION_TYPE.COMPILER_FLOW_ERROR); 
            }
        }},
        {"endif", (stack)=>
        {
            // endif closes either form of the block, popping IF or ELSE.
            int stackIndex = stack.Count -1;
            if(stack.Count > 0 && (stack[stackIndex] == CompilerUtils.FLOW.IF || stack[stackIndex] == CompilerUtils.FLOW.ELSE))
            {
                stack.RemoveAt(stackIndex);
            }
            else
            {throw new CompilerException("Found endif without matching if/else.", GameException.GAME_EXCEPTION_TYPE.COMPILER_FLOW_ERROR); }

        }},
        {"while", (stack)=>stack.Add(CompilerUtils.FLOW.WHILE) },
        {"endwhile", (stack)=>
        {
            int stackIndex = stack.Count -1;
            if(stack.Count > 0 && stack[stackIndex] == CompilerUtils.FLOW.WHILE)
            {
                stack.RemoveAt(stackIndex);
            }
            else
            {throw new CompilerException("Found endwhile without matching while.", GameException.GAME_EXCEPTION_TYPE.COMPILER_FLOW_ERROR); }
        }},
        {"for", (stack)=>stack.Add(CompilerUtils.FLOW.FOR) },
        {"endfor", (stack)=>
        {
            int stackIndex = stack.Count -1;
            if(stack.Count > 0 && stack[stackIndex] == CompilerUtils.FLOW.FOR)
            {
                stack.RemoveAt(stackIndex);
            }
            else
            {throw new CompilerException("Found endfor without matching for.", GameException.GAME_EXCEPTION_TYPE.COMPILER_FLOW_ERROR); }

        }},
        {"break", (stack)=>
        {
            // Unlike the end keywords, break and continue search the whole stack, so a break
            // inside an if inside a while passes: [WHILE, IF] contains WHILE.
            if(!stack.Contains(CompilerUtils.FLOW.FOR) && !stack.Contains(CompilerUtils.FLOW.WHILE))
            {
                throw new CompilerException("Can't break outside of loops.", GameException.GAME_EXCEPTION_TYPE.COMPILER_FLOW_ERROR);
            }
        }},
        {"continue", (stack)=>
        {
            if(!stack.Contains(CompilerUtils.FLOW.FOR) && !stack.Contains(CompilerUtils.FLOW.WHILE))
            {
                throw new CompilerException("Can't continue outside of loops.", GameException.GAME_EXCEPTION_TYPE.COMPILER_FLOW_ERROR);
            }
        }},
        {"func", (stack)=>
        {
            // Only an empty stack allows func, so a function cannot be declared inside any block
            // or inside another function.
            if(stack.Count > 0)
            {
                throw new CompilerException("Functions must be declared on top level.", GameException.GAME_EXCEPTION_TYPE.COMPILER_FLOW_ERROR);
            }
            stack.Add(CompilerUtils.FLOW.FUNCTION_DECLARE);
        }},
        {"endfunc", (stack)=>
        {
             int stackIndex = stack.Count -1;
            if(stack.Count > 0 && stack[stackIndex] == CompilerUtils.FLOW.FUNCTION_DECLARE)
            {
                stack.RemoveAt(stackIndex);
            }
            else
            {throw new CompilerException("Found endfunc without matching func.", GameException.GAME_EXCEPTION_TYPE.COMPILER_FLOW_ERROR); }
            return;
        }},
        {"return", (stack)=>
        {
            // return may sit at any depth inside a function body, for example in an if within a
            // while.
            if(!stack.Contains(CompilerUtils.FLOW.FUNCTION_DECLARE))
            {
                throw new CompilerException("Can't return outside of functions.", GameException.GAME_EXCEPTION_TYPE.COMPILER_FLOW_ERROR);
            }
        }},
    };
    /// <summary>
    /// Builds the node for a binary operator once both sides are compiled. Compound assignments use
    /// ModStatement with the plain arithmetic operator, and the doubled and single logic symbols
    /// share a BOOLOPERATOR value but produce different statement classes.
    /// </summary>
    private static Dictionary<string, Func<Statement, Statement, Statement>> m_inMiddleStatements = new Dictionary<string, Func<Statement, Statement, Statement>>()
    {
        {"+", (s1, s2)=>new ArithmeticStatement(s1, s2, CompilerUtils.OPERATOR.PLUS)},
        {"-", (s1, s2)=>new ArithmeticStatement(s1, s2, CompilerUtils.OPERATOR.MINUS)},
        {"*", (s1, s2)=>new ArithmeticStatement(s1, s2, CompilerUtils.OPERATOR.MULTIPLICATION)},
        {"/", (s1, s2)=>new ArithmeticStatement(s1, s2, CompilerUtils.OPERATOR.DIVISION)},
        {"%", (s1, s2)=>new ArithmeticStatement(s1, s2, CompilerUtils.OPERATOR.MODULO)},
        {"+=", (s1, s2)=>new ModStatement(s1, s2, CompilerUtils.OPERATOR.PLUS)},
        {"-=", (s1, s2)=>new ModStatement(s1, s2, CompilerUtils.OPERATOR.MINUS)},
        {"*=", (s1, s2)=>new ModStatement(s1, s2, CompilerUtils.OPERATOR.MULTIPLICATION)},
        {"/=", (s1, s2)=>new ModStatement(s1, s2, CompilerUtils.OPERATOR.DIVISION)},
        {"%=", (s1, s2)=>new ModStatement(s1, s2, CompilerUtils.OPERATOR.MODULO)},
        {"==", (s1, s2)=>new ComparisonStatement(s1, s2, CompilerUtils.COMPOPERATOR.EQUALS)},
        {"<", (s1, s2)=>new ComparisonStatement(s1, s2, CompilerUtils.COMPOPERATOR.LESSTHAN)},
        {">", (s1, s2)=>new ComparisonStatement(s1, s2, CompilerUtils.COMPOPERATOR.GREATERTHAN)},
        {"!=", (s1, s2)=>new ComparisonStatement(s1, s2, CompilerUtils.COMPOPERATOR.UNEQUAL)},
        {"<=", (s1, s2)=>new ComparisonStatement(s1, s2, CompilerUtils.COMPOPERATOR.LESSTHANOREQUAL)},
        {">=", (s1, s2)=>new ComparisonStatement(s1, s2, CompilerUtils.COMPOPERATOR.GREATERTHANOREQUAL)},
        {"&&", (s1, s2)=>new BoolOperatorStatement(s1, s2, CompilerUtils.BOOLOPERATOR.AND)},
        {"||", (s1, s2)=>new BoolOperatorStatement(s1, s2, CompilerUtils.BOOLOPERATOR.OR)},
        {"^^", (s1, s2)=>new BoolOperatorStatement(s1, s2, CompilerUtils.BOOLOPERATOR.XOR)},
        {"&", (s1, s2)=>new BitOperatorStatement(s1, s2, CompilerUtils.BOOLOPERATOR.AND)},
        {"|", (s1, s2)=>new BitOperatorStatement(s1, s2, CompilerUtils.BOOLOPERATOR.OR)},
        {"^", (s1, s2)=>new BitOperatorStatement(s1, s2, CompilerUtils.BOOLOPERATOR.XOR)},
    };
    /// <summary>
    /// Pairs an opening bracket with the character that closes it, passed to compileParenParam as
    /// the end character.
    /// </summary>
    private abstract class EnclosedParam
    {
        public char m_endChar;

        public EnclosedParam(char end)
        {
            m_endChar = end;
        }
    }
    /// <summary>
    /// Used when the bracket opens a new value, with no statement before it.
    /// </summary>
    private class EnclosedParamNoCurr : EnclosedParam
    {
        public Func<List<Statement>, Statement> m_statementGenerator;

        public EnclosedParamNoCurr(Func<List<Statement>, Statement> gen, char end) : base(end)
        {
            m_statementGenerator = gen;
        }

        public Statement generate(List<Statement> s)
        {
            return m_statementGenerator.Invoke(s);
        }
    }
    /// <summary>
    /// Used when the bracket follows a statement, which is passed in as curr.
    /// </summary>
    private class EnclosedParamWithCurr : EnclosedParam
    {
        public Func<List<Statement>, Statement, Statement> m_statementGenerator;

        public EnclosedParamWithCurr(Func<List<Statement>, Statement, Statement> gen, char end) : base(end)
        {
            m_statementGenerator = gen;
        }

        public Statement generate(List<Statement> s, Statement curr)
        {
            return m_statementGenerator.Invoke(s, curr);
        }
    }
    /// <summary>
    /// "(" with nothing before it groups one expression and returns it unchanged; "[" builds a list
    /// literal from all elements, which may be empty.
    /// </summary>
    private static Dictionary<string, EnclosedParamNoCurr> m_enclosedNoCurrParams = new Dictionary<string, EnclosedParamNoCurr>()
    {
        {"(", new EnclosedParamNoCurr((s)=>
        {
            // "()" and "(a, b)" both fail here, because grouping needs exactly one element.
            if(s.Count != 1) { throw new CompilerException("Paranthesis cannot be empty.", GameException.GAME_EXCEPTION_TYPE.COMPILER_EMPTY_PARAN); }
            return s[0];
        }, ')')},
        {"[", new EnclosedParamNoCurr((s)=>new ListStatement(s), ']')},
    };
    /// <summary>
    /// "[" after a statement indexes it, as in "a[1]"; "(" has no entry here, so "(" after a value
    /// such as a string literal is rejected as misplaced.
    /// </summary>
    private static Dictionary<string, EnclosedParamWithCurr> m_enclosedCurrParams = new Dictionary<string, EnclosedParamWithCurr>()
    {
        {"[", new EnclosedParamWithCurr((s, curr)=>new AccessorStatement(curr, s), ']')},
    };
    /// <summary>
    /// Postfix ++ and -- become the same node as "x += 1" and "x -= 1".
    /// </summary>
    private static Dictionary<string, Func<Statement, Statement>> m_affixStatements = new Dictionary<string, Func<Statement, Statement>>()
    {
        {"++", s=> new ModStatement(s, new ConstStatement(1), CompilerUtils.OPERATOR.PLUS)},
        {"--", s=> new ModStatement(s, new ConstStatement(1), CompilerUtils.OPERATOR.MINUS)},
    };
    /// <summary>
    /// Prefixes the recorded line number and source text to the message and throws the exception
    /// itself, so the caller's throw is never reached. Resetting m_lineNum first means each
    /// enclosing compile's catch sees -1 and rethrows without adding the prefix again, and the
    /// static state is clear for the next compile.
    /// </summary>
    public static CompilerException addLineInformation(CompilerException e)
    {
        int tempLine = m_lineNum;
        m_lineNum = -1;
        e.m_msg = "Line: " + tempLine + "\n" + "Source: " + m_sourceLine + "\n" + e.m_msg;
        throw e;
    }
    /// <summary>
    /// Reads text that starts just after an opening bracket, splits it at depth-0 commas or
    /// semicolons outside quotes, and consumes the closing endChar; outSource is the text after it.
    /// Depth counts '(' and '[' together. Example: "a[1], f(b, c)) + d" gives ["a[1]", " f(b, c)"]
    /// and leaves " + d". An empty last piece is dropped, so "()" gives an empty list.
    /// </summary>
    public static List<string> getParenString(string source, out string outSource, char endChar = ')')
    {
        List<string> l = new List<string>();
        int parenDepth = 0;
        bool inString = false;
        string curr = string.Empty;
        // Stops only at endChar seen at depth 0 outside a string, or at the end of the text.
        while (source.Length != 0 && (source[0] != endChar || parenDepth != 0 || inString))
        {
            if (source[0] == '"')
            {
                inString = !inString;
            }
            if (!inString)
            {
                if (source[0] == '(' || source[0] == '[')
                {
                    parenDepth++;
                }
                else if (source[0] == ')' || source[0] == ']')
                {
                    parenDepth--;
                }
                else if (source[0] == ',' || source[0] == ';')
                {
                    if (parenDepth == 0)
                    {
                        l.Add(curr);
                        curr = string.Empty;
                        source = source.Substring(1);
                        continue;
                    }
                }
            }
            else
            {//string mode
                // An escaped quote inside a string is kept as backslash plus quote and does not
                // end the string; the string-literal branch of compileStatement unescapes it
                // later.
                if (source.Length >= 2 && source[0] == '\\' && source[1] == '"')
                {
                    curr += "\\\"";
                    source = source.Substring(2);
                    continue;
                }
            }
            curr += source[0];
            source = source.Substring(1);
        }
        // Running out of text means the closing character never appeared at depth 0.
        if (source.Length == 0)
        {
            throw new CompilerException("Missing closing parantesis.", GameException.GAME_EXCEPTION_TYPE.COMPILER_MISSING_PARAN);
        }
        else if (source[0] == endChar)
        {
            source = source.Substring(1);
        }
        if (curr.Length != 0)
        {
            l.Add(curr);
        }
        outSource = source;
        return l;
    }
    /// <summary>
    /// Returns the text before the first place where r matches after some non-space text, at
    /// bracket depth 0 and outside quotes, and leaves source starting at that place. If r never
    /// matches, it returns everything and source becomes empty.
    /// </summary>
    public static string getUntilRegexOp(ref string source, Regex r)
    {
        // Example with the "+" stop set: " b * c - d" returns " b * c " and leaves "- d" in
        // source.
        string curr = string.Empty;
        bool inString = false;
        int parenDepth = 0;
        while (source.Length != 0)
        {
            // Requiring non-space text first keeps a leading sign from ending the operand: for "a
            // * -1" the right side " -1" is not cut at "-" and later parses as the literal -1.
            if (!inString && parenDepth == 0 && curr.Trim().Length != 0 && r.IsMatch(source))
            {
                return curr;
            }
            if (source[0] == '"')
            {
                inString = !inString;
            }
            if (!inString)
            {
                if (source[0] == '(' || source[0] == '[')
                {
                    parenDepth++;
                }
                else if (source[0] == ']')
                {
                    parenDepth--;
                }
                else if (source[0] == ')')
                {
                    // A ')' that drops the depth below 0 has no matching '(' in this text and
                    // raises an error.
                    parenDepth--;
                    if (parenDepth < 0)
                    {
                        throw new CompilerException("Found ) without matching (", GameException.GAME_EXCEPTION_TYPE.COMPILER_MISSING_PARAN);
                    }
                }
            }
            // A backslash before a quote is copied together with the quote in one step, so that
            // quote does not toggle inString.
            if (source.StartsWith("\\\""))
            {
                curr += source[0];
                source = source.Substring(1);
            }
            curr += source[0];
            source = source.Substring(1);
        }
        return curr;
    }
    /// <summary>
    /// Collects the arguments with getParenString and compiles each one with a nested compile,
    /// which must yield exactly one statement; returns the source left after the closing character.
    /// Every call in this file passes null for expectedParams, which skips the count check.
    /// </summary>
    public static string compileParenParam(string source, out List<Statement> code, List<int> expectedParams, string command, char endChar = ')')
    {
        List<string> expressions = getParenString(source, out source, endChar);
        if (expectedParams != null && !expectedParams.Contains(expressions.Count))
        {
            throw new CompilerException(command + " expects " + expectedParams + " parameters got " + expressions.Count + ".", GameException.GAME_EXCEPTION_TYPE.COMPILER_NUM_PARAMS);
        }
        code = new List<Statement>();
        foreach (string currExp in expressions)
        {
            CompiledCode currCompiled = compile(currExp);
            // An empty or whitespace-only argument compiles to zero lines and is rejected here as
            // well.
            if (currCompiled.lines.Count != 1)
            {
                throw new CompilerException("Subexpression yielded multiple or one expressions, can only have one.", GameException.GAME_EXCEPTION_TYPE.COMPILER_NUM_PARAMS);
            }
            code.Add(currCompiled.lines[0].m_statement);
        }
        return source;
    }
    /// <summary>
    /// Called before any token that starts a new value: two values side by side, such as "a b" or
    /// "print(x) y", leave a statement pending and fail here.
    /// </summary>
    public static void throwIfStatementIsSet(Statement currStatement)
    {
        if(currStatement != null)
        {
            throw new CompilerException("All statements in one line must be a part of one complete expression.", GameException.GAME_EXCEPTION_TYPE.COMPILER_COMPLETE_EXPRESSION);
        }
    }
    /// <summary>
    /// Keywords without an entry in m_stackSideEffect leave the stack untouched.
    /// </summary>
    public static void checkIfSideEffect(string command, List<CompilerUtils.FLOW> stack)
    {
        if (m_stackSideEffect.ContainsKey(command))
        {
            m_stackSideEffect[command].Invoke(stack);
        }
    }
    public static CompiledCode compile(string source)
    {
        try
        {
            CompiledCode code = new CompiledCode(source);
            // Every call, including one for a subexpression, gets a fresh flow stack, so a flow
            // keyword inside brackets or on a right-hand side must balance within that text.
            List<CompilerUtils.FLOW> stack = new List<CompilerUtils.FLOW>();
            // Splitting on '\n' leaves any '\r' at line ends, which m_spaceRegex then strips as
            // whitespace.
            string[] lines = source.Split('\n');
            Statement currStatement;
            int codeIndex = 0;
            for (int linesIndex = 0; linesIndex < lines.Length; linesIndex++)
            {
                // A nested compile, run while an outer line is recorded, sees m_lineNum already
                // set and leaves both fields alone.
                bool ownLine = m_lineNum == -1;
                if (ownLine)
                {
                    m_lineNum = linesIndex;
                    m_sourceLine = lines[linesIndex];
                }
                currStatement = compileStatement(lines[linesIndex], stack);
                // Blank and comment-only lines give null and take no slot in code.lines.
                if (currStatement != null)
                {
                    code.lines.Add(new Line(currStatement, lines[linesIndex], linesIndex));
                    if (currStatement is FunctionStatement)
                    {
                        FunctionStatement funcStatement = (FunctionStatement)currStatement;
                        if (code.m_entryPoints.ContainsKey(funcStatement.m_funcName))
                        {
                            throw new CompilerException("Cannot declare function with same name.", GameException.GAME_EXCEPTION_TYPE.COMPILER_FUNC_REDECLARE);
                        }
                        code.m_entryPoints[funcStatement.m_funcName] = new Function(codeIndex, funcStatement);
                    }
                    codeIndex++;
                }
                // Resetting after each line lets the next line record its own number and text; only
                // the call that recorded the line resets it, so the outer line keeps it.
                if (ownLine)
                {
                    m_lineNum = -1;
                }
            }
            // For a top-level call this runs after m_lineNum is back to -1, so the error carries
            // no line prefix.
            if (stack.Count != 0)
            {
                throw new CompilerException("Failed to compile, unclosed if/while/for/function!", GameException.GAME_EXCEPTION_TYPE.COMPILER_NONCLEAR_STACK);
            }
            return code;
        }
        catch (CompilerException e)
        {
            // Line information is added by the innermost compile that catches the error;
            // addLineInformation resets m_lineNum, so enclosing calls take the else branch and
            // rethrow the same exception.
            if (m_lineNum != -1)
            {
                throw addLineInformation(e);
            }
            else
            {
                throw e;
            }
        }
        catch (System.Exception e)
        {
            // Any other exception is wrapped as a CRITICAL compiler error carrying its full text,
            // then gets the same line handling.
            CompilerException compilerE = new CompilerException("Critical Error - make a screenshot!\n" + e.ToString(), GameException.GAME_EXCEPTION_TYPE.CRITICAL);
            if (m_lineNum != -1)
            {
                throw addLineInformation(compilerE);
            }
            else
            {
                throw compilerE;
            }
        }
    }
    /// <summary>
    /// The regexes are anchored with ^, so Replace removes only the match at the start of source;
    /// the groups are read before the text is cut.
    /// </summary>
    public static bool checkMatch(ref string source, Regex regex, out GroupCollection matchGroups)
    {
        if (regex.IsMatch(source))
        {
            matchGroups = regex.Match(source).Groups;

            source = regex.Replace(source, string.Empty);
            return true;
        }
        matchGroups = null;
        return false;
    }
    /// <summary>
    /// Builds one statement from one line by stripping tokens from the front. currStatement is the
    /// expression built so far: value tokens require it to be empty, while dot methods, postfix and
    /// binary operators and index brackets require it and wrap it. The order of the checks matters,
    /// e.g. built-in names before user calls and "==" before "=".
    /// </summary>
    public static Statement compileStatement(string source, List<CompilerUtils.FLOW> stack)
    {
        Statement currStatement = null;
        GroupCollection matchingGroups;
        while (source.Length != 0)
        {
            if (checkMatch(ref source, m_functionRegex, out matchingGroups))
            {
                throwIfStatementIsSet(currStatement);
                // command keeps its matched case for the flow check; only the factory lookup
                // lowercases it.
                string command = matchingGroups[1].Value;
                checkIfSideEffect(command, stack);
                List<Statement> s;
                source = compileParenParam(source, out s, null, command);
                currStatement = m_functionClasses[command.ToLower()](s);
            }
            else if (checkMatch(ref source, m_dotMethodRegex, out matchingGroups))
            {
                if (currStatement == null)
                {
                    throw new CompilerException("Methods using a dot require a statement.", GameException.GAME_EXCEPTION_TYPE.COMPILER_INVALID_DOT);
                }
                string command = matchingGroups[1].Value;
                checkIfSideEffect(command, stack);
                List<Statement> s;
                source = compileParenParam(source, out s, null, command);
                currStatement = m_dotMethods[command](currStatement, s);
            }
            else if (checkMatch(ref source, m_functionDeclareRegex, out matchingGroups))
            {
                // "func f(" cannot match the user-call regex, since "func" is followed by a name
                // rather than "(", so the declaration is recognised here.
                throwIfStatementIsSet(currStatement);
                checkIfSideEffect("func", stack);
                string commandName = matchingGroups[1].Value;
                List<Statement> s;
                source = compileParenParam(source, out s, null, "func");
                currStatement = new FunctionStatement(commandName, s);
            }
            else if (checkMatch(ref source, m_userFunctionCallRegex, out matchingGroups))
            {
                // Any name directly followed by "(" that is not a built-in becomes a user function
                // call; this branch only records the name and compiled arguments.
                throwIfStatementIsSet(currStatement);
                string commandName = matchingGroups[1].Value;
                List<Statement> s;
                source = compileParenParam(source, out s, null, commandName);
                currStatement = new FunctionCallStatement(commandName, s);
            }
            else if (checkMatch(ref source, m_encloseRegex, out matchingGroups))
            {
                // "(" or "[": which table applies depends on whether a statement is pending, so
                // "[1, 2]" is a list literal but "a[1]" is an index.
                string s = matchingGroups[1].Value;
                List<Statement> param;
                if (currStatement == null && m_enclosedNoCurrParams.ContainsKey(s))
                {
                    EnclosedParamNoCurr func = m_enclosedNoCurrParams[s];
                    source = compileParenParam(source, out param, null, "Paranthesis", func.m_endChar);
                    currStatement = func.generate(param);
                }
                else if(m_enclosedCurrParams.ContainsKey(s))
                {
                    EnclosedParamWithCurr funcCurr = m_enclosedCurrParams[s];
                    source = compileParenParam(source, out param, null, "Paranthesis", funcCurr.m_endChar);
                    currStatement = funcCurr.generate(param, currStatement);
                }
                else
                {
                    throw new CompilerException(s+" has invalid placement", GameException.GAME_EXCEPTION_TYPE.COMPILER_MESSED_UP_PARAN);
                }
            }
            else if (checkMatch(ref source, m_noParamRegex, out matchingGroups))
            {
                throwIfStatementIsSet(currStatement);
                // Lowercased so "endIf" and "endif" reach the same table entries.
                string command = matchingGroups[1].Value.ToLower();
                checkIfSideEffect(command, stack);
                currStatement = m_noParamClasses[command]();
            }
            else if (checkMatch(ref source, m_affixRegex, out matchingGroups))
            {
                string affix = matchingGroups[1].Value;
                if(currStatement == null)
                {
                    throw new CompilerException(affix + " requires a left hand side.", GameException.GAME_EXCEPTION_TYPE.COMPILER_MISSING_AIRTH_PARAM);
                }
                currStatement = m_affixStatements[affix](currStatement);
            }
            else if (currStatement == null && checkMatch(ref source, m_intVarRegex, out matchingGroups))
            {
                string match = matchingGroups[0].Value;
                int val;
                // The regex accepts any number of digits; values outside the int range, such as
                // 3000000000, fail TryParse.
                if (!int.TryParse(match, out val))
                {
                    throw new CompilerException("Failed to parse integer. Must be between " + int.MinValue + " and " + int.MaxValue + ".", GameException.GAME_EXCEPTION_TYPE.COMPILER_PARSE_VALUE_ERROR);
                }
                currStatement = new ConstStatement(val);
            }
            else if (checkMatch(ref source, m_inMiddleSpecOpRegex, out matchingGroups))
            {
                // Comparisons and compound assignments take everything left on the line as their
                // right operand, so they bind loosest: "a + b < c" gives (a + b) < c and "a < b +
                // c" gives a < (b + c).
                string middle = matchingGroups[1].Value;
                if (currStatement == null)
                {
                    throw new CompilerException(middle + " requires a left hand side.", GameException.GAME_EXCEPTION_TYPE.COMPILER_MISSING_AIRTH_PARAM);
                }
                List<Line> rightSide = compile(source).lines;
                if (rightSide.Count == 1)
                {
                    currStatement = m_inMiddleStatements[middle](currStatement, rightSide[0].m_statement);
                }
                else
                {
                    throw new CompilerException("Comparison operators require a right hand side that doesn't contain multiple statements.", GameException.GAME_EXCEPTION_TYPE.COMPILER_MISSING_AIRTH_PARAM);
                }
                // The nested compile already consumed the remainder.
                source = string.Empty;
            }
            else if (checkMatch(ref source, m_inMiddleRegex, out matchingGroups))
            {
                string arithOperator = matchingGroups[1].Value;
                if (currStatement == null)
                {
                    throw new CompilerException(arithOperator + " requires a left hand side.", GameException.GAME_EXCEPTION_TYPE.COMPILER_MISSING_AIRTH_PARAM);
                }
                // Only text up to the next operator in this operator's stop set becomes the right
                // operand; the rest stays in source and the loop continues with the new node as
                // the left side, so equal-level chains group left: "a - b - c" gives (a - b) - c.
                Regex arithBinding = m_arithBindingLevels[arithOperator];
                List<Line> rightSide = compile(getUntilRegexOp(ref source, arithBinding)).lines;
                if (rightSide.Count == 1)
                {
                    currStatement = m_inMiddleStatements[arithOperator](currStatement, rightSide[0].m_statement);
                }
                else
                {
                    throw new CompilerException("Arithmetic/boolean operators require a right hand side that doesn't contain multiple statements.", GameException.GAME_EXCEPTION_TYPE.COMPILER_MISSING_AIRTH_PARAM);
                }
            }
            else if (checkMatch(ref source, m_stringVarRegex, out matchingGroups))
            {
                // Reads up to the next unescaped quote; a backslash takes the following character
                // literally, so backslash-quote yields a quote, a doubled backslash yields one
                // backslash and backslash-n yields the letter n.
                string s = string.Empty;
                while (source.Length != 0 && source[0] != '"')
                {
                    if (source[0] == '\\')
                    {
                        if (source.Length >= 2)
                        {
                            s += source[1];
                            // Advances past the backslash here; the step below then skips the
                            // escaped character.
                            source = source.Substring(1);
                        }
                        else
                        {
                            throw new CompilerException("Attempted to escape character, but no character found.", GameException.GAME_EXCEPTION_TYPE.COMPILER_ESCAPE_ERROR);
                        }
                    }
                    else
                    {
                        s += source[0];
                    }
                    source = source.Substring(1);
                }
                if (source.Length == 0)
                {
                    throw new CompilerException("Missing closing quote.", GameException.GAME_EXCEPTION_TYPE.COMPILER_PARSE_VALUE_ERROR);
                }
                // Removes the closing quote.
                source = m_stringVarRegex.Replace(source, string.Empty);
                currStatement = new ConstStatement(s);
            }
            else if (checkMatch(ref source, m_assignRegex, out matchingGroups))
            {
                if (currStatement == null)
                {
                    throw new CompilerException("Assign operations require a left hand side.", GameException.GAME_EXCEPTION_TYPE.COMPILER_MISSING_AIRTH_PARAM);
                }
                // The whole remainder is the right side, so chained assignment groups to the
                // right: in "a = b = c" the assignment b = c becomes the right side of the
                // assignment to a.
                List<Line> rightSide = compile(source).lines;
                if (rightSide.Count == 1)
                {
                    currStatement = new AssignStatement(currStatement, rightSide[0].m_statement);
                }
                else
                {
                    throw new CompilerException("Assign operations require a right hand side that doesn't contain multiple statements.", GameException.GAME_EXCEPTION_TYPE.COMPILER_NUM_PARAMS);
                }
                source = string.Empty;
            }
            else if (checkMatch(ref source, m_varRegex, out matchingGroups))
            {
                throwIfStatementIsSet(currStatement);
                string varName = matchingGroups[0].Value;
                // Lowercased before the check, so "Print" or "TRUE" is rejected as a name even
                // though the keyword regexes are case-sensitive.
                if(m_disallowedVarNamesRegex.IsMatch(varName.ToLower()))
                {
                    throw new CompilerException("Disallowed var name: " + varName + " - conflicts with built-in.", GameException.GAME_EXCEPTION_TYPE.COMPILER_DISALLOWED_VAR_NAME);
                }
                currStatement = new VarStatement(varName);
            }
            else if (checkMatch(ref source, m_spaceRegex, out matchingGroups))
            {
                // Whitespace and comments consume text without touching currStatement.
                continue;//ignore whitespaces
            }
            else
            {
                // Any other leading text, such as a lone "!" or "{", stops compilation of the
                // line.
                throw new CompilerException("Failed to parse remainder of: " + source, GameException.GAME_EXCEPTION_TYPE.COMPILER_GENERAL_PARSE_ERROR);
            }
        }
        // Null when the line held only whitespace or a comment.
        return currStatement;
    }
}
