using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// A call from the game data, written as <c>functionName(name=value, name=value, ...)</c> (or just <c>functionName</c>),
/// e.g. <c>damage(amount=AP*1.5, type=Magic, targetEffect=fireHit, callout=burnCallout)</c>.
/// The caller reads functionName and runs the matching game action, reading the arguments it wants by name.
///
/// An argument value is either an expression (see <see cref="Expression"/>; evaluated with the snippet's
/// <see cref="Expression.variables"/>) or a plain name or text: a record id, an enum value, a field name,
/// a comma-separated list (<c>fighters=goblin,orc</c>: a piece without <c>name=</c> continues the previous argument)
/// or quoted text (<c>tag="a, b"</c>). Evaluate refreshes the values of the expression arguments;
/// GetFloatArg and GetBoolArg read them, GetStringArg, GetEnumArg and GetRecordArg read the text.
/// A CodeSnippet is an Expression, so the code that fills in an expression's variables fills in a snippet's too.
/// </summary>
public class CodeSnippet : Expression
{
	private static readonly Regex s_namedArgument = new Regex(@"^\s*([A-Za-z_][A-Za-z0-9_]*)\s*=(?!=)(.*)$", RegexOptions.Singleline);

	private class Argument
	{
		public string name;
		public string text;                 // the value as written
		public string stringValue;          // the value without surrounding quotes
		public Expression expression;       // null when the value is empty or not an expression
		public string parseError;           // why the value is not an expression
		public bool evaluated;
		public bool hasValue;
		public float value;
		public string missingVariable;      // set when the last strict evaluation lacked this variable
		public bool isCached;
	}

	private readonly string m_functionName = string.Empty;
	private readonly Dictionary<string, Argument> m_args = new Dictionary<string, Argument>();
	private readonly List<Argument> m_argList = new List<Argument>();

	/// <summary>
	/// Parses the snippet. Malformed text throws a FormatException that names the problem.
	/// </summary>
	public CodeSnippet(string source) : base(source, new Dictionary<string, float>(), false)
	{
		if (IsEmpty)
			return;

		string text = this.source;
		int pos = 0;

		while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_' || text[pos] == '.'))
			pos++;
		m_functionName = text.Substring(0, pos);
		if (m_functionName.Length == 0 || char.IsDigit(m_functionName[0]))
			throw Error("expected a function name at the start");

		while (pos < text.Length && char.IsWhiteSpace(text[pos]))
			pos++;
		if (IsEndOfSnippet(text, pos))
			return;
		if (text[pos] != '(')
			throw Error(string.Format("expected '(' after '{0}', found '{1}'", m_functionName, text[pos]));

		List<string> pieces = new List<string>();
		int end = SplitArguments(text, pos + 1, pieces);
		if (!IsEndOfSnippet(text, end + 1))
			throw Error(string.Format("unexpected text after ')': '{0}'", text.Substring(end + 1).Trim()));

		Argument previous = null;
		foreach (string piece in pieces)
		{
			string trimmed = piece.Trim();
			if (trimmed.Length == 0)
				continue;

			Match match = s_namedArgument.Match(piece);
			if (match.Success)
			{
				string name = match.Groups[1].Value;
				if (m_args.ContainsKey(name))
					throw Error(string.Format("argument '{0}' is given twice", name));

				previous = new Argument();
				previous.name = name;
				previous.text = match.Groups[2].Value.Trim();
				m_args.Add(name, previous);
				m_argList.Add(previous);
			}
			else if (previous != null)
			{
				// a list value such as fighters=goblin,orc: this piece belongs to the argument before it
				previous.text = previous.text + "," + trimmed;
			}
			else
			{
				throw Error(string.Format("argument '{0}' has no name (expected name=value)", trimmed));
			}
		}

		foreach (Argument arg in m_argList)
		{
			PrepareArgument(arg);
		}
	}

