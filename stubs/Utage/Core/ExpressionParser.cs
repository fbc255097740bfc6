// Stand-in for Utage's ExpressionParser: parses and evaluates parameter expressions (numbers, strings, true/false, params incl. `Name[row].Col`, comparisons, && || !, + - * / %, parentheses, = += -= *= /=, statements joined by ';').
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Utage
{
    public class ExpressionParser
    {
        // The source text.
        public string Exp { get; private set; }

        // Parse errors (syntax, unknown parameter) or the error of the last evaluation; empty when fine.
        public string ErrorMsg
        {
            get { return !string.IsNullOrEmpty(parseError) ? parseError : (runtimeError ?? ""); }
        }

        readonly List<Node> statements = new List<Node>();
        string parseError;
        string runtimeError;

        public ExpressionParser(string exp, AdvParamManager param)
        {
            Exp = exp ?? "";
            try
            {
                List<Token> tokens = Tokenize(Exp);
                Parser p = new Parser(tokens);
                statements.AddRange(p.ParseProgram());
                if (statements.Count == 0)
                {
                    parseError = "Empty expression: \"" + Exp + "\"";
                    return;
                }
                if (param != null)
                {
                    foreach (string name in p.Names)
                    {
                        if (!param.ContainsParameter(name))
                        {
                            parseError = string.Format("Unknown parameter \"{0}\" in expression \"{1}\"", name, Exp);
                            return;
                        }
                    }
                }
            }
            catch (ExpressionException e)
            {
                parseError = string.Format("{0} in expression \"{1}\"", e.Message, Exp);
            }
        }

        // Evaluates every statement in order and returns the value of the last one (null on error, see ErrorMsg).
        public object Calc(AdvParamManager param)
        {
            runtimeError = null;
            if (!string.IsNullOrEmpty(parseError))
            {
                return null;
            }
            object result = null;
            try
            {
                foreach (Node n in statements)
                {
                    result = n.Eval(param);
                }
                return result;
            }
            catch (ExpressionException e)
            {
                runtimeError = string.Format("{0} in expression \"{1}\"", e.Message, Exp);
                return null;
            }
        }

        public override string ToString()
        {
            return Exp;
        }

        // ---------------- tokens ----------------

        enum TokenType
        {
            Number,
            String,
            Bool,
            Name,
            Op,
            LParen,
            RParen,
            Semicolon,
        }

        class Token
        {
            public TokenType Type;
            public string Text;
            public object Value;
        }

        class ExpressionException : Exception
        {
            public ExpressionException(string msg) : base(msg)
            {
            }
        }

        static readonly string[] Ops =
        {
            "==", "!=", "<=", ">=", "&&", "||", "+=", "-=", "*=", "/=",
            "<", ">", "=", "+", "-", "*", "/", "%", "!", "&", "|",
        };

        static bool IsNameStart(char c)
        {
            return char.IsLetter(c) || c == '_';
        }

        static bool IsNamePart(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        static List<Token> Tokenize(string s)
        {
            List<Token> list = new List<Token>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (c == '\n' || c == '\r' || c == ';')
                {
                    list.Add(new Token { Type = TokenType.Semicolon, Text = ";" });
                    i++;
                    continue;
                }
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                {
                    int start = i;
                    bool isFloat = false;
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.'))
                    {
                        if (s[i] == '.')
                        {
                            isFloat = true;
                        }
                        i++;
                    }
                    string num = s.Substring(start, i - start);
                    if (i < s.Length && (s[i] == 'f' || s[i] == 'F'))
                    {
                        isFloat = true;
                        i++;
                    }
                    if (i < s.Length && IsNamePart(s[i]))
                    {
                        throw new ExpressionException("Bad number \"" + num + s[i] + "\"");
                    }
                    object v;
                    if (isFloat)
                    {
                        float f;
                        if (!float.TryParse(num, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                        {
                            throw new ExpressionException("Bad number \"" + num + "\"");
                        }
                        v = f;
                    }
                    else
                    {
                        int n;
                        if (!int.TryParse(num, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
                        {
                            throw new ExpressionException("Bad number \"" + num + "\"");
                        }
                        v = n;
                    }
                    list.Add(new Token { Type = TokenType.Number, Text = num, Value = v });
                    continue;
                }
                if (c == '\'' || c == '"')
                {
                    char quote = c;
                    int end = s.IndexOf(quote, i + 1);
                    if (end < 0)
                    {
                        throw new ExpressionException("Unclosed string");
                    }
                    string str = s.Substring(i + 1, end - i - 1);
                    list.Add(new Token { Type = TokenType.String, Text = str, Value = str });
                    i = end + 1;
                    continue;
                }
                if (IsNameStart(c))
                {
                    int start = i;
                    while (i < s.Length && IsNamePart(s[i]))
                    {
                        i++;
                    }
                    if (i < s.Length && s[i] == '[')
                    {
                        int rb = s.IndexOf(']', i + 1);
                        if (rb < 0)
                        {
                            throw new ExpressionException("Unclosed '['");
                        }
                        i = rb + 1;
                        if (i >= s.Length || s[i] != '.')
                        {
                            throw new ExpressionException("Expected '.Column' after \"" + s.Substring(start, i - start) + "\"");
                        }
                        i++;
                        int colStart = i;
                        while (i < s.Length && IsNamePart(s[i]))
                        {
                            i++;
                        }
                        if (i == colStart)
                        {
                            throw new ExpressionException("Missing column name after \"" + s.Substring(start, i - start) + "\"");
                        }
                    }
                    string name = s.Substring(start, i - start);
                    if (string.Equals(name, "true", StringComparison.OrdinalIgnoreCase))
                    {
                        list.Add(new Token { Type = TokenType.Bool, Text = name, Value = true });
                    }
                    else if (string.Equals(name, "false", StringComparison.OrdinalIgnoreCase))
                    {
                        list.Add(new Token { Type = TokenType.Bool, Text = name, Value = false });
                    }
                    else
                    {
                        list.Add(new Token { Type = TokenType.Name, Text = name });
                    }
                    continue;
                }
                if (c == '(')
                {
                    list.Add(new Token { Type = TokenType.LParen, Text = "(" });
                    i++;
                    continue;
                }
                if (c == ')')
                {
                    list.Add(new Token { Type = TokenType.RParen, Text = ")" });
                    i++;
                    continue;
                }
                string op = null;
                foreach (string o in Ops)
                {
                    if (string.CompareOrdinal(s, i, o, 0, o.Length) == 0)
                    {
                        op = o;
                        break;
                    }
                }
                if (op == null)
                {
                    throw new ExpressionException("Unexpected character '" + c + "'");
                }
                i += op.Length;
                if (op == "&") op = "&&";
                if (op == "|") op = "||";
                list.Add(new Token { Type = TokenType.Op, Text = op });
            }
            return list;
        }

        // ---------------- parser ----------------

        class Parser
        {
            readonly List<Token> tokens;
            int pos;
            public readonly List<string> Names = new List<string>();

            public Parser(List<Token> tokens)
            {
                this.tokens = tokens;
            }

            Token Peek(int offset = 0)
            {
                int i = pos + offset;
                return i < tokens.Count ? tokens[i] : null;
            }

            bool IsOp(Token t, string op)
            {
                return t != null && t.Type == TokenType.Op && t.Text == op;
            }

            public List<Node> ParseProgram()
            {
                List<Node> list = new List<Node>();
                while (pos < tokens.Count)
                {
                    if (Peek().Type == TokenType.Semicolon)
                    {
                        pos++;
                        continue;
                    }
                    list.Add(ParseStatement());
                    Token t = Peek();
                    if (t != null && t.Type != TokenType.Semicolon)
                    {
                        throw new ExpressionException("Unexpected \"" + t.Text + "\"");
                    }
                }
                return list;
            }

            Node ParseStatement()
            {
                Token t = Peek();
                Token next = Peek(1);
                if (t != null && t.Type == TokenType.Name && next != null && next.Type == TokenType.Op
                    && (next.Text == "=" || next.Text == "+=" || next.Text == "-=" || next.Text == "*=" || next.Text == "/="))
                {
                    pos += 2;
                    Names.Add(t.Text);
                    Node value = ParseOr();
                    return new AssignNode(t.Text, next.Text, value);
                }
                return ParseOr();
            }

            Node ParseOr()
            {
                Node left = ParseAnd();
                while (IsOp(Peek(), "||"))
                {
                    pos++;
                    left = new BinaryNode("||", left, ParseAnd());
                }
                return left;
            }

            Node ParseAnd()
            {
                Node left = ParseEquality();
                while (IsOp(Peek(), "&&"))
                {
                    pos++;
                    left = new BinaryNode("&&", left, ParseEquality());
                }
                return left;
            }

            Node ParseEquality()
            {
                Node left = ParseRelational();
                while (IsOp(Peek(), "==") || IsOp(Peek(), "!="))
                {
                    string op = Peek().Text;
                    pos++;
                    left = new BinaryNode(op, left, ParseRelational());
                }
                return left;
            }

            Node ParseRelational()
            {
                Node left = ParseAdditive();
                while (IsOp(Peek(), "<") || IsOp(Peek(), "<=") || IsOp(Peek(), ">") || IsOp(Peek(), ">="))
                {
                    string op = Peek().Text;
                    pos++;
                    left = new BinaryNode(op, left, ParseAdditive());
                }
                return left;
            }

            Node ParseAdditive()
            {
                Node left = ParseMultiplicative();
                while (IsOp(Peek(), "+") || IsOp(Peek(), "-"))
                {
                    string op = Peek().Text;
                    pos++;
                    left = new BinaryNode(op, left, ParseMultiplicative());
                }
                return left;
            }

            Node ParseMultiplicative()
            {
                Node left = ParseUnary();
                while (IsOp(Peek(), "*") || IsOp(Peek(), "/") || IsOp(Peek(), "%"))
                {
                    string op = Peek().Text;
                    pos++;
                    left = new BinaryNode(op, left, ParseUnary());
                }
                return left;
            }

            Node ParseUnary()
            {
                Token t = Peek();
                if (IsOp(t, "!") || IsOp(t, "-") || IsOp(t, "+"))
                {
                    pos++;
                    return new UnaryNode(t.Text, ParseUnary());
                }
                return ParsePrimary();
            }

            Node ParsePrimary()
            {
                Token t = Peek();
                if (t == null)
                {
                    throw new ExpressionException("Unexpected end");
                }
                pos++;
                switch (t.Type)
                {
                    case TokenType.Number:
                    case TokenType.String:
                    case TokenType.Bool:
                        return new ConstNode(t.Value);
                    case TokenType.Name:
                        Names.Add(t.Text);
                        return new NameNode(t.Text);
                    case TokenType.LParen:
                        Node inner = ParseOr();
                        Token close = Peek();
                        if (close == null || close.Type != TokenType.RParen)
                        {
                            throw new ExpressionException("Missing ')'");
                        }
                        pos++;
                        return inner;
                    default:
                        throw new ExpressionException("Unexpected \"" + t.Text + "\"");
                }
            }
        }

        // ---------------- evaluation ----------------

        abstract class Node
        {
            public abstract object Eval(AdvParamManager param);
        }

        class ConstNode : Node
        {
            readonly object value;

            public ConstNode(object value)
            {
                this.value = value;
            }

            public override object Eval(AdvParamManager param)
            {
                return value;
            }
        }

        class NameNode : Node
        {
            readonly string name;

            public NameNode(string name)
            {
                this.name = name;
            }

            public override object Eval(AdvParamManager param)
            {
                object v;
                if (param == null || !param.TryGetParameter(name, out v))
                {
                    throw new ExpressionException("Unknown parameter \"" + name + "\"");
                }
                return v;
            }
        }

        class UnaryNode : Node
        {
            readonly string op;
            readonly Node operand;

            public UnaryNode(string op, Node operand)
            {
                this.op = op;
                this.operand = operand;
            }

            public override object Eval(AdvParamManager param)
            {
                object v = operand.Eval(param);
                switch (op)
                {
                    case "!":
                        if (v is bool b)
                        {
                            return !b;
                        }
                        throw new ExpressionException("'!' needs a bool");
                    case "-":
                        if (v is int i) return -i;
                        if (v is float f) return -f;
                        throw new ExpressionException("'-' needs a number");
                    default:
                        if (v is int || v is float) return v;
                        throw new ExpressionException("'+' needs a number");
                }
            }
        }

        class BinaryNode : Node
        {
            readonly string op;
            readonly Node left;
            readonly Node right;

            public BinaryNode(string op, Node left, Node right)
            {
                this.op = op;
                this.left = left;
                this.right = right;
            }

            public override object Eval(AdvParamManager param)
            {
                if (op == "&&" || op == "||")
                {
                    bool l = ToBool(left.Eval(param), op);
                    if (op == "&&" && !l) return false;
                    if (op == "||" && l) return true;
                    return ToBool(right.Eval(param), op);
                }
                return Apply(op, left.Eval(param), right.Eval(param));
            }
        }

        class AssignNode : Node
        {
            readonly string name;
            readonly string op;
            readonly Node value;

            public AssignNode(string name, string op, Node value)
            {
                this.name = name;
                this.op = op;
                this.value = value;
            }

            public override object Eval(AdvParamManager param)
            {
                AdvParamData data;
                if (param == null || !param.TryGetParamData(name, out data))
                {
                    throw new ExpressionException("Unknown parameter \"" + name + "\"");
                }
                object v = value.Eval(param);
                if (op != "=")
                {
                    v = Apply(op.Substring(0, 1), data.Value, v);
                }
                if (!data.TrySetValue(v))
                {
                    throw new ExpressionException(string.Format("Can not assign {0} to {1} ({2})",
                        AdvParamData.ValueToString(v), name, data.Type));
                }
                return data.Value;
            }
        }

        static bool ToBool(object v, string op)
        {
            if (v is bool b)
            {
                return b;
            }
            throw new ExpressionException("'" + op + "' needs bools");
        }

        static bool IsNumber(object v)
        {
            return v is int || v is float;
        }

        static float ToFloat(object v)
        {
            return v is int i ? i : (float)v;
        }

        static object Apply(string op, object l, object r)
        {
            switch (op)
            {
                case "+":
                    if (l is string || r is string)
                    {
                        return AdvParamData.ValueToString(l) + AdvParamData.ValueToString(r);
                    }
                    return Arith(op, l, r);
                case "-":
                case "*":
                case "/":
                case "%":
                    return Arith(op, l, r);
                case "==":
                    return AreEqual(l, r);
                case "!=":
                    return !AreEqual(l, r);
                case "<":
                case "<=":
                case ">":
                case ">=":
                    if (!IsNumber(l) || !IsNumber(r))
                    {
                        throw new ExpressionException("'" + op + "' needs numbers");
                    }
                    float a = ToFloat(l);
                    float b = ToFloat(r);
                    if (l is int li && r is int ri)
                    {
                        return op == "<" ? li < ri : op == "<=" ? li <= ri : op == ">" ? li > ri : li >= ri;
                    }
                    return op == "<" ? a < b : op == "<=" ? a <= b : op == ">" ? a > b : a >= b;
                default:
                    throw new ExpressionException("Unknown operator '" + op + "'");
            }
        }

        static object Arith(string op, object l, object r)
        {
            if (!IsNumber(l) || !IsNumber(r))
            {
                throw new ExpressionException("'" + op + "' needs numbers");
            }
            if (l is int a && r is int b)
            {
                switch (op)
                {
                    case "+": return a + b;
                    case "-": return a - b;
                    case "*": return a * b;
                    case "/":
                        if (b == 0) throw new ExpressionException("Division by zero");
                        return a / b;
                    default:
                        if (b == 0) throw new ExpressionException("Division by zero");
                        return a % b;
                }
            }
            float x = ToFloat(l);
            float y = ToFloat(r);
            switch (op)
            {
                case "+": return x + y;
                case "-": return x - y;
                case "*": return x * y;
                case "/": return x / y;
                default: return x % y;
            }
        }

        static bool AreEqual(object l, object r)
        {
            if (IsNumber(l) && IsNumber(r))
            {
                if (l is int a && r is int b)
                {
                    return a == b;
                }
                return ToFloat(l) == ToFloat(r);
            }
            if (l is string ls && r is string rs)
            {
                return ls == rs;
            }
            if (l is bool lb && r is bool rb)
            {
                return lb == rb;
            }
            throw new ExpressionException(string.Format("Can not compare {0} and {1}",
                l == null ? "null" : l.GetType().Name, r == null ? "null" : r.GetType().Name));
        }
    }
}
