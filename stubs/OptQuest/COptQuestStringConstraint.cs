// Stand-in for the optimizer library com.opttek.optquest (an outside optimizer that can't be had): a
// constraint written as text, e.g. "0 <= 2*A + B - C <= 10". Terms are numbers, variable names (or
// [names in brackets]), + - * / and parentheses; sides are compared with <=, >=, <, >, = or ==.
namespace com.opttek.optquest
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    public class COptQuestStringConstraint
    {
        private readonly string name;
        private readonly string equation;
        private List<Node> sides;
        private List<string> comparisons;

        public COptQuestStringConstraint(string name, string equation)
        {
            this.name = name;
            this.equation = equation ?? string.Empty;
        }

        /// <summary>Set when the constraint is added to an optimization; its variables resolve the names.</summary>
        internal COptQuestOptimization Owner { get; set; }

        public string GetName()
        {
            return name;
        }

        public string GetEquation()
        {
            return equation;
        }

        /// <summary>Parses the equation and checks that every name is a variable of the optimization.</summary>
        public void CheckExpression()
        {
            Parse();
            if (Owner != null)
            {
                foreach (string variableName in VariableNames)
                {
                    if (Owner.GetVariable(variableName) == null)
                    {
                        throw new COptQuestException(string.Format("Constraint '{0}': '{1}' is not a variable of the optimization.", name, variableName));
                    }
                }
            }
        }

        /// <summary>True when each side is a sum of constants times variables.</summary>
        public bool IsLinear()
        {
            Parse();
            foreach (Node side in sides)
            {
                if (side.Degree() > 1)
                {
                    return false;
                }
            }
            return true;
        }

        internal IEnumerable<string> VariableNames
        {
            get
            {
                Parse();
                HashSet<string> names = new HashSet<string>(StringComparer.Ordinal);
                foreach (Node side in sides)
                {
                    side.CollectNames(names);
                }
                return names;
            }
        }

        /// <summary>Whether the comparisons hold for the given variable values; an unknown or missing value fails.</summary>
        internal bool IsSatisfied(Func<string, double> valueOf)
        {
            Parse();
            double left = sides[0].Evaluate(valueOf);
            for (int i = 0; i < comparisons.Count; i++)
            {
                double right = sides[i + 1].Evaluate(valueOf);
                if (double.IsNaN(left) || double.IsNaN(right) || !Holds(left, comparisons[i], right))
                {
                    return false;
                }
                left = right;
            }
            return true;
        }

        private static bool Holds(double left, string comparison, double right)
        {
            double tolerance = 1e-9 * Math.Max(1.0, Math.Max(Math.Abs(left), Math.Abs(right)));
            switch (comparison)
            {
                case "<=":
                    return left <= right + tolerance;
                case ">=":
                    return left >= right - tolerance;
                case "<":
                    return left < right;
                case ">":
                    return left > right;
                default:
                    return Math.Abs(left - right) <= tolerance;
            }
        }

        private void Parse()
        {
            if (sides != null)
            {
                return;
            }
            Parser parser = new Parser(equation, name);
            List<Node> parsedSides = new List<Node> { parser.ParseSum() };
            List<string> parsedComparisons = new List<string>();
            string comparison;
            while ((comparison = parser.TakeComparison()) != null)
            {
                parsedComparisons.Add(comparison);
                parsedSides.Add(parser.ParseSum());
            }
            parser.ExpectEnd();
            if (parsedComparisons.Count == 0)
            {
                throw new COptQuestException(string.Format("Constraint '{0}' compares nothing: it needs <=, >=, <, > or =.", name));
            }
            sides = parsedSides;
            comparisons = parsedComparisons;
        }

        private abstract class Node
        {
            /// <summary>Polynomial degree in the variables; int.MaxValue for a division by a variable.</summary>
            public abstract int Degree();

            public abstract double Evaluate(Func<string, double> valueOf);

            public abstract void CollectNames(HashSet<string> names);
        }

        private sealed class NumberNode : Node
        {
            private readonly double value;

            public NumberNode(double value)
            {
                this.value = value;
            }

            public override int Degree() => 0;

            public override double Evaluate(Func<string, double> valueOf) => value;

            public override void CollectNames(HashSet<string> names)
            {
            }
        }

        private sealed class VariableNode : Node
        {
            private readonly string variableName;

            public VariableNode(string variableName)
            {
                this.variableName = variableName;
            }

            public override int Degree() => 1;

            public override double Evaluate(Func<string, double> valueOf) => valueOf(variableName);

            public override void CollectNames(HashSet<string> names)
            {
                names.Add(variableName);
            }
        }

        private sealed class NegateNode : Node
        {
            private readonly Node operand;

            public NegateNode(Node operand)
            {
                this.operand = operand;
            }

            public override int Degree() => operand.Degree();

            public override double Evaluate(Func<string, double> valueOf) => -operand.Evaluate(valueOf);

            public override void CollectNames(HashSet<string> names)
            {
                operand.CollectNames(names);
            }
        }

        private sealed class BinaryNode : Node
        {
            private readonly char op;
            private readonly Node left;
            private readonly Node right;

            public BinaryNode(char op, Node left, Node right)
            {
                this.op = op;
                this.left = left;
                this.right = right;
            }

            public override int Degree()
            {
                int leftDegree = left.Degree();
                int rightDegree = right.Degree();
                switch (op)
                {
                    case '*':
                        return leftDegree == int.MaxValue || rightDegree == int.MaxValue ? int.MaxValue : leftDegree + rightDegree;
                    case '/':
                        return rightDegree == 0 ? leftDegree : int.MaxValue;
                    default:
                        return Math.Max(leftDegree, rightDegree);
                }
            }

            public override double Evaluate(Func<string, double> valueOf)
            {
                double a = left.Evaluate(valueOf);
                double b = right.Evaluate(valueOf);
                switch (op)
                {
                    case '+':
                        return a + b;
                    case '-':
                        return a - b;
                    case '*':
                        return a * b;
                    default:
                        return b == 0.0 ? double.NaN : a / b;
                }
            }

            public override void CollectNames(HashSet<string> names)
            {
                left.CollectNames(names);
                right.CollectNames(names);
            }
        }

        private sealed class Parser
        {
            private readonly string text;
            private readonly string constraintName;
            private int position;

            public Parser(string text, string constraintName)
            {
                this.text = text;
                this.constraintName = constraintName;
            }

            public Node ParseSum()
            {
                Node node = ParseProduct();
                while (true)
                {
                    SkipSpaces();
                    if (Peek() == '+' || Peek() == '-')
                    {
                        char op = text[position++];
                        node = new BinaryNode(op, node, ParseProduct());
                    }
                    else
                    {
                        return node;
                    }
                }
            }

            public string TakeComparison()
            {
                SkipSpaces();
                foreach (string comparison in new[] { "<=", ">=", "==", "<", ">", "=" })
                {
                    if (string.CompareOrdinal(text, position, comparison, 0, comparison.Length) == 0)
                    {
                        position += comparison.Length;
                        return comparison == "==" ? "=" : comparison;
                    }
                }
                return null;
            }

            public void ExpectEnd()
            {
                SkipSpaces();
                if (position < text.Length)
                {
                    throw Error("unexpected '" + text[position] + "'");
                }
            }

            private Node ParseProduct()
            {
                Node node = ParseUnary();
                while (true)
                {
                    SkipSpaces();
                    if (Peek() == '*' || Peek() == '/')
                    {
                        char op = text[position++];
                        node = new BinaryNode(op, node, ParseUnary());
                    }
                    else
                    {
                        return node;
                    }
                }
            }

            private Node ParseUnary()
            {
                SkipSpaces();
                if (Peek() == '-')
                {
                    position++;
                    return new NegateNode(ParseUnary());
                }
                if (Peek() == '+')
                {
                    position++;
                    return ParseUnary();
                }
                return ParsePrimary();
            }

            private Node ParsePrimary()
            {
                SkipSpaces();
                char c = Peek();
                if (c == '(')
                {
                    position++;
                    Node inner = ParseSum();
                    SkipSpaces();
                    if (Peek() != ')')
                    {
                        throw Error("missing ')'");
                    }
                    position++;
                    return inner;
                }
                if (c == '[')
                {
                    int close = text.IndexOf(']', position + 1);
                    if (close < 0)
                    {
                        throw Error("missing ']'");
                    }
                    string bracketed = text.Substring(position + 1, close - position - 1).Trim();
                    position = close + 1;
                    if (bracketed.Length == 0)
                    {
                        throw Error("empty variable name");
                    }
                    return new VariableNode(bracketed);
                }
                if (char.IsDigit(c) || c == '.')
                {
                    return new NumberNode(ReadNumber());
                }
                if (char.IsLetter(c) || c == '_')
                {
                    int start = position;
                    while (position < text.Length && (char.IsLetterOrDigit(text[position]) || text[position] == '_' || text[position] == '.'))
                    {
                        position++;
                    }
                    string word = text.Substring(start, position - start);
                    if (string.Equals(word, "Infinity", StringComparison.OrdinalIgnoreCase))
                    {
                        return new NumberNode(double.PositiveInfinity);
                    }
                    return new VariableNode(word);
                }
                throw Error(position < text.Length ? "unexpected '" + c + "'" : "the expression ends too early");
            }

            private double ReadNumber()
            {
                int start = position;
                while (position < text.Length && (char.IsDigit(text[position]) || text[position] == '.'))
                {
                    position++;
                }
                if (position < text.Length && (text[position] == 'e' || text[position] == 'E'))
                {
                    int exponent = position + 1;
                    if (exponent < text.Length && (text[exponent] == '+' || text[exponent] == '-'))
                    {
                        exponent++;
                    }
                    if (exponent < text.Length && char.IsDigit(text[exponent]))
                    {
                        position = exponent;
                        while (position < text.Length && char.IsDigit(text[position]))
                        {
                            position++;
                        }
                    }
                }
                string number = text.Substring(start, position - start);
                if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                {
                    throw Error("'" + number + "' is not a number");
                }
                return value;
            }

            private char Peek()
            {
                return position < text.Length ? text[position] : '\0';
            }

            private void SkipSpaces()
            {
                while (position < text.Length && char.IsWhiteSpace(text[position]))
                {
                    position++;
                }
            }

            private COptQuestException Error(string problem)
            {
                return new COptQuestException(string.Format("Constraint '{0}' at position {1}: {2}.", constraintName, position + 1, problem));
            }
        }
    }
}