	/// <summary>
	/// The name of the action to run, as written before the '('.
	/// </summary>
	public string functionName
	{
		get { return m_functionName; }
	}

	/// <summary>
	/// Evaluates every expression argument with the current variables, so that GetFloatArg and GetBoolArg give
	/// up-to-date values. An argument that lacks a variable throws (naming it) only when it is read as a number.
	/// A snippet has no value of its own: gives 0.
	/// </summary>
	public override float Evaluate()
	{
		EvaluateArguments(true, 0f, false);
		return 0f;
	}

	/// <summary>
	/// Evaluates every expression argument with the current variables; an argument that lacks a variable gets
	/// defaultValue. With shouldCache, the values of arguments that depend on no variable and no chance are kept
	/// for good. A snippet has no value of its own: gives defaultValue.
	/// </summary>
	public override float Evaluate(float defaultValue, bool shouldCache = false)
	{
		EvaluateArguments(false, defaultValue, shouldCache);
		return defaultValue;
	}

	/// <summary>
	/// True when the snippet has an argument with this name.
	/// </summary>
	public bool HasArg(string name)
	{
		return m_args.ContainsKey(name);
	}

	/// <summary>
	/// The value of a number argument, as of the last Evaluate; defaultValue when the argument is absent or empty.
	/// </summary>
	public float GetFloatArg(string name, float defaultValue = 0f)
	{
		Argument arg;
		if (!m_args.TryGetValue(name, out arg) || arg.text.Length == 0)
			return defaultValue;

		if (arg.expression == null)
			throw Error(string.Format("argument '{0}' = '{1}' is not a number: {2}", name, arg.text, arg.parseError));

		if (!arg.evaluated)
			EvaluateArgument(arg, true, 0f, false);

		if (!arg.hasValue)
		{
			throw new KeyNotFoundException(string.Format("CodeSnippet '{0}': argument '{1}' = '{2}': unknown variable '{3}'",
				source, name, arg.text, arg.missingVariable));
		}

		return arg.value;
	}

	/// <summary>
	/// A yes/no argument: true, false, or a number (other than 0 is true); defaultValue when absent or empty.
	/// </summary>
	public bool GetBoolArg(string name, bool defaultValue = false)
	{
		return GetFloatArg(name, defaultValue ? 1f : 0f) != 0f;
	}

	/// <summary>
	/// The text of an argument (without surrounding quotes); defaultValue when absent.
	/// </summary>
	public string GetStringArg(string name, string defaultValue = "")
	{
		Argument arg;
		if (!m_args.TryGetValue(name, out arg))
			return defaultValue;

		return arg.stringValue;
	}

	/// <summary>
	/// An enum argument, by the value's name (a space stands for '_'); defaultValue when absent or empty.
	/// </summary>
	public T GetEnumArg<T>(string name, T defaultValue) where T : struct, Enum
	{
		Argument arg;
		if (!m_args.TryGetValue(name, out arg) || arg.stringValue.Length == 0)
			return defaultValue;

		string valueName = arg.stringValue.Replace(' ', '_');
		T result;
		if (!Enum.TryParse<T>(valueName, true, out result) || !Enum.IsDefined(typeof(T), result))
		{
			throw Error(string.Format("argument '{0}': '{1}' is not a {2} (one of: {3})",
				name, arg.stringValue, typeof(T).Name, string.Join(", ", Enum.GetNames(typeof(T)))));
		}

		return result;
	}

