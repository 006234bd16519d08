using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// An arithmetic expression from the game data (a record's CSV cell, or the text between [] or {} in a description),
/// parsed once and evaluated as often as needed with the values in <see cref="variables"/>.
///
/// Grammar, from lowest to highest precedence:
///   cond ? a : b                      (right-associative)
///   a || b        a &amp;&amp; b
///   a == b   a != b   a &lt; b   a &lt;= b   a &gt; b   a &gt;= b
///   a + b    a - b
///   a * b    a / b    a % b
///   -a   +a   !a
///   a ^ b                             (power, right-associative, binds tighter than unary minus: -2^2 = -4)
///   number (1, 2.5, .5, 1e3, 2f), true, false, variable (letters, digits, '_' and '.'), function(args), ( expr )
/// Functions: min(a, b, ...), max(a, b, ...), floor(x), ceil(x), round(x), abs(x), sqrt(x), pow(x, y),
/// clamp(x, min, max), rand(min, max).
/// Comparisons and logical operators give 1 for true and 0 for false; any value other than 0 counts as true.
/// </summary>
public class Expression
{
	private readonly string m_source;
	private readonly Dictionary<string, float> m_variables;
	private readonly Func<float> m_root;

	// true when the value depends on neither the variables nor chance, so that a cached value stays right
	private readonly bool m_isConstant;
	private bool m_hasCachedValue;
	private float m_cachedValue;

	/// <summary>
	/// Parses the text. A blank (or null) text makes an empty expression; malformed text throws a FormatException
	/// that names the problem and where it is.
	/// </summary>
	public Expression(string source) : this(source, new Dictionary<string, float>(), true)
	{
	}

	/// <summary>
	/// Parses the text, reading its variables from the given dictionary (a CodeSnippet's arguments share the snippet's).
	/// </summary>
	internal Expression(string source, Dictionary<string, float> sharedVariables) : this(source, sharedVariables, true)
	{
	}

	/// <summary>
	/// Keeps the text; parses it as an expression only when asked (a CodeSnippet parses its own text).
	/// </summary>
	protected Expression(string source, Dictionary<string, float> variables, bool parseAsExpression)
	{
		m_source = (source == null) ? string.Empty : source.Trim();
		m_variables = variables;

		if (parseAsExpression && m_source.Length > 0)
		{
			Parser parser = new Parser(this, m_source);
			m_root = parser.ParseAll();
			m_isConstant = !parser.usesVariables && !parser.usesChance;
		}
	}

	/// <summary>
	/// The text the expression was made from (trimmed).
	/// </summary>
	public string source
	{
		get { return m_source; }
	}

	/// <summary>
	/// The values of the variables, by name (case-sensitive). Set them before evaluating.
	/// </summary>
	public Dictionary<string, float> variables
	{
		get { return m_variables; }
	}

	/// <summary>
	/// True when the text was blank: there is nothing to evaluate.
	/// </summary>
	public bool IsEmpty
	{
		get { return m_source.Length == 0; }
	}

	/// <summary>
	/// Evaluates the expression with the current variables. An empty expression gives 0.
	/// A variable that is not in <see cref="variables"/> throws a KeyNotFoundException naming it.
	/// </summary>
	public virtual float Evaluate()
	{
		if (IsEmpty)
			return 0f;

		return Compute();
	}

	/// <summary>
	/// Evaluates the expression with the current variables; gives defaultValue when the expression is empty or
	/// uses a variable that is not in <see cref="variables"/>.
	/// With shouldCache, a value that depends on no variable and no chance is kept, and later evaluations return it.
	/// </summary>
	public virtual float Evaluate(float defaultValue, bool shouldCache = false)
	{
		if (IsEmpty)
			return defaultValue;

		float result;
		string missingVariable;
		if (!TryEvaluate(out result, out missingVariable))
			return defaultValue;

		if (shouldCache && m_isConstant)
		{
			m_cachedValue = result;
			m_hasCachedValue = true;
		}

		return result;
	}

	/// <summary>
	/// True when the value depends on neither variables nor chance.
	/// </summary>
	internal bool IsConstant
	{
		get { return m_isConstant; }
	}

