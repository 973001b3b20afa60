/*
 * Builds a playable or test Level from a LEVEL_ENUM value. load creates the Level and attaches its
 * text from DESCRIPTIONS. It then adds a UserMachine and, depending on the level, does one of two
 * things. It either registers a generator delegate that fills input and expected-output lists, or
 * adds one or two named Machines that run fixed scripts written in the game's own language. Each
 * gen_ method and the two inline lambdas build fresh lists from UnityEngine.Random values, and
 * makeRandomList is their shared helper for random integer lists. Values before MAX_LEVEL are
 * counted by getNumLevels, and those after it are test fixtures.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Loader for all the levels. Not very interesting.
/// </summary>
public static class LevelLoader
{
	/// <summary>
	/// getNumLevels counts the values declared before MAX_LEVEL, sandbox included. A new playable
	/// level must therefore be declared above MAX_LEVEL to be counted, and reordering entries
	/// changes every ordinal.
	/// </summary>
	public enum LEVEL_ENUM
	{
		// sandboxes:
		SANDBOX_EMPTY,
		TUTORIAL_SAY_HELLO,
		TUTORIAL_CONCAT_STRINGS,
		TUTORIAL_MULTI_SUM_NUMBERS,
		TUTORIAL_SUM_NUMBERS,
		PROGRAMMING_IS_ODD,
		PROGRAMMING_RANDOM_NUM_LEVEL_GEN,
		HACKING_SIMPLE_EVAL,
		HACKING_TEST_THEN_EVAL,
		PROGRAMMING_RANDOM_NUM_RANDOM_NUM_LEVEL_GEN,
		PROGRAMMING_RANDOM_EVEN_ODD_SUM,
		HACKING_RECV_RANDOM,
		HACKING_CHECKSUM,
		HACKING_DOUBLE_LAST,
		HACKING_PROC_BUF_AUTH,
		HACKING_CHOP_EXPLOIT,
		PROGRAMMING_EXPRESSION_REASSEMBLY,
		HACKING_NEGATIVE_BYTE_OFFSET,
		TUTORIAL_SIMPLE_LOOP,
		TUTORIAL_COUNTDOWN,
		TUTORIAL_IF_ELSE,
		TUTORIAL_IF_ELSE_ADVANCED,
		TUTORIAL_LIST_RETURN_HIGHEST_LOWEST,
		PROGRAMMING_LIST_RETURN_HIGHEST_SEQUENCE,
		PROGRAMMING_SORT_NUMBERS,
		HACKING_RANDOM_ACTOR,
		PROGRAMMING_IS_PRIME,
		TUTORIAL_OUTPUT,
		TUTORIAL_INPUT_OUTPUT,
		TUTORIAL_ADD_THREE,
		TUTORIAL_CONCAT_TWO_STRINGS,
		TUTORIAL_INPUT_LOOP,
		/// <summary>
		/// Take a string, create a buffer, insert the string into the buffer, output the buffer.
		/// </summary>
		TUTORIAL_INSERT_BUFFER,
		/// <summary>
		/// Take a number, create a buffer, output the buffer.
		/// </summary>
		TUTORIAL_CREATE_BUFFER,
		/// <summary>
		/// Take a buffer, create a pointer into the middle of the buffer, output the pointer.
		/// </summary>
		TUTORIAL_PTR_BUFFER,
		/// <summary>
		/// Take a buffer and a number, set the character at that offset to a space, output the buffer.
		/// </summary>
		TUTORIAL_BUFFER_CLEAR_ONE,
		/// <summary>
		/// Take multiple bufferptrs and get the second token from each.
		/// </summary>
		TUTORIAL_BUFFER_GET_TOKEN,
		/// <summary>
		/// Take multiple bufferptrs AND the token to take from each, output each token.
		/// </summary>
		TUTORIAL_BUFFER_GET_N_TOKEN,
		TUTORIAL_LIST_ADD_NUMBERS,
		TUTORIAL_LIST_ADD_NUMBERS_N,
		TUTORIAL_LIST_NTH,
		TUTORIAL_LIST_AVERAGE,
		TUTORIAL_LIST_SEARCH_REMOVE,
		TUTORIAL_LIST_SEARCH_COUNT,
		/// <summary>
		/// As declared, MAX_LEVEL has the ordinal 44. It has no case in load and reaches the
		/// default branch, which throws.
		/// </summary>
		MAX_LEVEL,
		
		// testing levels
		TEST_SLEEP_RECV,
		TEST_WHILE_TRUE_RECV,
		TEST_LEVEL_GEN,
		TEST_LEVEL_CRASH,
		/// <summary>
		/// END_TEST has no case in load, so loading it throws the same "No such level." exception.
		/// </summary>
		END_TEST
	};

	/// <summary>
	/// Generators pick a random entry and append a number from 0 to 9999, giving words such as
	/// "Cat42". Because of that suffix, inputs rarely repeat between runs.
	/// </summary>
	public static readonly List<string> WORDS = new List<string>()
	{
		"Computer",
		"Character",
		"Integer",
		"String",
		"Break",
		"Coffee",
		"Tea",
		"Cat",
		"Dog",
		"List"
	};

	/// <summary>
	/// load only reads this table after a ContainsKey check. The test levels have no entry, so
	/// their description is simply never set.
	/// </summary>
	public static Dictionary<LEVEL_ENUM, string> DESCRIPTIONS = new Dictionary<LEVEL_ENUM, string>()
	{
		{ LEVEL_ENUM.TUTORIAL_OUTPUT, "Send the word \"understood\" (without the quotes) to output. Check the manual on output-function." },
		{ LEVEL_ENUM.TUTORIAL_INPUT_OUTPUT, "Take a word from input, send it twice to output. Check the manual for the input-function. Remember that the input-function will only give you the word once. The numbers are considered a part of the word." },
		{ LEVEL_ENUM.TUTORIAL_SAY_HELLO, "Take a name from input, send \"Hello, \" followed by the name to output. Use the +-operator to concatenate strings. The numbers are considered a part of the name." },
		{ LEVEL_ENUM.TUTORIAL_CONCAT_STRINGS, "Take three strings from input and output them concatenated in reverse order." },
		{ LEVEL_ENUM.TUTORIAL_MULTI_SUM_NUMBERS, "Take two numbers from input, output the sum of them, followed by the result of their multiplication." },
		{ LEVEL_ENUM.TUTORIAL_IF_ELSE, "Take a string from input. If the string is \"Hello\", output \"Hi\", if the string is \"Bye\", output \"See you\". Note that strings are case-sensitive." },
		{ LEVEL_ENUM.TUTORIAL_SIMPLE_LOOP, "Make a loop that outputs numbers 0 through 9. This can be solved one out of many ways." },
		{ LEVEL_ENUM.TUTORIAL_INPUT_LOOP, "Take a number N from input. Make a loop that outputs every number up to (and including) N in ascending order." },
		{ LEVEL_ENUM.TUTORIAL_COUNTDOWN, "Take a number N from input, output a countdown starting from N down to zero." },
		{ LEVEL_ENUM.TUTORIAL_SUM_NUMBERS, "Take 5 random numbers from input() and output the sum to output." },
		{ LEVEL_ENUM.TUTORIAL_IF_ELSE_ADVANCED, "Take an input.\n\n* If the first input is the string \"increment\", the next input will be a number N - output N + 1.\n\n* If the first input string isn't \"increment\", check if the next input is \"stairs\", if it is: output \"protected\", else output \"bad input\"." },
		{ LEVEL_ENUM.TUTORIAL_LIST_RETURN_HIGHEST_LOWEST, "Take multiple list of random numbers from input, output the highest number followed by the lowest number of each list." },
		{ LEVEL_ENUM.TUTORIAL_ADD_THREE, "Take a number N from input. Output N + 3." },
		{ LEVEL_ENUM.TUTORIAL_CONCAT_TWO_STRINGS, "Grab two inputs, concatenate them, output the result." },
		{ LEVEL_ENUM.TUTORIAL_CREATE_BUFFER, "Take a number describing size from input. Create a buffer with that size and output it." },
		{ LEVEL_ENUM.TUTORIAL_INSERT_BUFFER, "Take a word from input. Output it inserted into a buffer of the same length." },
		{ LEVEL_ENUM.TUTORIAL_PTR_BUFFER, "Take a buffer from input. Output a bufferptr that points at the middle of the buffer (rounded down)." },
		{ LEVEL_ENUM.TUTORIAL_BUFFER_CLEAR_ONE, "Take a buffer followed by an offset from input. Output a buffer where the character on the offset has been set to \" \"." },
		{ LEVEL_ENUM.TUTORIAL_BUFFER_GET_TOKEN, "The input contains buffers with words separated by the character \"&\". Output the second word of each buffer." },
		{ LEVEL_ENUM.TUTORIAL_BUFFER_GET_N_TOKEN, "The input contains buffers with words separated by the character \"&\". After each buffer in the input, a word number will follow. Output the nth word of each buffer (zero-indexed)." },
		{ LEVEL_ENUM.TUTORIAL_LIST_NTH, "Take a list followed by a number N from input. Output the Nth element of the list." },
		{ LEVEL_ENUM.TUTORIAL_LIST_ADD_NUMBERS, "Take all numbers from input and put them into a list. Output that list." },
		{ LEVEL_ENUM.TUTORIAL_LIST_ADD_NUMBERS_N, "Take a number N from input. Output a list that contains numbers 0 through N." },
		{ LEVEL_ENUM.TUTORIAL_LIST_AVERAGE, "Take a list of numbers from input. Output the average of the numbers rounded down." },
		{ LEVEL_ENUM.TUTORIAL_LIST_SEARCH_REMOVE, "Take a list of numbers from input followed by a number N. Output a list that contains the numbers of the input list that aren't N." },
		{ LEVEL_ENUM.TUTORIAL_LIST_SEARCH_COUNT, "Take a list of numbers from input followed by a number N. Output the number of occurences of N in the list." },
		{ LEVEL_ENUM.PROGRAMMING_IS_ODD, "Take 5 random numbers from input. Output true for each number that is odd, false for each number that is even." },
		{ LEVEL_ENUM.PROGRAMMING_EXPRESSION_REASSEMBLY, "Input contains expressions that contain the character & in random places. The order of the tokens has also been reversed, terminated with the token END. Re-assemble the expression and output what they evaluate to." },
		{ LEVEL_ENUM.PROGRAMMING_RANDOM_NUM_LEVEL_GEN, "Take 10 random numbers from input(), output them + 5 (individually) to output." },
		{ LEVEL_ENUM.PROGRAMMING_RANDOM_NUM_RANDOM_NUM_LEVEL_GEN, "Take a random number (10-19) of random numbers from input, output them + 3 (individually) to output." },
		{ LEVEL_ENUM.PROGRAMMING_RANDOM_EVEN_ODD_SUM, "Take a random number (10-19) of random numbers from input, output the sum of the even numbers followed by the sum of the odd numbers." },
		{ LEVEL_ENUM.PROGRAMMING_LIST_RETURN_HIGHEST_SEQUENCE, "Take all lists of random length containing random negative and positive numbers from input. For each: output the sum of the highest sequence of numbers of arbitrary starting point and length. You can assume the first number is greater than 0." },
		{ LEVEL_ENUM.PROGRAMMING_SORT_NUMBERS, "Take all lists of random length containing random numbers from input. Output each list sorted. You can assume that each number is unique." },
		{ LEVEL_ENUM.PROGRAMMING_IS_PRIME, "Take 10 random numbers from input. Output true for each prime, false for each non-prime." },
		{ LEVEL_ENUM.HACKING_SIMPLE_EVAL, "Send the other machine the appropriate message. There's an udocumented built-in keyword called exploit that generates a string that if passed into eval on the target machine will hack it." },
		{ LEVEL_ENUM.HACKING_TEST_THEN_EVAL, "This time, the other machine won't be fooled that easily." },
		{ LEVEL_ENUM.HACKING_RECV_RANDOM, "The other machine needs to know that you know it to let you in." },
		{ LEVEL_ENUM.HACKING_CHECKSUM, "You also need to get the checksum right." },
		{ LEVEL_ENUM.HACKING_DOUBLE_LAST, "Two machines! Try using the last-keyword to reply to the machines when they send you a message." },
		{ LEVEL_ENUM.HACKING_PROC_BUF_AUTH, "Time to make a login!" },
		{ LEVEL_ENUM.HACKING_CHOP_EXPLOIT, "Looks like you need to do something strange with your exploit-message." },
		{ LEVEL_ENUM.HACKING_NEGATIVE_BYTE_OFFSET, "Something is fishy about this RPC. Keep in mind that the secret-function will not return the same values on your machine as the target machine." },
		{ LEVEL_ENUM.HACKING_RANDOM_ACTOR, "Not sure why anyone would make this process. Regardless: we need to get past it." },
		{ LEVEL_ENUM.SANDBOX_EMPTY, "This is a sandbox. No goals." }
	};
	
	/// <summary>
	/// Every level gets a UserMachine with a null script. After that, each case either sets a
	/// generator or adds target machines, and SANDBOX_EMPTY does neither.
	/// </summary>
	public static Level load(LEVEL_ENUM level)
	{
		Level lvl = new Level(level);
		
		// The ContainsKey guard avoids a KeyNotFoundException for levels with no text.
		if (DESCRIPTIONS.ContainsKey(level))
		{
			lvl.setLevelDescription(DESCRIPTIONS[level]);
		}
		
		// add for all levels
		lvl.addMachine(new UserMachine(), null);

		// Each constant is a program in the game's scripting language, with its lines joined by
		// "\n". addMachine takes it as the script for that target machine.
		const string simple_recv_and_eval_gold = "receive(a,\"hacker\")\neval(a)";
		// This target evals a second message only after a first message equal to "test" has
		// arrived from "hacker".
		const string a_equals_test_prog_gold = "receive(a,\"hacker\")\nif(a==\"test\")\nreceive(a,\"hacker\")\neval(a)\nendif";
		// This target picks a number from random(6, 100) and decrements it when it is odd. It
		// sends half of it, then evals a later message only if the reply equals the even number.
		// For example, 37 becomes 36, the target sends 18, and it expects the reply 36.
		const string a_equals_random_prog_gold =
			"a=random(6, 100)\n" +
			"if((a%2)==1)\n" +
			"a=a-1\n" +
			"endif\n" +
			"send(a/2, \"\")\n" +
			"receive(b, \"\")\n" +
			"\n" +
			"if (int(b)==a)\n" +
			"receive(c, \"\")\n" +
			"eval(c)\n" +
			"endif";
		// The target sends five values from random(1,40) and keeps a running sum taken modulo 20
		// after each addition. For example, sends of 15, 9, 30, 2 and 11 give sums of 15, 4, 14,
		// 16 and 7, so the expected reply is 7. Any other reply prints "Checksum fail".
		const string checksum_gold =
			"i=0\n" +
			"sum=0\n" +
			"while(i<5)\n" +
			"i=i+1\n" +
			"b=random(1,40)\n" +
			"send(b, \"\")\n" +
			"sum=(b+sum)%20\n" +
			"endwhile\n" +
			"\n" +
			"receive(test, \"\")\n" +
			"if(int(test)==sum)\n" +
			"receive(c, \"\")\n" +
			"eval(c)\n" +
			"else\n" +
			"print(\"Checksum fail\")\n" +
			"endif";
		// Both targets in HACKING_DOUBLE_LAST run this script. Each sleeps a random time, sends
		// that number to "hacker", and reads b from any sender and c from the last sender. It
		// evals c only if b equals its own number.
		const string double_last_gold =
			"a=random(2,10)\n" +
			"sleep(a)\n" +
			"send(a, \"hacker\")\n" +
			"receive(b, \"\")\n" +
			"receive(c, last)\n" +
			"if(a==int(b))\n" +
			"eval(c)\n" +
			"endif\n";
		// The message is copied into a 100-character buffer and read as tokens separated by "a".
		// Tokens are appended while each one has length 1, and the first token of another length
		// ends the loop. The joined string is then passed to eval.
		const string buffer_script =
			"b = buffer(100)\n" +
			"receive(msg, \"\")\n" +
			"b[0].insert(msg)\n" +
			"out=\"\"\n" +
			"ptr = b[0]\n" +
			"while(1)\n" +
			"curr = ptr.token(\"a\")\n" +
			"if (curr.length() != 1)\n" +
			"break\n" +
			"endif\n" +
			"out += curr\n" +
			"endwhile\n" +
			"eval(out)";
		// The message is split on "|" into user, password and payload tokens, in that order. The
		// payload is evaluated only when the first two match the literals in the condition;
		// otherwise the script prints "failure".
		const string proc_buf_auth_script =
			"b = buffer(100)\n" +
			"receive(msg, \"\")\n" +
			"b[0].insert(msg)\n" +
			"ptr=b[0]\n" +
			"user=ptr.token(\"|\")\n" +
			"password=ptr.token(\"|\")\n" +
			"if((user==\"admin\") && (password == \"password\"))\n" +
			"c = ptr.token(\"|\")\n" +
			"eval(c)\n" +
			"else\n" +
			"print(\"failure\")\n" +
			"endif";
		// The first reply to secret(10) decides whether "exec|" or "print|" is written at the
		// start of the buffer. After that, pairs of (offset, text) move the pointer by the offset
		// and insert the text, until a zero offset ends the loop. Reading restarts from b[0], and
		// t2 is evaluated only when the first token reads "eval".
		const string negative_byte_offset_script =
			"b = buffer(100)\n" +
			"ptr = b[0]\n" +
			"receive(in, \"\")\n" +
			"if (in == secret(10))\n" +
			"ptr.insert(\"exec|\")\n" +
			"else\n" +
			"ptr.insert(\"print|\")\n" +
			"endif\n" +
			"while(true)\n" +
			"receive(off, last)\n" +
			"off = int(off)\n" +
			"if (off == 0)\n" +
			"break\n" +
			"endif\n" +
			"ptr += off\n" +
			"receive(msg, last)\n" +
			"ptr.insert(msg)\n" +
			"endwhile\n" +
			"ptr = b[0]\n" +
			"t1 = ptr.token(\"|\")\n" +
			"t2 = ptr.token(\"|\")\n" +
			"if (t1 == \"eval\")\n" +
			"eval(t2)\n" +
			"else\n" +
			"print(t2)\n" +
			"endif\n";
		// Each round broadcasts a random r and applies a different check for r from 0 to 3. Branch
		// 0 needs the reply "cont", branch 1 needs anything except "cont", branch 2 needs the
		// correct sum of two broadcast numbers, and branch 3 evals the reply. A failed check
		// breaks out of the endless loop.
		const string random_actor_script =
			"while(true)\n" +
			"r = random(0, 4)\n" +
			"broadcast(r)\n" +
			"if (r == 0)\n" +
			"receive(v, \"\")\n" +
			"if (v != \"cont\")\n" +
			"break\n" +
			"endif\n" +
			"elsif(r == 1)\n" +
			"receive(v, \"\")\n" +
			"if (v == \"cont\")\n" +
			"break\n" +
			"endif\n" +
			"elsif(r == 2)\n" +
			"r1 = random(1, 10)\n" +
			"r2 = random(1, 10)\n" +
			"broadcast(string(r1) + \"+\" + string(r2))\n" +
			"receive(v, \"\")\n" +
			"if (int(v) != (r1+r2))\n" +
			"break\n" +
			"endif\n" +
			"elsif(r == 3)\n" +
			"receive(v, \"\")\n" +
			"eval(v)\n" +
			"endif\n" +
			"endwhile\n";
		// Generator levels hand Level a SpecGen delegate. Judging by the lambdas below, a SpecGen
		// fills two out lists: the values fed to input and the values the player's output must
		// match.
		switch (level)
		{
			// The sandbox gets only the UserMachine added above.
			case LEVEL_ENUM.SANDBOX_EMPTY:
				break;
			case LEVEL_ENUM.TUTORIAL_OUTPUT:
				lvl.setLevelGenerator(new Level.SpecGen(gen_LEVEL_TUTORIAL_OUTPUT));
				break;
			case LEVEL_ENUM.TUTORIAL_INPUT_OUTPUT:
				lvl.setLevelGenerator(new Level.SpecGen(gen_LEVEL_TUTORIAL_INPUT_OUTPUT));
				break;
			case LEVEL_ENUM.TUTORIAL_SAY_HELLO:
				lvl.setLevelGenerator(new Level.SpecGen(gen_LEVEL_TUTORIAL_SAY_HELLO));
				break;
			case LEVEL_ENUM.TUTORIAL_CONCAT_STRINGS:
				lvl.setLevelGenerator(new Level.SpecGen(gen_LEVEL_TUTORIAL_CONCAT_STRINGS));
				break;
			case LEVEL_ENUM.TUTORIAL_MULTI_SUM_NUMBERS:
				lvl.setLevelGenerator(new Level.SpecGen(gen_LEVEL_TUTORIAL_MULTI_SUM_NUMBERS));
				break;
			case LEVEL_ENUM.TUTORIAL_SUM_NUMBERS:
				lvl.setLevelGenerator(new Level.SpecGen(gen_LEVEL_TUTORIAL_SUM_NUMBERS));
				break;
			case LEVEL_ENUM.TUTORIAL_INPUT_LOOP:
				lvl.setLevelGenerator(new Level.SpecGen(gen_LEVEL_TUTORIAL_INPUT_LOOP));
				break;
			case LEVEL_ENUM.TUTORIAL_SIMPLE_LOOP:
				lvl.setLevelGenerator(new Level.SpecGen(gen_LEVEL_TUTORIAL_SIMPLE_LOOP));
				break;
			case LEVEL_ENUM.TUTORIAL_COUNTDOWN:
				lvl.setLevelGenerator(new Level.SpecGen(gen_LEVEL_TUTORIAL_COUNTDOWN));
				break;
			case LEVEL_ENUM.TUTORIAL_IF_ELSE:
				lvl.setLevelGenerator(new Level.SpecGen(gen_LEVEL_TUTORIAL_IF_ELSE));
				break;
			case LEVEL_ENUM.TUTORIAL_IF_ELSE_ADVANCED:
				lvl.setLevelGenerator(new Level.SpecGen(gen_LEVEL_TUTORIAL_IF_ELSE_ADVANCED));
				break;
			case LEVEL_ENUM.TUTORIAL_LIST_RETURN_HIGHEST_LOWEST:
				lvl.setLevelGenerator(new Level.SpecGen(gen_LEVEL_TUTORIAL_LIST_RETURN_HIGHEST_LOWEST));
				break;
			case LEVEL_ENUM.TUTORIAL_ADD_THREE:
				lvl.setLevelGenerator(new Level.SpecGen(gen_LEVEL_TUTORIAL_ADD_THREE));
				break;
			case LEVEL_ENUM.TUTORIAL_CONCAT_TWO_STRINGS:
				lvl.setLevelGenerator(new Level.SpecGen(gen_LEVEL_TUTORIAL_CONCAT_TWO_STRINGS));
				break;
			case LEVEL_ENUM.TUTORIAL_CREATE_BUFFER:
				lvl.setLevelGenerator(new Level.SpecGen(gen_LEVEL_TUTORIAL_CREATE_BUFFER));
				break;
			case LEVEL_ENUM.TUTORIAL_INSERT_BUFFER:
				lvl.setLevelGenerator(new Level.SpecGen(gen_LEVEL_TUTORIAL_INSERT_BUFFER));
				break;
			case LEVEL_ENUM.TUTORIAL_PTR_BUFFER:
				lvl.setLevelGenerator(new Level.SpecGen(gen_LEVEL_TUTORIAL_PTR_BUFFER));
				break;
			case LEVEL_ENUM.TUTORIAL_BUFFER_CLEAR_ONE:
				lvl.setLevelGenerator(new Level.SpecGen(gen_LEVEL_TUTORIAL_BUFFER_CLEAR_ONE));
				break;
			case LEVEL_ENUM.TUTORIAL_BUFFER_GET_TOKEN:
			// Both token levels share one lambda, which checks the captured level to decide
			// between a fixed token index and a random one sent with each buffer.
			case LEVEL_ENUM.TUTORIAL_BUFFER_GET_N_TOKEN:
				{ // need inner brackets for closures using outer scope
					// All switch sections share one scope, and the search case below declares a
					// local with the same name. The surrounding braces are what let both
					// declarations compile.
					LEVEL_ENUM useful_level = level;
					lvl.setLevelGenerator(new Level.SpecGen((out List<object> input, out List<object> expectedOutput) =>
					{ // closure lambda
						input = new List<object>();
						expectedOutput = new List<object>();
						// generate 4-5 buffers, first collect their tokens to the expected output, then send both buffers and the number specifying which token (if TOKEN_N) to the input
						for (int i = UnityEngine.Random.Range(4, 6); i > 0; i--)
						{
							// GET_TOKEN always wants index 1, the second word. GET_N_TOKEN picks
							// an index from 0 to 3 that matches one of the four words.
							int whichToken = 0;
							if (useful_level == LEVEL_ENUM.TUTORIAL_BUFFER_GET_TOKEN)
							{
								whichToken = 1;
							}
							else
							{
								whichToken = UnityEngine.Random.Range(0, 4);
							}
							string contents = string.Empty;
							// Each word is followed by "&", the last one included. For example,
							// "Cat12&Tea7&Dog300&List5&" with whichToken 2 expects the output
							// "Dog300".
							for (int j = 0; j < 4; j++)
							{
								int randomNum = UnityEngine.Random.Range(0, 10000);
								string randomWord = WORDS[UnityEngine.Random.Range(0, WORDS.Count)] + randomNum;
								contents += randomWord + "&";
								if (j == whichToken)
								{
									expectedOutput.Add(randomWord);
								}
							}
							// The buffer is exactly as long as the contents, so the insert at
							// offset 0 fills it completely.
							Buffer buf = new Buffer(contents.Length);
							buf.insertIntoBuffer(contents, 0);
							input.Add(buf);
							if (useful_level == LEVEL_ENUM.TUTORIAL_BUFFER_GET_N_TOKEN)
							{
								// The index is only placed in the input for GET_N_TOKEN, directly
								// after its buffer. So the input alternates buffer, index, buffer,
								// index.
								input.Add(whichToken);
							}
						}
					}));
				}
				break;
			case LEVEL_ENUM.TUTORIAL_LIST_NTH:
				lvl.setLevelGenerator(new Level.SpecGen(gen_LEVEL_TUTORIAL_LIST_NTH));
				break;
			case LEVEL_ENUM.TUTORIAL_LIST_ADD_NUMBERS:
				lvl.setLevelGenerator(new Level.SpecGen(gen_LEVEL_TUTORIAL_LIST_ADD_NUMBERS));
				break;
			case LEVEL_ENUM.TUTORIAL_LIST_ADD_NUMBERS_N:
				lvl.setLevelGenerator(new Level.SpecGen(gen_LEVEL_TUTORIAL_LIST_ADD_NUMBERS_N));
				break;
			case LEVEL_ENUM.TUTORIAL_LIST_AVERAGE:
				lvl.setLevelGenerator(new Level.SpecGen(gen_LEVEL_TUTORIAL_LIST_AVERAGE));
				break;
			case LEVEL_ENUM.TUTORIAL_LIST_SEARCH_REMOVE:
			case LEVEL_ENUM.TUTORIAL_LIST_SEARCH_COUNT:
				{ // need inner brackets for closures using outer scope
					LEVEL_ENUM useful_level = level;
					lvl.setLevelGenerator(new Level.SpecGen((out List<object> input, out List<object> expectedOutput) =>
					{ // closure lambda
						input = new List<object>();
						expectedOutput = new List<object>();
						// fill a list with 20 random numbers in range 0-19, then pick one of them to search for
						CompilerUtils.ListType randomList = makeRandomList(20, 20, 0, 20);
						// The copy is taken before RemoveAll below changes randomList. Without it,
						// the input list would already be missing the searched number.
						CompilerUtils.ListType inputList = new CompilerUtils.ListType();
						foreach (object o in randomList)
						{
							inputList.Add(o);
						}
						// The searched number is drawn from the list itself, so it always occurs
						// at least once. The count is therefore at least 1, and REMOVE always
						// drops something.
						int toInteract = (int)randomList[UnityEngine.Random.Range(0, randomList.Count)];
						if (useful_level == LEVEL_ENUM.TUTORIAL_LIST_SEARCH_REMOVE)
						{
							// For example, with [3, 7, 3, 1] and toInteract 3, REMOVE expects [7,
							// 1]. COUNT expects 2 for the same list.
							randomList.RemoveAll(obj => (int)obj == toInteract);
							expectedOutput.Add(randomList);
						}
						else
						{
							expectedOutput.Add(randomList.FindAll(obj => (int)obj == toInteract).Count);
						}
						// The input holds two items: the whole list as one value, followed by the
						// searched number.
						input.Add(inputList);
						input.Add(toInteract);
					}));
				}
				break;
			case LEVEL_ENUM.HACKING_SIMPLE_EVAL:
				lvl.addMachine(new Machine("target"), simple_recv_and_eval_gold);
				break;
			case LEVEL_ENUM.HACKING_TEST_THEN_EVAL:
				lvl.addMachine(new Machine("target"), a_equals_test_prog_gold);
				break;
			case LEVEL_ENUM.HACKING_RECV_RANDOM:
				lvl.addMachine(new Machine("target"), a_equals_random_prog_gold);
				break;
			case LEVEL_ENUM.HACKING_CHECKSUM:
				lvl.addMachine(new Machine("target"), checksum_gold);
				break;
			// Two separate Machine instances run the same script, so each draws its own random
			// number and the player has to answer each one separately.
			case LEVEL_ENUM.HACKING_DOUBLE_LAST:
				{
					Machine targetMachine1 = new Machine("target1");
					lvl.addMachine(targetMachine1, double_last_gold);
					Machine targetMachine2 = new Machine("target2");
					lvl.addMachine(targetMachine2, double_last_gold);
				}
				break;
			case LEVEL_ENUM.HACKING_CHOP_EXPLOIT:
				lvl.addMachine(new Machine("target"), buffer_script);
				break;
			case LEVEL_ENUM.HACKING_PROC_BUF_AUTH:
				lvl.addMachine(new Machine("target"), proc_buf_auth_script);
				break;
			case LEVEL_ENUM.HACKING_NEGATIVE_BYTE_OFFSET:
				lvl.addMachine(new Machine("target"), negative_byte_offset_script);
				break;
			case LEVEL_ENUM.HACKING_RANDOM_ACTOR:
				lvl.addMachine(new Machine("target"), random_actor_script);
				break;
			case LEVEL_ENUM.PROGRAMMING_RANDOM_NUM_LEVEL_GEN:
				lvl.setLevelGenerator(new Level.SpecGen(gen_PROGRAM_RANDOM_NUM_LEVEL_GEN));
				break;
			case LEVEL_ENUM.PROGRAMMING_RANDOM_NUM_RANDOM_NUM_LEVEL_GEN:
				lvl.setLevelGenerator(new Level.SpecGen(gen_PROGRAM_RANDOM_NUM_RANDOM_NUM_LEVEL_GEN));
				break;
			case LEVEL_ENUM.PROGRAMMING_RANDOM_EVEN_ODD_SUM:
				lvl.setLevelGenerator(new Level.SpecGen(gen_PROGRAM_RANDOM_EVEN_ODD_SUM));
				break;
			case LEVEL_ENUM.PROGRAMMING_IS_ODD:
				lvl.setLevelGenerator(new Level.SpecGen(gen_PROGRAM_IS_ODD));
				break;
			case LEVEL_ENUM.PROGRAMMING_EXPRESSION_REASSEMBLY:
				lvl.setLevelGenerator(new Level.SpecGen(gen_PROGRAM_EXPRESSION_REASSEMBLY));
				break;
			case LEVEL_ENUM.PROGRAMMING_LIST_RETURN_HIGHEST_SEQUENCE:
				lvl.setLevelGenerator(new Level.SpecGen(gen_PROGRAM_LIST_RETURN_HIGHEST_SEQUENCE));
				break;
			case LEVEL_ENUM.PROGRAMMING_SORT_NUMBERS:
				lvl.setLevelGenerator(new Level.SpecGen(gen_PROGRAM_SORT_NUMBERS));
				break;
			case LEVEL_ENUM.PROGRAMMING_IS_PRIME:
				lvl.setLevelGenerator(new Level.SpecGen(gen_PROGRAM_IS_PRIME));
				break;
			// the testing levels for tests done in C#, not tcs-lang:
			case LEVEL_ENUM.TEST_SLEEP_RECV:
				// This is a C# test fixture: the same test-then-eval target, delayed by a sleep
				// before its first receive.
				lvl.addMachine(new Machine("target"), "sleep(1)\nreceive(a,\"hacker\")\nif(a==\"test\")\nreceive(a,\"hacker\")\neval(a)\nendif");
				break;
			case LEVEL_ENUM.TEST_WHILE_TRUE_RECV:
				// The receive here uses an empty sender name and repeats forever, so the test can
				// send any number of test/payload pairs.
				lvl.addMachine(new Machine("target"), "while(true)\nreceive(a,\"\")\nif(a==\"test\")\nreceive(a,\"\")\neval(a)\nendif\nendwhile");
				break;
			case LEVEL_ENUM.TEST_LEVEL_GEN:
				lvl.setLevelGenerator(new Level.SpecGen(gen_TEST_LEVEL_GEN));
				break;
			case LEVEL_ENUM.TEST_LEVEL_CRASH:
				// withCrashHackable and withEvalExploitable are chained on the new Machine before
				// it is added, with the simplest receive-and-eval script.
				lvl.addMachine(new Machine("target").withCrashHackable(true).withEvalExploitable(false), simple_recv_and_eval_gold);
				break;
			default:
				// Reached by MAX_LEVEL, END_TEST and any value outside the enum.
				throw new SetupException("No such level.", GameException.GAME_EXCEPTION_TYPE.LEVEL_NOT_FOUND);
		}
		return lvl;
	}

	// tutorial output
	private static void gen_LEVEL_TUTORIAL_OUTPUT(out List<object> input, out List<object> expectedOutput)
	{
		// Even with no inputs, an empty list is assigned, because out parameters must be set
		// before the method returns.
		input = new List<object>(); // even though there are no inputs. this (and the other gen_-methods) are here to next by code.
		expectedOutput = new List<object>();
		expectedOutput.Add("understood");
	}

	// tutorial input output
	private static void gen_LEVEL_TUTORIAL_INPUT_OUTPUT(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();
		// A single word, such as "Dog815", is given once and expected twice in a row.
		int random = UnityEngine.Random.Range(0, 10000);
		string word = WORDS[UnityEngine.Random.Range(0, WORDS.Count)] + random;
		input.Add(word);
		expectedOutput.Add(word);
		expectedOutput.Add(word);
	}

	// tutorial say hello
	private static void gen_LEVEL_TUTORIAL_SAY_HELLO(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		int random = UnityEngine.Random.Range(0, 10000);
		List<string> names = new List<string>() {"Shodan", "Sys", "Etc", "Dev", "Shazbot"};
		// The name list is local to this method, and a number from 0 to 9999 is appended as with
		// WORDS.
		string name = names[UnityEngine.Random.Range(0, names.Count)] + random;
		input.Add(name);
		expectedOutput.Add("Hello, " + name);
	}

	// tutorial concat strings
	private static void gen_LEVEL_TUTORIAL_CONCAT_STRINGS(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		// The three inputs arrive in the order "bar", number, "foo", and the expected output joins
		// them in reverse. A middle value of 42 expects "foo42bar".
		string middleWord = string.Empty + UnityEngine.Random.Range(0, 10000);
		input.Add("bar");
		input.Add(middleWord);
		input.Add("foo");
		expectedOutput.Add("foo" + middleWord + "bar");
	}

	// tutorial multi sum numbers
	private static void gen_LEVEL_TUTORIAL_MULTI_SUM_NUMBERS(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		// multi_sum_numbers
		int a = UnityEngine.Random.Range(0, 50);
		// Both operands range from 0 to 49. So the sum is at most 98 and the product at most 2401,
		// and neither comes near int overflow.
		int b = UnityEngine.Random.Range(0, 50);
		input.Add(a);
		input.Add(b);
		expectedOutput.Add(a + b);
		expectedOutput.Add(a * b);
	}

	// tutorial sum numbers
	private static void gen_LEVEL_TUTORIAL_SUM_NUMBERS(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		// Five values from 1 to 19 give a total between 5 and 95.
		int count = 0;
		for (int i = 0; i < 5; i++)
		{
			int thisNum = UnityEngine.Random.Range(1, 20);
			input.Add(thisNum);
			count += thisNum;
		}
		expectedOutput.Add(count);
	}
	
	// level tutorial input loop
	private static void gen_LEVEL_TUTORIAL_INPUT_LOOP(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		// N ranges from 4 to 11. Outputs run from 0 to N inclusive, so N = 6 expects seven
		// numbers, 0 through 6.
		int count = UnityEngine.Random.Range(4, 12);
		for (int i = 0; i <= count; i++)
		{
			expectedOutput.Add(i);
		}
		input.Add(count);
	}

	// level tutorial simple loop
	private static void gen_LEVEL_TUTORIAL_SIMPLE_LOOP(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		// There is no input. The expected output is the fixed sequence 0 to 9.
		for (int i = 0; i < 10; i++)
		{
			expectedOutput.Add(i);
		}
	}

	// level tutorial countdown
	private static void gen_LEVEL_TUTORIAL_COUNTDOWN(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		int countdownCount = UnityEngine.Random.Range(5, 15);
		// N is added to the input before the loop changes countdownCount. The post-decrement then
		// records N first and stops after 0, so 5 expects 5, 4, 3, 2, 1, 0.
		input.Add(countdownCount);
		while (countdownCount >= 0)
		{
			expectedOutput.Add(countdownCount--);
		}
	}

	// level tutorial if-else
	private static void gen_LEVEL_TUTORIAL_IF_ELSE(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		// Range(0, 2) yields 0 or 1, so each of the two greetings is chosen half the time.
		int random = UnityEngine.Random.Range(0, 2);

		if (random == 0)
		{
			input.Add("Hello");
			expectedOutput.Add("Hi");
		}
		else
		{
			input.Add("Bye");
			expectedOutput.Add("See you");
		}
	}

	// level tutorial if-else-advanced
	private static void gen_LEVEL_TUTORIAL_IF_ELSE_ADVANCED(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		// The three cases are equally likely and cover the three rules in the description.
		// "ladder" stands in for any word other than "stairs".
		int random = UnityEngine.Random.Range(0, 3);

		if (random == 0)
		{
			int a = UnityEngine.Random.Range(1, 10);
			input.Add("increment");
			input.Add(a);
			expectedOutput.Add(a + 1);
		}
		else if (random == 1)
		{
			input.Add("something else");
			input.Add("stairs");
			expectedOutput.Add("protected");
		}
		else if (random == 2)
		{
			input.Add("something completely different");
			input.Add("ladder");
			expectedOutput.Add("bad input");
		}
	}
	
	// level tutorial list return highest lowest
	private static void gen_LEVEL_TUTORIAL_LIST_RETURN_HIGHEST_LOWEST(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		for (int i = 0; i < 5; i++)
		{
			int size = UnityEngine.Random.Range(8, 12);
			// The extremes start at int.MinValue and int.MaxValue so that the first element
			// replaces both.
			int max = int.MinValue;
			int min = int.MaxValue;

			CompilerUtils.ListType randomList = new CompilerUtils.ListType();

			for (int j = 0; j < size; j++)
			{
				// Values range from 0 to 499, and each list has 8 to 11 of them.
				int random = UnityEngine.Random.Range(0, 500);
				max = Math.Max(random, max);
				min = Math.Min(random, min);
				randomList.Add(random);
			}
			// For each list, the expected output holds the maximum followed by the minimum. Five
			// lists therefore give ten outputs, while the input holds five list values.
			expectedOutput.Add(max);
			expectedOutput.Add(min);
			input.Add(randomList);
		}
	}

	// level tutorial add three
	private static void gen_LEVEL_TUTORIAL_ADD_THREE(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		// just add_three
		int a = UnityEngine.Random.Range(1, 20);
		expectedOutput.Add(a + 3);
		input.Add(a);
	}

	// level tutorial concat two strings
	private static void gen_LEVEL_TUTORIAL_CONCAT_TWO_STRINGS(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		int random1 = UnityEngine.Random.Range(0, 10000);
		int random2 = UnityEngine.Random.Range(0, 10000);
		string wordOne = WORDS[UnityEngine.Random.Range(0, WORDS.Count)] + random1;
		string wordTwo = WORDS[UnityEngine.Random.Range(0, WORDS.Count)] + random2;
		input.Add(wordOne);
		input.Add(wordTwo);
		// The two words are joined with no separator, for example "Tea3" + "Cat90" gives
		// "Tea3Cat90".
		expectedOutput.Add(wordOne + wordTwo);
	}

	// level tutorial create buffer
	private static void gen_LEVEL_TUTORIAL_CREATE_BUFFER(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		// The size ranges from 0 to 49, so a zero-length buffer can be requested.
		int randomSize = UnityEngine.Random.Range(0, 50);
		input.Add(randomSize);
		Buffer buffer = new Buffer(randomSize);
		expectedOutput.Add(buffer);
	}

	// level tutorial insert buffer
	private static void gen_LEVEL_TUTORIAL_INSERT_BUFFER(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();
		
		int random = UnityEngine.Random.Range(0, 10000);
		string word = WORDS[UnityEngine.Random.Range(0, WORDS.Count)] + random;
		input.Add(word);
		// The expected buffer's length equals the word's length, so the word fills it exactly from
		// offset 0.
		Buffer expectedBuffer = new Buffer(word.Length);
		expectedBuffer.insertIntoBuffer(word, 0);
		expectedOutput.Add(expectedBuffer);
	}

	// level tutorial ptr buffer
	private static void gen_LEVEL_TUTORIAL_PTR_BUFFER(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();
		
		// Sizes from 2 to 49 give a valid middle index. (size - 1) / 2 rounds down, so size 7
		// gives index 3 and size 8 also gives 3.
		int randomSize = UnityEngine.Random.Range(2, 50);
		Buffer b = new Buffer(randomSize);
		input.Add(b);
		expectedOutput.Add(new Buffer.BufferPtr(b, (randomSize - 1) / 2));
	}

	// level tutorial insert buffer and clear one character
	private static void gen_LEVEL_TUTORIAL_BUFFER_CLEAR_ONE(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();
		
		int random = UnityEngine.Random.Range(0, 10000);
		string word = WORDS[UnityEngine.Random.Range(0, WORDS.Count)] + random;
		// The offset is drawn within the word's length, so it always indexes a character that
		// exists.
		int offsetRandom = UnityEngine.Random.Range(0, word.Length);
		Buffer buffer = new Buffer(word.Length);
		buffer.insertIntoBuffer(word, 0);
		input.Add(buffer);
		input.Add(offsetRandom);
		
		// A second buffer is built for the expected result so that the input buffer keeps its
		// original contents. Only the copy gets the space written at the offset.
		buffer = new Buffer(word.Length);
		buffer.insertIntoBuffer(word, 0);
		buffer.m_contents[offsetRandom] = ' ';
		expectedOutput.Add(buffer);
	}

	// generate list with numbers and an index - output the number in the list on that index
	private static void gen_LEVEL_TUTORIAL_LIST_NTH(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();
		
		// Exactly 10 values from 0 to 499. The index is drawn within the list, so it always
		// exists.
		CompilerUtils.ListType randomList = makeRandomList(10, 10, 0, 500);
		int randomIndex = UnityEngine.Random.Range(0, randomList.Count);
		input.Add(randomList);
		input.Add(randomIndex);
		expectedOutput.Add(randomList[randomIndex]);
	}

	// generate list from inputs
	private static void gen_LEVEL_TUTORIAL_LIST_ADD_NUMBERS(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		CompilerUtils.ListType randomList = makeRandomList(10, 10, 0, 500);
		// AddRange feeds the numbers one at a time as separate inputs, while the expected output
		// is the whole list as a single value.
		input.AddRange(randomList);
		expectedOutput.Add(randomList);
	}

	// generate a list from a number
	private static void gen_LEVEL_TUTORIAL_LIST_ADD_NUMBERS_N(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		// N ranges from 8 to 14, and the expected list holds 0 through N inclusive, N + 1 entries
		// in all.
		int randomCount = UnityEngine.Random.Range(8, 15);
		input.Add(randomCount);

		CompilerUtils.ListType output = new CompilerUtils.ListType();
		for (int i = 0; i <= randomCount; i++)
		{
			output.Add(i);
		}
		expectedOutput.Add(output);
	}

	// generate a list and output the average
	private static void gen_LEVEL_TUTORIAL_LIST_AVERAGE(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		CompilerUtils.ListType randomList = makeRandomList(10, 10, 0, 500);
		input.Add(randomList);
		int count = 0;
		for (int i = 0; i < randomList.Count; i++)
		{
			count += (int)randomList[i];
		}
		// All values are non-negative, so integer division rounds down. For example, a sum of 2437
		// over 10 values expects 243.
		expectedOutput.Add(count / randomList.Count);
	}

	// level 4 tutorial programming
	private static void gen_PROGRAM_RANDOM_NUM_LEVEL_GEN(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		// Ten values from 0 to 14, each expected back plus 5. For example, 9 expects 14.
		for (int i = 0; i < 10; i++)
		{
			int thisNum = UnityEngine.Random.Range(0, 15);
			input.Add(thisNum);
			expectedOutput.Add(thisNum + 5);
		}
	}

	// level 5 tutorial programming
	private static void gen_PROGRAM_RANDOM_NUM_RANDOM_NUM_LEVEL_GEN(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		// The count ranges from 10 to 19, and every value is expected back plus 3.
		int count = UnityEngine.Random.Range(10, 20);
		for (int i = 0; i < count; i++)
		{
			int thisNum = UnityEngine.Random.Range(0, 15);
			input.Add(thisNum);
			expectedOutput.Add(thisNum + 3);
		}
	}

	// level 6 tutorial programming
	private static void gen_PROGRAM_RANDOM_EVEN_ODD_SUM(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		int count = UnityEngine.Random.Range(10, 20);
		int even = 0;
		int odd = 0;
		for (int i = 0; i < count; i++)
		{
			// Values range from 1 to 19. The even sum is output before the odd sum, so inputs 2, 3
			// and 4 expect 6 then 3.
			int thisNum = UnityEngine.Random.Range(1, 20);
			input.Add(thisNum);
			if ((thisNum % 2) == 0)
			{
				even += thisNum;
			}
			else
			{
				odd += thisNum;
			}
		}
		expectedOutput.Add(even);
		expectedOutput.Add(odd);
	}

	// level is_odd
	private static void gen_PROGRAM_IS_ODD(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		// Five values from 1 to 19. Because they are positive, % 2 == 1 identifies odd numbers,
		// and one bool is expected per input, in order.
		CompilerUtils.ListType randomList = makeRandomList(5, 5, 1, 20);
		input.AddRange(randomList);
		for (int i = 0; i < input.Count; i++)
		{
			expectedOutput.Add((int)input[i] % 2 == 1);
		}
	}
	
	// level operator reassembly
	private static void gen_PROGRAM_EXPRESSION_REASSEMBLY(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		// Each of the 10 to 19 expressions has the form (a+b)*c, (a-b)*c, (a+b)/c or (a-b)/c, with
		// a and b from 10 to 19 and c from 1 to 4.
		int count = UnityEngine.Random.Range(10, 20);
		for (int i = 0; i < count; i++)
		{
			string humanString = string.Empty;
			int result = 0;
			int num1 = UnityEngine.Random.Range(10, 20);
			int num2 = UnityEngine.Random.Range(10, 20);
			int num3 = UnityEngine.Random.Range(1, 5);

			result += num1;
			if (UnityEngine.Random.Range(0, 2) == 0)
			{
				humanString = humanString + "(" + num1 + "+" + num2 + ")";
				result += num2;
			}
			else
			{
				humanString = humanString + "(" + num1 + "-" + num2 + ")";
				result -= num2;
			}

			if (UnityEngine.Random.Range(0, 2) == 0)
			{
				humanString = humanString + "*" + num3;
				result *= num3;
			}
			else
			{
				humanString = humanString + "/" + num3;
				// C# integer division truncates toward zero, so "(12-15)/2" expects -1 rather than
				// -2.
				result /= num3;
			}
			expectedOutput.Add(result);

			// create a reassembly from this
			string reassembled = string.Empty;
			string tokenBuffer = string.Empty;
			char[] humanArray = humanString.ToCharArray();
			// Before each character there is a one-in-four chance that the text gathered so far is
			// pushed to the front of the result with "&". Each push reverses the chunk order. A
			// split at j == 0 pushes an empty chunk.
			for (int j = 0; j < humanArray.Length; j++)
			{
				if (UnityEngine.Random.Range(0, 4) == 0)
				{ // insert separator
					reassembled = tokenBuffer + "&" + reassembled;
					tokenBuffer = string.Empty;
				}
				tokenBuffer += humanArray[j];
			}
			// The last chunk goes to the front. For example, "(12+15)*3" split before "15" and "*"
			// becomes "*3&15)&(12+&", and adding the terminator gives "*3&15)&(12+&&END&". An
			// empty token therefore sits just before END.
			reassembled = tokenBuffer + "&" + reassembled;
			reassembled = reassembled + "&END&"; // add terminator
			input.Add(reassembled);
		}
	}

	// level list return highest sequence
	private static void gen_PROGRAM_LIST_RETURN_HIGHEST_SEQUENCE(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		for (int i = 0; i < 5; i++)
		{
			// The running sum resets to zero whenever it would go negative, so max tracks the best
			// sum of a contiguous run.
			int current = 0;
			int max = int.MinValue;

			CompilerUtils.ListType lvlList = new CompilerUtils.ListType();
			// Every list starts with a 0, followed by 8 to 11 values from -200 to 199. max
			// therefore never drops below 0.
			lvlList.Add(current);
			lvlList.AddRange(makeRandomList(8, 12, -200, 200));
			max = Math.Max(current, max);
			for (int j = 0; j < lvlList.Count; j++)
			{
				// Example trace for [0, 5, -3, 4, -9]: the running values are 0, 5, 2, 6, 0, so
				// the expected output is 6.
				current = Math.Max((int)lvlList[j] + current, 0);
				max = Math.Max(current, max);
			}

			expectedOutput.Add(max);
			input.Add(lvlList);
		}
	}

	// level sort numbers
	private static void gen_PROGRAM_SORT_NUMBERS(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		for (int i = 0; i < 5; i++)
		{
			int size = UnityEngine.Random.Range(8, 12);
			CompilerUtils.ListType inputList = new CompilerUtils.ListType();
			CompilerUtils.ListType outputList = new CompilerUtils.ListType();
			for (int j = 0; j < size; j++)
			{
				int num = UnityEngine.Random.Range(0, 100);
				// Duplicates are stepped up until unused, which keeps every value unique. Values
				// can therefore exceed 99, for example 99 then 100 if 99 repeats.
				while (inputList.Contains(num))
				{
					num++;
				}
				inputList.Add(num);
				outputList.Add(num);
			}
			// Only the output copy is sorted, and the input list keeps the order in which the
			// numbers were drawn.
			outputList.Sort();
			expectedOutput.Add(outputList);
			input.Add(inputList);
		}
	}

	// level primes
	private static void gen_PROGRAM_IS_PRIME(out List<object> input, out List<object> expectedOutput)
	{
		input = new List<object>();
		expectedOutput = new List<object>();

		for (int i = 0; i < 10; i++)
		{
			int random = UnityEngine.Random.Range(1, 1000);
			input.Add(random);
			// 1 is not prime. 2 is handled before the even check because it is the only even prime.
			bool isPrime = random != 1;
			if (random == 2)
			{
				expectedOutput.Add(true);
				continue;
			}
			if ((random % 2) == 0)
			{
				expectedOutput.Add(false);
				continue;
			}
			// Only odd divisors from 3 up to about the square root are tried. For 9 the bound is
			// ceil(3 + 1) = 4, so 3 is tried and divides it. For 25 the bound is 6, so 3 and 5 are
			// tried.
			for (int j = 3, max = (int)Math.Ceiling(Math.Sqrt(random) + 1); j < max; j+=2)
			{
				if ((random % j) == 0)
				{
					isPrime = false;
					break;
				}
			}
			expectedOutput.Add(isPrime);
		}
	}

	// helper method to make a random list containing random numbers
	public static CompilerUtils.ListType makeRandomList(int minEntries = 8, int maxEntries = 12, int min = 0, int max = 500)
	{
		// Unity's integer Range excludes its upper bound, for both the size and the values. The
		// defaults therefore give 8 to 11 entries from 0 to 499. When minEntries equals
		// maxEntries, the size is exactly that number.
		CompilerUtils.ListType randomList = new CompilerUtils.ListType();
		int size = UnityEngine.Random.Range(minEntries, maxEntries);
		for (int j = 0; j < size; j++)
		{
			randomList.Add(UnityEngine.Random.Range(min, max));
		}
		return randomList;
	}
	
	private static void gen_TEST_LEVEL_GEN(out List<object> input, out List<object> expectedOutput)
	{
		// These are fixed lists for the C# test level, with no randomness, so tests can check
		// exact values.
		input = new List<object> {1, 2, 3};
		expectedOutput = new List<object> {4, 5, 6};
	}
	
	/// <summary>
	/// Gets the number of playable levels.
	/// </summary>
	/// <returns>The number of levels.</returns>
	public static int getNumLevels()
	{
		// The ordinal of MAX_LEVEL equals the number of values declared before it, which includes
		// SANDBOX_EMPTY and excludes the test levels.
		return (int)LEVEL_ENUM.MAX_LEVEL;
	}
}