	/// <summary>
	/// The record whose id is the argument's text. Absent, empty or unknown: null, or an exception when required.
	/// While records are still loading, a reference to a record not loaded yet is resolved as the record
	/// loader resolves references between records (and reported by it if that record never turns up).
	/// </summary>
	public T GetRecordArg<T>(string name, bool required = false) where T : BaseRecord<T>
	{
		Argument arg;
		if (!m_args.TryGetValue(name, out arg) || arg.stringValue.Length == 0)
		{
			if (required)
				throw Error(string.Format("required argument '{0}' ({1} id) is missing", name, typeof(T).Name));
			return null;
		}

		string id = arg.stringValue;
		string referencedBy = string.Format("CodeSnippet '{0}' argument {1} references {2} with id '{3}'", source, name, typeof(T).Name, id);
		T record = BaseRecord<T>.FindReferencedRecord(id, referencedBy);

		if (record == null && required)
			throw Error(string.Format("argument '{0}': no {1} with id '{2}'", name, typeof(T).Name, id));

		return record;
	}

	private void PrepareArgument(Argument arg)
	{
		arg.stringValue = Unquote(arg.text);

		if (arg.text.Length == 0)
			return;

		if (arg.stringValue.Length != arg.text.Length)
		{
			arg.parseError = "it is quoted text";
			return;
		}

		try
		{
			arg.expression = new Expression(arg.text, variables);
		}
		catch (FormatException ex)
		{
			// not an expression: a name list or other text, read with GetStringArg
			arg.parseError = ex.Message;
		}
	}

	private void EvaluateArguments(bool strict, float defaultValue, bool shouldCache)
	{
		foreach (Argument arg in m_argList)
		{
			if (arg.expression != null && !arg.isCached)
				EvaluateArgument(arg, strict, defaultValue, shouldCache);
		}
	}

	private static void EvaluateArgument(Argument arg, bool strict, float defaultValue, bool shouldCache)
	{
		float result;
		string missingVariable;
		arg.evaluated = true;

		if (arg.expression.TryEvaluate(out result, out missingVariable))
		{
			arg.value = result;
			arg.hasValue = true;
			arg.missingVariable = null;
			arg.isCached = shouldCache && arg.expression.IsConstant;
		}
		else if (strict)
		{
			arg.value = 0f;
			arg.hasValue = false;
			arg.missingVariable = missingVariable;
		}
		else
		{
			arg.value = defaultValue;
			arg.hasValue = true;
			arg.missingVariable = null;
		}
	}

	/// <summary>
	/// Splits the text between the parentheses at the commas outside nested parentheses, brackets and quotes.
	/// Returns the index of the closing ')'.
	/// </summary>
	private int SplitArguments(string text, int start, List<string> pieces)
	{
		int depth = 0;
		char quote = '\0';
		int pieceStart = start;

		for (int i = start; i < text.Length; i++)
		{
			char c = text[i];

			if (quote != '\0')
			{
				if (c == quote)
					quote = '\0';
			}
			else if (c == '"' || c == '\'')
			{
				quote = c;
			}
			else if (c == '(' || c == '[')
			{
				depth++;
			}
			else if ((c == ')' || c == ']') && depth > 0)
			{
				depth--;
			}
			else if (c == ')')
			{
				pieces.Add(text.Substring(pieceStart, i - pieceStart));
				return i;
			}
			else if (c == ']')
			{
				throw Error(string.Format("unexpected ']' at position {0}", i + 1));
			}
			else if (c == ',' && depth == 0)
			{
				pieces.Add(text.Substring(pieceStart, i - pieceStart));
				pieceStart = i + 1;
			}
		}

		if (quote != '\0')
			throw Error(string.Format("missing closing {0}", quote));
		throw Error("missing ')'");
	}

	private static bool IsEndOfSnippet(string text, int pos)
	{
		string rest = (pos < text.Length) ? text.Substring(pos).Trim() : string.Empty;
		return rest.Length == 0 || rest == ";";
	}

	private static string Unquote(string text)
	{
		if (text.Length >= 2 && (text[0] == '"' || text[0] == '\'') && text[text.Length - 1] == text[0])
			return text.Substring(1, text.Length - 2);
		return text;
	}

	private FormatException Error(string problem)
	{
		return new FormatException(string.Format("CodeSnippet '{0}': {1}", source, problem));
	}
}