	/// <summary>
	/// Evaluates without throwing for a missing variable: false, with the variable's name, when one is missing.
	/// </summary>
	internal bool TryEvaluate(out float result, out string missingVariable)
	{
		missingVariable = null;
		try
		{
			result = Compute();
			return true;
		}
		catch (MissingVariableException ex)
		{
			result = 0f;
			missingVariable = ex.variableName;
			return false;
		}
	}

	private float Compute()
	{
		if (m_root == null)
			return 0f;

		if (m_hasCachedValue)
			return m_cachedValue;

		return m_root();
	}

	private float GetVariable(string name)
	{
		float value;
		if (m_variables.TryGetValue(name, out value))
			return value;

		throw new MissingVariableException(name, m_source);
	}

	/// <summary>
	/// Thrown when an evaluation needs a variable that has no value.
	/// </summary>
	private class MissingVariableException : KeyNotFoundException
	{
		public readonly string variableName;

		public MissingVariableException(string name, string source)
			: base(string.Format("Expression '{0}': unknown variable '{1}'", source, name))
		{
			variableName = name;
		}
	}

	/// <summary>
	/// Recursive-descent parser: turns the text into a tree of delegates, once.
	/// </summary>
	private class Parser
	{
		private readonly Expression m_owner;
		private readonly string m_text;
		private int m_pos;

		public bool usesVariables;
		public bool usesChance;

		public Parser(Expression owner, string text)
		{
			m_owner = owner;
			m_text = text;
			m_pos = 0;
		}

		public Func<float> ParseAll()
		{
			Func<float> root = ParseConditional();
			SkipSpaces();
			if (m_pos < m_text.Length)
				throw Error(string.Format("unexpected '{0}'", m_text[m_pos]));
			return root;
		}

		private Func<float> ParseConditional()
		{
			Func<float> condition = ParseOr();
			if (!Accept("?"))
				return condition;

			Func<float> whenTrue = ParseConditional();
			Expect(":");
			Func<float> whenFalse = ParseConditional();
			return () => condition() != 0f ? whenTrue() : whenFalse();
		}

		private Func<float> ParseOr()
		{
			Func<float> left = ParseAnd();
			while (Accept("||"))
			{
				Func<float> a = left;
				Func<float> b = ParseAnd();
				left = () => (a() != 0f || b() != 0f) ? 1f : 0f;
			}
			return left;
		}

		private Func<float> ParseAnd()
		{
			Func<float> left = ParseEquality();
			while (Accept("&&"))
			{
				Func<float> a = left;
				Func<float> b = ParseEquality();
				left = () => (a() != 0f && b() != 0f) ? 1f : 0f;
			}
			return left;
		}

		private Func<float> ParseEquality()
		{
			Func<float> left = ParseRelational();
			while (true)
			{
				Func<float> a = left;
				if (Accept("=="))
				{
					Func<float> b = ParseRelational();
					left = () => a() == b() ? 1f : 0f;
				}
				else if (Accept("!="))
				{
					Func<float> b = ParseRelational();
					left = () => a() != b() ? 1f : 0f;
				}
				else
				{
					return left;
				}
			}
		}

		private Func<float> ParseRelational()
		{
			Func<float> left = ParseAdditive();
			while (true)
			{
				Func<float> a = left;
				if (Accept("<="))
				{
					Func<float> b = ParseAdditive();
					left = () => a() <= b() ? 1f : 0f;
				}
				else if (Accept(">="))
				{
					Func<float> b = ParseAdditive();
					left = () => a() >= b() ? 1f : 0f;
				}
				else if (Accept("<"))
				{
					Func<float> b = ParseAdditive();
					left = () => a() < b() ? 1f : 0f;
				}
				else if (Accept(">"))
				{
					Func<float> b = ParseAdditive();
					left = () => a() > b() ? 1f : 0f;
				}
				else
				{
					return left;
				}
			}
		}

		private Func<float> ParseAdditive()
		{
			Func<float> left = ParseMultiplicative();
			while (true)
			{
				Func<float> a = left;
				if (Accept("+"))
				{
					Func<float> b = ParseMultiplicative();
					left = () => a() + b();
				}
				else if (Accept("-"))
				{
					Func<float> b = ParseMultiplicative();
					left = () => a() - b();
				}
				else
				{
					return left;
				}
			}
		}

