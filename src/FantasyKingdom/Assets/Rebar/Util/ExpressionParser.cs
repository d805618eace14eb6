/*
 * Turns an infix string into a tree of EvaluatorExpression nodes and can wrap the tree as an
 * EvaluatorFunc. Parser tokenizes the whole string in its constructor. A recursive-descent chain
 * then runs from ParseOr down to ParsePrimary, each level calling the next tighter one, and every
 * binary level associates left. Nodes return doubles, with 1.0 or 0.0 for comparisons and logic.
 * Function calls resolve through EvaluatorFunctions and invoke the registered delegate by
 * reflection. Every syntax or argument error is raised as FormatException, which
 * ParseInfixToExpression turns into a null result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;

namespace Rebar.Util {
    public static class ExpressionParser {
        /// <summary>
        /// A name ends at whitespace or at any of these characters, so "a+b" splits into a, +, b.
        /// Characters such as ~ or ^ end a name but are not operators themselves, so Tokenize then
        /// throws on them.
        /// </summary>
        private const string OperatorCharacters = "@~!%^&*()-+=/<>|,\"";

        /// <summary>
        /// Empty or whitespace-only input returns null without logging. A FormatException from
        /// tokenizing or parsing is logged when logErrors is set and also yields null. Exceptions
        /// of other types propagate.
        /// </summary>
        public static EvaluatorExpression ParseInfixToExpression(string infix, bool logErrors = true) {
            if (infix == null || infix.Trim().Length == 0) {
                return null;
            }

            try {
                return new Parser(infix).ParseAll();
            } catch (FormatException e) {
                if (logErrors) {
                    Log.W("Couldn't parse expression \"{0}\": {1}", infix, e.Message);
                }
                return null;
            }
        }

        /// <summary>
        /// The returned delegate is the tree's GetValue, so each call walks the tree again.
        /// isConstant is false for a failed parse.
        /// </summary>
        public static EvaluatorFunc ParseInfixToFunction(string infix, out bool isConstant) {
            EvaluatorExpression expression = ParseInfixToExpression(infix, true);
            if (expression == null) {
                isConstant = false;
                return null;
            }

            isConstant = expression.IsConstant;
            return expression.GetValue;
        }

        /// <summary>
        /// A constant with an integral result is computed once and stored in a SecureValue, and the
        /// returned delegate reads it back. Example: "2*3" gives 6.0, which passes the checks and
        /// is stored as 6. "7/2" gives 3.5 and returns the plain function.
        /// </summary>
        public static EvaluatorFunc ParseInfixToSecureFunction(string infix, out bool isConstant) {
            EvaluatorFunc function = ParseInfixToFunction(infix, out isConstant);
            if (function == null || !isConstant) {
                return function;
            }

            // Passing null works because a constant tree holds no variable nodes, and
            // FunctionExpression creates a context when it needs one.
            double value = function(null);
            // NaN fails the Floor comparison because NaN is unequal to itself, and infinity fails
            // the range check, so both fall back to the plain function.
            if (value != Math.Floor(value) || value < int.MinValue || value > int.MaxValue) {
                return function;
            }

            SecureValue secureValue = (int)value;
            return context => (int)secureValue;
        }

        /// <summary>
        /// Truth test for &amp;&amp; and ||. NaN counts as false, like 0.
        /// </summary>
        private static bool IsTrue(double value) {
            return value != 0.0 && !double.IsNaN(value);
        }

        /// <summary>
        /// Tokenize always appends End last, and the parser never advances past it, so Current
        /// stays within the list.
        /// </summary>
        private enum TokenType {
            Number,
            Name,
            Function,
            String,
            Operator,
            End
        }

        /// <summary>
        /// Text holds the operator, the name, the function name including its @, or the unescaped
        /// string content. Number is set only for Number tokens. Position is the source index
        /// reported in errors.
        /// </summary>
        private struct Token {
            public TokenType Type;
            public string Text;
            public double Number;
            public int Position;
        }

        private sealed class Parser {
            private readonly string source;
            private readonly List<Token> tokens = new List<Token>();
            private int index;

            public Parser(string source) {
                this.source = source;
                Tokenize();
            }

            /// <summary>
            /// The whole input must be consumed. For "1 2", parsing stops at the second number and
            /// throws unexpected '2'.
            /// </summary>
            public EvaluatorExpression ParseAll() {
                EvaluatorExpression expression = ParseOr();
                if (Current.Type != TokenType.End) {
                    throw Error("unexpected '" + Current.Text + "'");
                }
                return expression;
            }

            private Token Current {
                get { return tokens[index]; }
            }

            private FormatException Error(string message) {
                return new FormatException(message + " at position " + Current.Position);
            }

            private bool AcceptOperator(params string[] operators) {
                if (Current.Type == TokenType.Operator && Array.IndexOf(operators, Current.Text) >= 0) {
                    index++;
                    return true;
                }
                return false;
            }

            private void ExpectOperator(string op) {
                if (!AcceptOperator(op)) {
                    throw Error("expected '" + op + "'");
                }
            }

            private EvaluatorExpression ParseOr() {
                EvaluatorExpression left = ParseAnd();
                while (AcceptOperator("||")) {
                    left = new BinaryExpression("||", left, ParseAnd());
                }
                return left;
            }

            private EvaluatorExpression ParseAnd() {
                EvaluatorExpression left = ParseEquality();
                while (AcceptOperator("&&")) {
                    left = new BinaryExpression("&&", left, ParseEquality());
                }
                return left;
            }

            /// <summary>
            /// op is read before AcceptOperator advances, and read again after each right operand.
            /// For "a==b!=c", this builds (a==b) first and then ((a==b)!=c).
            /// </summary>
            private EvaluatorExpression ParseEquality() {
                EvaluatorExpression left = ParseRelational();
                string op = Current.Text;
                while (AcceptOperator("==", "!=")) {
                    left = new BinaryExpression(op, left, ParseRelational());
                    op = Current.Text;
                }
                return left;
            }

            /// <summary>
            /// A chained comparison is left-associative: 1&lt;2&lt;3 becomes (1&lt;2)&lt;3, which
            /// compares the 1.0 result with 3.
            /// </summary>
            private EvaluatorExpression ParseRelational() {
                EvaluatorExpression left = ParseAdditive();
                string op = Current.Text;
                while (AcceptOperator("<", "<=", ">", ">=")) {
                    left = new BinaryExpression(op, left, ParseAdditive());
                    op = Current.Text;
                }
                return left;
            }

            private EvaluatorExpression ParseAdditive() {
                EvaluatorExpression left = ParseMultiplicative();
                string op = Current.Text;
                while (AcceptOperator("+", "-")) {
                    left = new BinaryExpression(op, left, ParseMultiplicative());
                    op = Current.Text;
                }
                return left;
            }

            private EvaluatorExpression ParseMultiplicative() {
                EvaluatorExpression left = ParseUnary();
                string op = Current.Text;
                while (AcceptOperator("*", "/")) {
                    left = new BinaryExpression(op, left, ParseUnary());
                    op = Current.Text;
                }
                return left;
            }

            /// <summary>
            /// Signs can stack: "--2" becomes Negate(Negate(2)), which is 2, and a leading + adds
            /// no node. Numbers never carry a sign, so "-2*3" is parsed as (-2)*3.
            /// </summary>
            private EvaluatorExpression ParseUnary() {
                if (AcceptOperator("-")) {
                    return new NegateExpression(ParseUnary());
                }
                if (AcceptOperator("+")) {
                    return ParseUnary();
                }
                return ParsePrimary();
            }

            /// <summary>
            /// Parentheses restart at ParseOr. A String token outside an argument list falls to
            /// default and throws.
            /// </summary>
            private EvaluatorExpression ParsePrimary() {
                Token token = Current;
                switch (token.Type) {
                    case TokenType.Number:
                        index++;
                        return new ConstantExpression(token.Number);
                    case TokenType.Name:
                        index++;
                        return new VariableExpression(token.Text);
                    case TokenType.Function:
                        index++;
                        return ParseFunction(token.Text);
                    default:
                        if (AcceptOperator("(")) {
                            EvaluatorExpression inner = ParseOr();
                            ExpectOperator(")");
                            return inner;
                        }
                        throw Error(token.Type == TokenType.End ? "unexpected end" : "unexpected '" + token.Text + "'");
                }
            }

            /// <summary>
            /// The name still has its @, and it is checked before "(" is required, so an unknown
            /// function fails first.
            /// </summary>
            private EvaluatorExpression ParseFunction(string name) {
                if (!EvaluatorFunctions.HasFunction(name)) {
                    throw Error("unknown function " + name);
                }

                ExpectOperator("(");
                List<object> arguments = new List<object>();
                if (!AcceptOperator(")")) {
                    do {
                        // A quoted string counts only as a whole argument. In @f("a"+1), the +
                        // after the string throws expected ')'.
                        if (Current.Type == TokenType.String) {
                            arguments.Add(Current.Text);
                            index++;
                        } else {
                            arguments.Add(ParseOr());
                        }
                    } while (AcceptOperator(","));
                    ExpectOperator(")");
                }

                // Arity and argument kinds are checked in the FunctionExpression constructor, so
                // mismatches fail while parsing.
                return new FunctionExpression(name, EvaluatorFunctions.GetFunctionProperties(name), arguments);
            }

            private void Tokenize() {
                int i = 0;
                while (true) {
                    while (i < source.Length && Char.IsWhiteSpace(source[i])) {
                        i++;
                    }

                    Token token = new Token();
                    token.Position = i;
                    if (i >= source.Length) {
                        token.Type = TokenType.End;
                        token.Text = string.Empty;
                        tokens.Add(token);
                        return;
                    }

                    char c = source[i];
                    // A number starts with a digit, or with a dot that a digit follows, so ".5" is
                    // a number. A lone "." throws as an unexpected character.
                    if (Char.IsDigit(c) || (c == '.' && i + 1 < source.Length && Char.IsDigit(source[i + 1]))) {
                        int start = i;
                        // Dots are gathered without counting them, so "1.2.3" is read whole and
                        // then rejected by TryParse.
                        while (i < source.Length && (Char.IsDigit(source[i]) || source[i] == '.')) {
                            i++;
                        }
                        // The exponent is taken only when digits follow e or E, with an optional
                        // sign: "1.5e3" gives 1500. In "2e", the e is left behind and becomes a
                        // separate Name token.
                        if (i < source.Length && (source[i] == 'e' || source[i] == 'E')) {
                            int exponent = i + 1;
                            if (exponent < source.Length && (source[exponent] == '+' || source[exponent] == '-')) {
                                exponent++;
                            }
                            if (exponent < source.Length && Char.IsDigit(source[exponent])) {
                                i = exponent;
                                while (i < source.Length && Char.IsDigit(source[i])) {
                                    i++;
                                }
                            }
                        }
                        token.Type = TokenType.Number;
                        token.Text = source.Substring(start, i - start);
                        // Invariant culture keeps '.' as the decimal separator in every locale.
                        if (!double.TryParse(token.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out token.Number)) {
                            throw new FormatException("bad number " + token.Text + " at position " + start);
                        }
                    } else if (Char.IsLetter(c) || c == '_') {
                        token.Type = TokenType.Name;
                        token.Text = ReadName(ref i);
                    } else if (c == '@') {
                        i++;
                        token.Type = TokenType.Function;
                        token.Text = "@" + ReadName(ref i);
                        if (token.Text.Length < 2) {
                            throw new FormatException("missing function name at position " + token.Position);
                        }
                    } else if (c == '"') {
                        token.Type = TokenType.String;
                        token.Text = ReadString(ref i);
                    } else {
                        // Two-character operators are tried first so that "<=" stays one token. A
                        // single =, !, & or | matches neither list and throws.
                        string two = i + 1 < source.Length ? source.Substring(i, 2) : null;
                        if (two == "&&" || two == "||" || two == "==" || two == "!=" || two == "<=" || two == ">=") {
                            token.Text = two;
                            i += 2;
                        } else if ("+-*/<>(),".IndexOf(c) >= 0) {
                            token.Text = c.ToString();
                            i++;
                        } else {
                            throw new FormatException("unexpected character '" + c + "' at position " + i);
                        }
                        token.Type = TokenType.Operator;
                    }
                    tokens.Add(token);
                }
            }

            private string ReadName(ref int i) {
                int start = i;
                while (i < source.Length && !Char.IsWhiteSpace(source[i]) && OperatorCharacters.IndexOf(source[i]) < 0) {
                    i++;
                }
                return source.Substring(start, i - start);
            }

            /// <summary>
            /// Starts on the opening quote. A backslash makes the next character literal, so \"
            /// embeds a quote and \n yields a plain n. A missing closing quote throws with the
            /// position of the opening quote. On success, i ends just past the closing quote.
            /// </summary>
            private string ReadString(ref int i) {
                int start = i;
                StringBuilder builder = new StringBuilder();
                i++;
                while (i < source.Length && source[i] != '"') {
                    if (source[i] == '\\' && i + 1 < source.Length) {
                        i++;
                    }
                    builder.Append(source[i]);
                    i++;
                }
                if (i >= source.Length) {
                    throw new FormatException("unterminated string at position " + start);
                }
                i++;
                return builder.ToString();
            }
        }

        private sealed class ConstantExpression : EvaluatorExpression {
            private readonly double value;

            public ConstantExpression(double value) {
                this.value = value;
            }

            public override bool IsConstant {
                get { return true; }
            }

            public override double GetValue(ref EvaluatorVariables context) {
                return value;
            }
        }

        /// <summary>
        /// A variable is never constant, so any variable in an expression keeps
        /// ParseInfixToSecureFunction from caching its value.
        /// </summary>
        private sealed class VariableExpression : EvaluatorExpression {
            private readonly string name;

            public VariableExpression(string name) {
                this.name = name;
            }

            public override bool IsConstant {
                get { return false; }
            }

            public override double GetValue(ref EvaluatorVariables context) {
                // The caller's context wins when it defines the name. Otherwise lookup falls back
                // to the shared EvaluatorVariables.Instance, which still receives the context by
                // ref, possibly null.
                if (context != null && context.HasVariable(name)) {
                    return context.GetValue(name, ref context);
                }
                return EvaluatorVariables.Instance.GetValue(name, ref context);
            }
        }

        private sealed class NegateExpression : EvaluatorExpression {
            private readonly EvaluatorExpression operand;

            public NegateExpression(EvaluatorExpression operand) {
                this.operand = operand;
            }

            public override bool IsConstant {
                get { return operand.IsConstant; }
            }

            public override double GetValue(ref EvaluatorVariables context) {
                return -operand.GetValue(ref context);
            }
        }

        private sealed class BinaryExpression : EvaluatorExpression {
            private readonly string op;
            private readonly EvaluatorExpression left;
            private readonly EvaluatorExpression right;

            public BinaryExpression(string op, EvaluatorExpression left, EvaluatorExpression right) {
                this.op = op;
                this.left = left;
                this.right = right;
            }

            public override bool IsConstant {
                get { return left.IsConstant && right.IsConstant; }
            }

            public override double GetValue(ref EvaluatorVariables context) {
                double a = left.GetValue(ref context);
                switch (op) {
                    case "&&":
                        return IsTrue(a) && IsTrue(right.GetValue(ref context)) ? 1.0 : 0.0;
                    case "||":
                        return IsTrue(a) || IsTrue(right.GetValue(ref context)) ? 1.0 : 0.0;
                }

                double b = right.GetValue(ref context);
                switch (op) {
                    case "+": return a + b;
                    case "-": return a - b;
                    case "*": return a * b;
                    // Division follows double rules, so 1/0 gives infinity and 0/0 gives NaN, with
                    // no exception.
                    case "/": return a / b;
                    case "<": return a < b ? 1.0 : 0.0;
                    case "<=": return a <= b ? 1.0 : 0.0;
                    case ">": return a > b ? 1.0 : 0.0;
                    case ">=": return a >= b ? 1.0 : 0.0;
                    case "==": return a == b ? 1.0 : 0.0;
                    // Only "!=" reaches default, because the parser builds binary nodes only from
                    // the operators listed.
                    default: return a != b ? 1.0 : 0.0;
                }
            }
        }

        /// <summary>
        /// The constructor reads the delegate's Invoke signature once to find an optional leading
        /// EvaluatorVariables parameter and an optional trailing array parameter used for varargs.
        /// Each stored argument is either a literal string or an EvaluatorExpression.
        /// </summary>
        private sealed class FunctionExpression : EvaluatorExpression {
            private readonly Delegate function;
            private readonly bool constant;
            private readonly bool takesContext;
            private readonly ParameterInfo[] parameters;
            private readonly Type varargsType;
            private readonly object[] arguments;

            public FunctionExpression(string name, EvaluatorFunctions.FunctionProperties properties, List<object> arguments) {
                function = properties.Function;
                parameters = function.GetType().GetMethod("Invoke").GetParameters();
                takesContext = parameters.Length > 0 && parameters[0].ParameterType == typeof(EvaluatorVariables);
                int first = takesContext ? 1 : 0;
                int fixedCount = parameters.Length - first;
                // Example: (EvaluatorVariables, double, double[]) sets takesContext, first 1,
                // fixedCount 1 and varargsType double, so one or more arguments are accepted.
                if (parameters.Length > first && parameters[parameters.Length - 1].ParameterType.IsArray) {
                    varargsType = parameters[parameters.Length - 1].ParameterType.GetElementType();
                    fixedCount--;
                }

                if (arguments.Count < fixedCount || (varargsType == null && arguments.Count > fixedCount)) {
                    throw new FormatException(name + " takes " + fixedCount + (varargsType != null ? " or more" : "") + " arguments, not " + arguments.Count);
                }

                // The registered Constant flag is cleared when any argument expression is
                // non-constant. String arguments never clear it.
                constant = properties.Constant;
                for (int i = 0; i < arguments.Count; i++) {
                    Type type = i < fixedCount ? parameters[first + i].ParameterType : varargsType;
                    // A quoted string is required exactly where the parameter type is string. A
                    // number passed to a string parameter throws, and so does a string passed
                    // elsewhere.
                    if ((type == typeof(string)) != (arguments[i] is string)) {
                        throw new FormatException(name + " argument " + (i + 1) + " must be " + (type == typeof(string) ? "a quoted string" : "a number"));
                    }
                    EvaluatorExpression expression = arguments[i] as EvaluatorExpression;
                    if (expression != null && !expression.IsConstant) {
                        constant = false;
                    }
                }
                this.arguments = arguments.ToArray();
            }

            public override bool IsConstant {
                get { return constant; }
            }

            /// <summary>
            /// Each call fills a fresh array: the context first if wanted, then the fixed
            /// arguments, then a typed array of the rest.
            /// </summary>
            public override double GetValue(ref EvaluatorVariables context) {
                object[] values = new object[parameters.Length];
                int next = 0;
                if (takesContext) {
                    // The new context is written back through ref, so nodes evaluated later in the
                    // same tree share this instance.
                    if (context == null) {
                        context = new EvaluatorVariables();
                    }
                    values[next++] = context;
                }

                int fixedCount = parameters.Length - next - (varargsType != null ? 1 : 0);
                for (int i = 0; i < fixedCount; i++) {
                    values[next + i] = Evaluate(arguments[i], parameters[next + i].ParameterType, ref context);
                }
                if (varargsType != null) {
                    // CreateInstance gives an array of the exact element type, such as int[], so
                    // the parameter matches. No extra arguments gives an empty array.
                    Array rest = Array.CreateInstance(varargsType, arguments.Length - fixedCount);
                    for (int i = 0; i < rest.Length; i++) {
                        rest.SetValue(Evaluate(arguments[fixedCount + i], varargsType, ref context), i);
                    }
                    values[values.Length - 1] = rest;
                }

                object result;
                // DynamicInvoke wraps the function's exceptions in TargetInvocationException. The
                // inner exception is rethrown with its original stack trace. The plain throw ends
                // the catch block so that result is assigned on every path afterward.
                try {
                    result = function.DynamicInvoke(values);
                } catch (TargetInvocationException e) {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
                return Convert.ToDouble(result, CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// Strings pass through unchanged. An expression's value is converted unless the
            /// parameter is double, and conversion to int rounds half to even, so 2.5 becomes 2.
            /// </summary>
            private static object Evaluate(object argument, Type type, ref EvaluatorVariables context) {
                EvaluatorExpression expression = argument as EvaluatorExpression;
                if (expression == null) {
                    return argument;
                }
                double value = expression.GetValue(ref context);
                return type == typeof(double) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
        }
    }
}
