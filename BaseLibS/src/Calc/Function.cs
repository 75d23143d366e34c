/*
 * The expression text is parsed once into a tree of Node objects, which can then be evaluated many
 * times with different values. CreateFromString hands the text and the combined name list to a
 * Parser. The Parser's recursive methods all move one shared Position cursor, and Peek skips
 * blanks before each look. Names turn into indices into the values array, so the order of
 * variables and then parameters fixes what Evaluate expects. Syntax errors travel as
 * FormatException and come back as a null result plus a message.
 */
using System;
using System.Globalization;
using System.Linq;

namespace BaseLibS.Calc
{
    /// <summary>
    /// An arithmetic expression in named variables, such as "0.75 * n": numbers, variables,
    /// + - * / ^ (power, right-associative), unary minus and parentheses.
    /// </summary>
    [Serializable]
    public partial class Function
    {
        private readonly Node root;
        /// <summary>
        /// The number of names known at parse time, which is the exact length Evaluate demands.
        /// </summary>
        private readonly int variableCount;

        private Function(Node root, int variableCount)
        {
            this.root = root;
            this.variableCount = variableCount;
        }

        /// <summary>
        /// Parses <paramref name="expression"/>. Its names are <paramref name="variables"/> followed by
        /// <paramref name="parameters"/>, valued in that order by <see cref="Evaluate"/>. On a syntax
        /// error it returns null and sets <paramref name="errorMessage"/>.
        /// </summary>
        public static Function CreateFromString(string expression, string[] variables, string[] parameters,
            ref string errorMessage)
        {
            try
            {
                // Array.IndexOf finds the first match, so a name in both lists resolves to the
                // variable. Example: variables {"x"} and parameters {"a"} make "a*x" into
                // values[1] * values[0].
                Parser parser = new Parser(expression, variables.Concat(parameters).ToArray());
                Node root = parser.ParseExpression();
                // Parsing stops at the first character it cannot continue with. For "2 3" the
                // cursor rests on '3', giving "Unexpected '3' at position 3" (1-based).
                if (parser.Position < expression.Length)
                {
                    throw new FormatException($"Unexpected '{expression[parser.Position]}' at position {parser.Position + 1}.");
                }
                return new Function(root, variables.Length + parameters.Length);
            }
            catch (FormatException e)
            {
                // Only FormatException is turned into a message; any other exception reaches the
                // caller.
                errorMessage = e.Message;
                return null;
            }
        }

        /// <summary>
        /// The value for the given values of the variables, then the parameters.
        /// </summary>
        public double Evaluate(params double[] values)
        {
            // A wrong count throws instead of returning a value, because Variable nodes index
            // straight into the array.
            if (values.Length != variableCount)
            {
                throw new ArgumentException($"{variableCount} values are needed, {values.Length} were given.");
            }
            return root.Evaluate(values);
        }

        /// <summary>
        /// The nodes must be serializable too, since a serialized Function carries its whole tree.
        /// </summary>
        [Serializable]
        private abstract class Node
        {
            public abstract double Evaluate(double[] values);
        }

        [Serializable]
        private class Constant : Node
        {
            private readonly double value;
            public Constant(double value) => this.value = value;
            public override double Evaluate(double[] values) => value;
        }

        [Serializable]
        private class Variable : Node
        {
            private readonly int index;
            public Variable(int index) => this.index = index;
            public override double Evaluate(double[] values) => values[index];
        }

        [Serializable]
        private class Negation : Node
        {
            private readonly Node operand;
            public Negation(Node operand) => this.operand = operand;
            public override double Evaluate(double[] values) => -operand.Evaluate(values);
        }

        [Serializable]
        private class Binary : Node
        {
            private readonly char op;
            private readonly Node left;
            private readonly Node right;

            public Binary(char op, Node left, Node right)
            {
                this.op = op;
                this.left = left;
                this.right = right;
            }

            /// <summary>
            /// Both sides are evaluated before the operator is applied. Division by zero follows
            /// IEEE rules (infinity or NaN) and does not throw. The default branch serves '^', the
            /// only other operator the Parser builds.
            /// </summary>
            public override double Evaluate(double[] values)
            {
                double a = left.Evaluate(values);
                double b = right.Evaluate(values);
                switch (op)
                {
                    case '+': return a + b;
                    case '-': return a - b;
                    case '*': return a * b;
                    case '/': return a / b;
                    default: return Math.Pow(a, b);
                }
            }
        }