		private Func<float> ParseMultiplicative()
		{
			Func<float> left = ParseUnary();
			while (true)
			{
				Func<float> a = left;
				if (Accept("*"))
				{
					Func<float> b = ParseUnary();
					left = () => a() * b();
				}
				else if (Accept("/"))
				{
					Func<float> b = ParseUnary();
					left = () => a() / b();
				}
				else if (Accept("%"))
				{
					Func<float> b = ParseUnary();
					left = () => a() % b();
				}
				else
				{
					return left;
				}
			}
		}

		private Func<float> ParseUnary()
		{
			if (Accept("-"))
			{
				Func<float> a = ParseUnary();
				return () => -a();
			}
			if (Accept("+"))
			{
				return ParseUnary();
			}
			if (Peek("!") && !Peek("!="))
			{
				m_pos++;
				Func<float> a = ParseUnary();
				return () => a() == 0f ? 1f : 0f;
			}
			return ParsePower();
		}

		private Func<float> ParsePower()
		{
			Func<float> left = ParsePrimary();
			if (Accept("^"))
			{
				Func<float> a = left;
				Func<float> b = ParseUnary();
				return () => (float)Math.Pow(a(), b());
			}
			return left;
		}

		private Func<float> ParsePrimary()
		{
			SkipSpaces();
			if (m_pos >= m_text.Length)
				throw Error("expected a value but the text ended");

			char c = m_text[m_pos];

			if (Accept("("))
			{
				Func<float> inner = ParseConditional();
				Expect(")");
				return inner;
			}

			if (char.IsDigit(c) || (c == '.' && m_pos + 1 < m_text.Length && char.IsDigit(m_text[m_pos + 1])))
			{
				float number = ParseNumber();
				return () => number;
			}

			if (char.IsLetter(c) || c == '_')
			{
				int start = m_pos;
				string name = ParseName();

				SkipSpaces();
				if (m_pos < m_text.Length && m_text[m_pos] == '(')
				{
					m_pos++;
					return ParseFunction(name, start);
				}

				if (string.Equals(name, "true", StringComparison.OrdinalIgnoreCase))
					return () => 1f;
				if (string.Equals(name, "false", StringComparison.OrdinalIgnoreCase))
					return () => 0f;

				usesVariables = true;
				Expression owner = m_owner;
				return () => owner.GetVariable(name);
			}

			throw Error(string.Format("expected a value, found '{0}'", c));
		}

		private float ParseNumber()
		{
			int start = m_pos;
			while (m_pos < m_text.Length && char.IsDigit(m_text[m_pos]))
				m_pos++;
			if (m_pos < m_text.Length && m_text[m_pos] == '.')
			{
				m_pos++;
				while (m_pos < m_text.Length && char.IsDigit(m_text[m_pos]))
					m_pos++;
			}
			if (m_pos < m_text.Length && (m_text[m_pos] == 'e' || m_text[m_pos] == 'E'))
			{
				int mark = m_pos;
				m_pos++;
				if (m_pos < m_text.Length && (m_text[m_pos] == '+' || m_text[m_pos] == '-'))
					m_pos++;
				if (m_pos < m_text.Length && char.IsDigit(m_text[m_pos]))
				{
					while (m_pos < m_text.Length && char.IsDigit(m_text[m_pos]))
						m_pos++;
				}
				else
				{
					m_pos = mark;
				}
			}

			string digits = m_text.Substring(start, m_pos - start);

			// C#-style float suffix, as in "1.5f"
			if (m_pos < m_text.Length && (m_text[m_pos] == 'f' || m_text[m_pos] == 'F')
				&& (m_pos + 1 >= m_text.Length || !IsNameChar(m_text[m_pos + 1])))
			{
				m_pos++;
			}

			if (m_pos < m_text.Length && (char.IsLetter(m_text[m_pos]) || m_text[m_pos] == '_'))
			{
				int end = m_pos;
				while (end < m_text.Length && IsNameChar(m_text[end]))
					end++;
				throw Error(string.Format("malformed number '{0}'", m_text.Substring(start, end - start)), start);
			}

			float value;
			if (!float.TryParse(digits, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				throw Error(string.Format("malformed number '{0}'", digits));
			return value;
		}

		private string ParseName()
		{
			int start = m_pos;
			while (m_pos < m_text.Length && IsNameChar(m_text[m_pos]))
				m_pos++;

			string name = m_text.Substring(start, m_pos - start);
			if (name.EndsWith(".") || name.Contains(".."))
				throw Error(string.Format("malformed name '{0}'", name), start);
			return name;
		}

		private Func<float> ParseFunction(string name, int start)
		{
			List<Func<float>> args = new List<Func<float>>();
			if (!Accept(")"))
			{
				do
				{
					args.Add(ParseConditional());
				}
				while (Accept(","));
				Expect(")");
			}

			string lower = name.ToLowerInvariant();
			Func<float>[] a = args.ToArray();
			switch (lower)
			{
				case "min":
					CheckArgs(name, a, 1, int.MaxValue, start);
					return () =>
					{
						float result = a[0]();
						for (int i = 1; i < a.Length; i++)
							result = Math.Min(result, a[i]());
						return result;
					};
				case "max":
					CheckArgs(name, a, 1, int.MaxValue, start);
					return () =>
					{
						float result = a[0]();
						for (int i = 1; i < a.Length; i++)
							result = Math.Max(result, a[i]());
						return result;
					};
				case "floor":
					CheckArgs(name, a, 1, 1, start);
					return () => (float)Math.Floor(a[0]());
				case "ceil":
					CheckArgs(name, a, 1, 1, start);
					return () => (float)Math.Ceiling(a[0]());
				case "round":
					CheckArgs(name, a, 1, 1, start);
					return () => (float)Math.Round(a[0]());
				case "abs":
					CheckArgs(name, a, 1, 1, start);
					return () => Math.Abs(a[0]());
				case "sqrt":
					CheckArgs(name, a, 1, 1, start);
					return () => (float)Math.Sqrt(a[0]());
				case "pow":
					CheckArgs(name, a, 2, 2, start);
					return () => (float)Math.Pow(a[0](), a[1]());
				case "clamp":
					CheckArgs(name, a, 3, 3, start);
					return () =>
					{
						float value = a[0]();
						float low = a[1]();
						float high = a[2]();
						return value < low ? low : (value > high ? high : value);
					};
				case "rand":
					CheckArgs(name, a, 2, 2, start);
					usesChance = true;
					return () => UnityEngine.Random.Range(a[0](), a[1]());
				default:
					throw Error(string.Format("unknown function '{0}'", name), start);
			}
		}

		private void CheckArgs(string name, Func<float>[] args, int min, int max, int start)
		{
			if (args.Length >= min && args.Length <= max)
				return;

			string wanted = (min == max) ? min.ToString() : (max == int.MaxValue ? "at least " + min : min + " to " + max);
			throw Error(string.Format("function '{0}' takes {1} argument(s), got {2}", name, wanted, args.Length), start);
		}

		private static bool IsNameChar(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_' || c == '.';
		}

		private void SkipSpaces()
		{
			while (m_pos < m_text.Length && char.IsWhiteSpace(m_text[m_pos]))
				m_pos++;
		}

		private bool Peek(string token)
		{
			SkipSpaces();
			return string.CompareOrdinal(m_text, m_pos, token, 0, token.Length) == 0;
		}

		private bool Accept(string token)
		{
			if (!Peek(token))
				return false;

			m_pos += token.Length;
			return true;
		}

		private void Expect(string token)
		{
			if (Accept(token))
				return;

			if (m_pos >= m_text.Length)
				throw Error(string.Format("expected '{0}' but the text ended", token));
			throw Error(string.Format("expected '{0}', found '{1}'", token, m_text[m_pos]));
		}

		private FormatException Error(string problem)
		{
			return Error(problem, m_pos);
		}

		private FormatException Error(string problem, int position)
		{
			return new FormatException(string.Format("Expression '{0}': {1} at position {2}", m_text, problem, position + 1));
		}
	}
}