        /// <summary>
        /// Recursive descent: expression = term {(+|-) term}; term = unary {(*|/) unary};
        /// unary = (+|-) unary | power; power = primary [^ unary]; primary = number | name | (expression).
        /// </summary>
        private class Parser
        {
            private readonly string text;
            private readonly string[] names;

            public Parser(string text, string[] names)
            {
                this.text = text;
                this.names = names;
            }

            /// <summary>
            /// One cursor shared by all parse methods; each leaves it just after what it consumed.
            /// </summary>
            public int Position { get; private set; }

            public Node ParseExpression()
            {
                Node node = ParseTerm();
                // The loop folds to the left, so "8-3-2" becomes (8-3)-2 = 3.
                while (Peek() == '+' || Peek() == '-')
                {
                    char op = text[Position++];
                    node = new Binary(op, node, ParseTerm());
                }
                return node;
            }

            private Node ParseTerm()
            {
                Node node = ParseUnary();
                while (Peek() == '*' || Peek() == '/')
                {
                    char op = text[Position++];
                    node = new Binary(op, node, ParseUnary());
                }
                return node;
            }

            private Node ParseUnary()
            {
                // Minus is taken before the power, so "-2^2" becomes -(2^2) = -4.
                if (Peek() == '-')
                {
                    Position++;
                    return new Negation(ParseUnary());
                }
                if (Peek() == '+')
                {
                    Position++;
                    return ParseUnary();
                }
                Node node = ParsePrimary();
                // The exponent is parsed by ParseUnary, which can itself take a '^'. This makes
                // the power right-associative, "2^3^2" = 2^9 = 512, and allows "2^-1" = 0.5.
                if (Peek() == '^')
                {
                    Position++;
                    node = new Binary('^', node, ParseUnary());
                }
                return node;
            }

            private Node ParsePrimary()
            {
                char c = Peek();
                if (c == '(')
                {
                    Position++;
                    Node node = ParseExpression();
                    if (Peek() != ')') throw new FormatException($"')' expected at position {Position + 1}.");
                    Position++;
                    return node;
                }
                // Peek has already skipped blanks, so the token starts here.
                int start = Position;
                // Digits and dots are taken greedily, so "1.2.3" is read as one token and rejected
                // below. An 'e' must follow directly, with an optional sign; "1e" alone also fails
                // the parse.
                if (char.IsDigit(c) || c == '.')
                {
                    while (Position < text.Length && (char.IsDigit(text[Position]) || text[Position] == '.')) Position++;
                    if (Position < text.Length && (text[Position] == 'e' || text[Position] == 'E'))
                    {
                        Position++;
                        if (Position < text.Length && (text[Position] == '+' || text[Position] == '-')) Position++;
                        while (Position < text.Length && char.IsDigit(text[Position])) Position++;
                    }
                    string number = text.Substring(start, Position - start);
                    // The invariant culture keeps '.' as the decimal point in every locale, and
                    // NumberStyles.Float allows the exponent.
                    if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    {
                        throw new FormatException($"'{number}' is not a number.");
                    }
                    return new Constant(value);
                }
                // A name starts with a letter or '_' and goes on with letters, digits or '_'. The
                // lookup is exact and case-sensitive.
                if (char.IsLetter(c) || c == '_')
                {
                    while (Position < text.Length && (char.IsLetterOrDigit(text[Position]) || text[Position] == '_')) Position++;
                    string name = text.Substring(start, Position - start);
                    int index = Array.IndexOf(names, name);
                    if (index < 0) throw new FormatException($"Unknown name '{name}'.");
                    return new Variable(index);
                }
                // This point is reached at the end of the text (Peek gave '\0') or on a token that
                // cannot start a value, such as ')' or '*'.
                throw new FormatException(Position < text.Length ? $"Unexpected '{c}' at position {Position + 1}." :
                    "Unexpected end of expression.");
            }

            /// <summary>
            /// The next character after blanks, or '\0' at the end.
            /// </summary>
            private char Peek()
            {
                while (Position < text.Length && char.IsWhiteSpace(text[Position])) Position++;
                // '\0' matches none of the operator tests, so every loop stops at the end of the
                // text.
                return Position < text.Length ? text[Position] : '\0';
            }
        }
    }
}
