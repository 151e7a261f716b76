/*
 * Reads a source file, splits it into tokens with one regular expression, builds a parse tree by
 * recursive descent, and prints the tree's leaves back as indented text. C3Parser's constructor
 * tokenizes and types every token up front. parse() must then be called, since it creates the node
 * stack that push, pop, next and addChild share. Each parse method pushes a node, consumes tokens
 * as leaves of the node on top, and pops it, which attaches it to its parent. Coder then walks the
 * finished Tree in order and breaks lines at ';', '{' and '}'.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Compiler {

  public class Compiler {
    /// <summary>
    /// Expects the source path as the first argument, and without one args[0] throws. A parse error
    /// ends the run with the exception raised by C3Parser.error.
    /// </summary>
    static void Main(string[] args) {
      C3Parser parser = new C3Parser(IO.fileToText(args[0]));
      Tree    tree    = parser.parse();
      Coder   coder   = new Coder(tree);
      IO.debug(coder.ToString());
    }
  }

  public class Preprocessor {
  }

  public class Regexp {

    /// <summary>
    /// Returns the chosen group of each successive non-overlapping match, scanning left to right.
    /// With no match the list is empty.
    /// </summary>
    public static List<string> matches(string text, string pattern, int groupId) {
      List<string> matches = new List<string>();
      Match m = Regex.Match(text, pattern);
      while (m.Success) {
        matches.Add(m.Groups[groupId].Value);
        m = m.NextMatch();
      }
      return matches;
    }

    /// <summary>
    /// Prints a header line, then each matched group of the whole file on its own line.
    /// </summary>
    public static void grep(string fileName, string pattern, int groupId) {
      Console.WriteLine("=============grep(" + fileName + "," + pattern + "," + groupId + ")=============");
      string        text    = IO.fileToText(fileName);
      List<string>  matches = Regexp.matches(text, pattern, groupId);
      foreach (string item in matches) {
        Console.WriteLine(item);
      }
    }
  }

  public class IO {
    public static string fileToText(string filePath) {
      StreamReader streamReader = new StreamReader(filePath);
      string text = streamReader.ReadToEnd();
      streamReader.Close();
      return text;
    }

    /// <summary>
    /// Indents by level spaces, so nesting depth in debug output is bounded by the length of STR's
    /// padding string.
    /// </summary>
    public static void debug(int level, string msg) {
      Console.WriteLine(STR.spaces(level) + msg);
    }

    public static void debug(string msg) {
      debug(0, msg);
    }
  }

  public class RegexScanner {
    /// <summary>
    /// Alternatives are tried in order at each position: a double-quoted string up to the nearest
    /// closing quote on the line, a digit run, an identifier, a run of operator characters, a char
    /// literal, then any other single non-space character. Operator characters join greedily, so
    /// "i++" yields "i" and "++", and "1..5" yields "1", "..", "5". Whitespace never becomes a
    /// token.
    /// </summary>
    public static List<string> scan(string text) {
      return Regexp.matches(text, @"("".*?"")|(\d+)|([a-zA-Z]\w*)|([\+\-\*/<=>!\.]+)|('\\?.?')|([^\s])", 0);
    }
  }

  public class C3Parser {
    string text;
    List<string> tokens;
    /// <summary>
    /// Parallel to tokens: types[i] is the grammar type of tokens[i], and the parser matches on
    /// types only.
    /// </summary>
    List<string> types;
    /// <summary>
    /// Cursor of the next unconsumed token, and only next advances it.
    /// </summary>
    int idx = 0;
    /// <summary>
    /// Created in parse, so push, pop, next and addChild cannot run before parse is called.
    /// </summary>
    Stack<Tree> stack;
    //	KEYWORDS : cannot use in app
    string KEYWORDS = @"if|for|while|else|foreach|class|is|return|throw|try|catch|in";
    /// <summary>
    /// Each operator set is a '|'-separated list checked by exact membership through STR.isFoundAt,
    /// so "+" is in OP1 while "++" is only in OP_INC.
    /// </summary>
    string OP1 = @"+|-|!";
    string OP_INC = @"++|--";
    /// <summary>
    /// Comparisons share a level with + and -, while OP2_MUL binds tighter through parseMexp.
    /// </summary>
    string OP2 = @"+|-|==|!=|<=|>=|<|>";
    string OP2_MUL = @"*|/";


    public C3Parser(string pText) {
      text = pText;
      tokens = RegexScanner.scan(text);
      types = new List<string>();
      for (int i = 0; i < tokens.Count; i++) {
        string type = tokenToType(tokens[i]);
        types.Add(type);
        IO.debug("token[" + i + "] =\t" + tokens[i] + "\t" + type);
      }
    }

    /// <summary>
    /// Logs the current token and the message, then always throws, so any code after a call to
    /// error is never reached.
    /// </summary>
    public void error(string msg) {
      IO.debug("Error : token[" + idx + "]=" + (idx < tokens.Count ? tokens[idx] : "<end of input>"));
      IO.debug("   " + msg);
      throw new Exception(msg);
    }


    /// <summary>
    /// Keywords type as themselves, literals by their first character, and any other token types as
    /// its own text: "while" gives "while", "42" gives "number", "x1" gives "id", "==" gives "==".
    /// A keyword can therefore never be an id.
    /// </summary>
    public string tokenToType(string token) {
      if ((@"|" + KEYWORDS + @"|").IndexOf(@"|" + token + @"|") >= 0) return token;
      if (token[0] == '"') return "string";
      if (token[0] == '\'') return "char";
      if (Char.IsDigit(token[0])) return "number";
      if (Char.IsLetter(token[0])) return "id";
      return token;
    }

    /// <summary>
    /// Past the end of input this is false rather than an error.
    /// </summary>
    public bool isNext(string pTypes) {
      if (idx >= tokens.Count) return false;
      return STR.isFoundAt(types[idx], pTypes);
    }

    /// <summary>
    /// Consumes the current token as a leaf of the node on top of the stack and returns its text. A
    /// mismatch throws through error.
    /// </summary>
    public string next(string pTypes) {
      if (isNext(pTypes)) {
        addChild(types[idx], tokens[idx]);
        IO.debug(stack.Count, "token[" + idx + "] =\t" + tokens[idx] + "\t" + types[idx]);
        return tokens[idx++];
      }
      else {
        error("next token " + (idx < tokens.Count ? tokens[idx] : "<end of input>") + " is not in type:" + pTypes);
        return null;
      }
    }

    /// <summary>
    /// A new node is attached to its parent only when popped, after its own children, so leaves
    /// consumed before it are already in the parent and source order is kept.
    /// </summary>
    public Tree push(string pType) {
      IO.debug(stack.Count, "+" + pType);
      Tree t = new Tree(pType);
      stack.Push(t);
      return t;
    }

    /// <summary>
    /// Checks that pushes and pops pair up by type, then hangs the finished node on the new top.
    /// The root, popped last, gets no parent.
    /// </summary>
    public Tree pop(string pType) {
      Tree t = stack.Pop();
      IO.debug(stack.Count, "-" + t.type);
      if (!t.type.Equals(pType)) error("pop type=" + t.type + " should be " + pType);
      if (stack.Count > 0) stack.Peek().addChild(t);
      return t;
    }

    public Tree addChild(string pType, string pValue) {
      Tree t = new Tree(pType, pValue);
      stack.Peek().addChild(t);
      return t;
    }


    /// <summary>
    /// Returns the types from the cursor up to and including the first token whose type is in
    /// pTypes, or to the end of input if none is, without moving the cursor.
    /// </summary>
    public string getForwardTo(string pTypes) {
      string str = "";
      for (int i = idx; i < tokens.Count; i++) {
        str += types[i];
        // Each token is written by its type, so a literal's own text cannot steer parseBase. Only two
        // word-like tokens in a row get a space between them, e.g. "int x = 1;" gives "id id=number;".
        // parseBase relies on that space to tell a declaration from an expression.
        if (i < tokens.Count - 1 && Char.IsLetter(types[i][0]) && Char.IsLetter(types[i + 1][0])) str += " ";
        if (STR.isFoundAt(types[i], pTypes)) break;
      }
      return str;
    }

    //********************parse(recursive descent algorithm)************************

    public Tree parse() {
      IO.debug("================= Parse Begin =================");
      stack = new Stack<Tree>();
      Tree root = new Tree("PROG");
      stack.Push(root);
      parseBaseList();
      IO.debug("================= Parse Tree ===============");
      IO.debug(root.ToString());
      // After a full parse, only the PROG root may remain on the stack, and every token is taken.
      if (stack.Count == 1 && idx == tokens.Count) return stack.Pop();
      else {
        error("parse fail : stack.count = " + stack.Count);
        return null;
      }
    }

    public void parseBaseList() {
      push("BaseList");
      // Stops at '}' so a block's closing brace is left to parseBlock, and at top level a stray
      // '}' ends parsing early so parse() reports failure.
      while (idx < tokens.Count && !isNext("}")) {
        parseBase();
      }
      pop("BaseList");
    }

    public void parseBase() {
      push("BASE");
      if (isNext("if")) parseIf();
      else if (isNext("for")) parseFor();
      else if (isNext("foreach")) parseForeach();
      else if (isNext("while")) parseWhile();
      else if (isNext("try")) parseTry();
      else if (isNext("{")) parseBlock();
      else if (isNext("class")) parseClass();
      else if (isNext("return")) parseReturn();
      else if (isNext("throw")) parseThrow();
      else {
        // Statements without a leading keyword are told apart by looking ahead to the next ';' or
        // '{'.
        string forward = getForwardTo(@";|{");
        int equalPos = forward.IndexOf("=");
        int parenthesisPos = forward.IndexOf("(");
        // An '=' before any '(' means assignment: "a.b = f(1);" gives "id.id=id(number);".
        // Otherwise two adjacent words mark a declaration, a method with '(' as in "void f(x) {"
        // ("id id(id){"), an object without it as in "Foo bar {".
        if (equalPos >= 0 &&
          (parenthesisPos < 0 || (parenthesisPos >= 0 && equalPos < parenthesisPos))
        ) { parseAssign(); next(";"); }
        else if (forward.IndexOf(" ") >= 0) {
          if (forward.IndexOf("(") >= 0) parseMethod();
          else parseObject();
        }
        else if (forward.EndsWith("++;") || forward.EndsWith("--;")) { parseInc(); next(";"); }
        else { parseExp(); next(";"); }
      }
      pop("BASE");
    }

    /// <summary>
    /// Also used as the third part of a for header.
    /// </summary>
    public void parseInc() {
      push("INC");
      parseMember();
      next(OP_INC);
      pop("INC");
    }

    /// <summary>
    /// Targets, '=', then values, so "a, b = 1, 2" and "int x = 1" both fit.
    /// </summary>
    public void parseAssign() {	//assignment
      push("ASSIGN");
      parseMemberList();
      next(@"=");
      parseExpList();
      pop("ASSIGN");
    }

    /// <summary>
    /// A dotted type, an optional name, then a block.
    /// </summary>
    public void parseObject() {
      push("OBJECT");
      parseMember();
      if (isNext("id")) next("id");
      parseBlock();
      pop("OBJECT");
    }

    /// <summary>
    /// Parameters go through parseExpList, so each parameter is read as one expression.
    /// </summary>
    public void parseMethod() {
      push("METHOD");
      parseMember();
      next("id");
      next("(");
      parseExpList();
      next(")");
      parseBlock();
      pop("METHOD");
    }

    /// <summary>
    /// An else followed by if recurses, so an else-if chain nests IF nodes. A plain else takes one
    /// statement and ends the chain.
    /// </summary>
    public void parseIf() {
      push("IF");
      next("if"); next("(");
      parseExp();
      next(")");
      parseBase();
      while (isNext("else")) {
        next("else");
        if (isNext("if")) parseIf();
        else { parseBase(); break; }
      }
      pop("IF");
    }

    /// <summary>
    /// The header is an assignment, a condition and an increment, as in "for (i = 0; i &lt; n;
    /// i++)".
    /// </summary>
    public void parseFor() {
      push("FOR");
      next("for"); next("(");
      parseAssign();
      next(";");
      parseExp();
      next(";");
      parseInc();
      next(")");
      parseBase();
      pop("FOR");
    }

    public void parseForeach() {
      push("FOR_EACH");
      next("foreach"); next("(");
      next("id");
      next("in");
      // A ".." before the next ')' marks a range, as in "foreach (i in 1..10)". Otherwise the
      // source is one expression.
      if (getForwardTo(")").IndexOf("..") >= 0) parseRange();
      else parseExp();
      next(")");
      parseBase();
      pop("FOR_EACH");
    }

    public void parseWhile() {
      push("WHILE");
      next("while"); next("(");
      parseExp();
      next(")");
      parseBase();
      pop("WHILE");
    }

    /// <summary>
    /// At most one catch, whose parentheses hold a dotted type and no variable name.
    /// </summary>
    public void parseTry() {
      push("TRY");
      next("try");
      parseBlock();
      if (isNext("catch")) {
        next("catch");
        next("(");
        parseMember();
        next(")");
        parseBlock();
      }
      pop("TRY");
    }

    public void parseBlock() {
      push("BLOCK");
      next("{");
      parseBaseList();
      next("}");
      pop("BLOCK");
    }

    /// <summary>
    /// The optional 'is' clause names a dotted base type.
    /// </summary>
    public void parseClass() {
      push("CLASS");
      next("class");
      next("id");
      if (isNext("is")) {
        next("is");
        parseMember();
      }
      parseBlock();
      pop("CLASS");
    }

    public void parseMemberList() {
      push("MEMBER_LIST");
      // An empty target list is allowed when '=' follows directly, as in a for header. A name after
      // the first member makes it a typed declaration, as in "int x = 1".
      if (!isNext("=")) { parseMember(); if (isNext("id")) next("id"); }
      while (isNext(",")) {
        next(","); parseMember();
      }
      pop("MEMBER_LIST");
    }

    public void parseExpList() {
      push("EXP_LIST");
      // Empty when ';' or ')' follows, as in "return;" or "f()".
      if (!isNext(";") && !isNext(")")) parseExp();
      while (isNext(",")) {
        next(",");
        parseExp();
      }
      pop("EXP_LIST");
    }

    /// <summary>
    /// Operands and operators at one level stay a flat sequence: leaving out inner nodes, "a+b*c"
    /// gives EXP[MEXP[a], +, MEXP[b, *, c]].
    /// </summary>
    public void parseExp() {
      push("EXP");
      parseMexp();
      while (isNext(OP2)) {
        next(OP2);
        parseMexp();
      }
      pop("EXP");
    }

    public void parseMexp() {
      push("MEXP");
      parseItem();
      while (isNext(OP2_MUL)) {
        next(OP2_MUL);
        parseItem();
      }
      pop("MEXP");
    }

    public void parseRange() {
      push("RANGE");
      parseItem();
      next("..");
      parseItem();
      pop("RANGE");
    }

    /// <summary>
    /// A bracketed list of zero or more comma-separated items, such as "[1, 2]" or "[]".
    /// </summary>
    public void parseList() {
      push("LIST");
      if (isNext("[")) {
        next("[");
        if (!isNext("]")) parseItem();
        while (isNext(",")) { next(","); parseItem(); }
        next("]");
      }
      pop("LIST");
    }

    public void parseItem() {
      push("ITEM");
      if (isNext("number")) next("number");
      else if (isNext("string")) next("string");
      else if (isNext("char")) next("char");
      else if (isNext("[")) parseList();
      // A parenthesised group and a unary operator stand where an item stands, so "-a+b" is (-a)+b.
      else if (isNext("(")) { next("("); parseExp(); next(")"); }
      else if (isNext(OP1)) { next(OP1); parseItem(); }
      else parseCalls();
      pop("ITEM");
    }

    /// <summary>
    /// A chain such as "a.b(1).c" gives three ONE_CALL nodes, and unlike parseMember each link may
    /// take arguments.
    /// </summary>
    public void parseCalls() {
      push("CALLS");
      parseOneCall();
      while (isNext(".")) {
        next(".");
        parseOneCall();
      }
      pop("CALLS");
    }

    public void parseOneCall() {
      push("ONE_CALL");
      next("id");
      if (isNext("(")) {
        next("(");
        parseExpList();
        next(")");
      }
      pop("ONE_CALL");
    }

    /// <summary>
    /// A dotted name with no arguments, used for types and assignment targets.
    /// </summary>
    public void parseMember() {
      push("MEMBER");
      next("id");
      while (isNext(".")) {
        next(".");
        next("id");
      }
      pop("MEMBER");
    }

    public void parseReturn() {
      push("RETURN");
      next("return");
      parseExpList();
      next(";");
      pop("RETURN");
    }

    public void parseThrow() {
      push("THROW");
      next("throw");
      parseExp();
      next(";");
      pop("THROW");
    }
  }

  /// <summary>
  /// Inner nodes carry a rule name as type and no value, leaves carry a token type and its text,
  /// and childs stays null until the first child is added.
  /// </summary>
  public class Tree {
    public string type = null;
    public string value = null;
    public List<Tree> childs = null;

    public Tree(string pType) {
      type = pType;
    }

    public Tree(string pType, string pValue) {
      type = pType;
      value = pValue;
    }

    public void addChild(Tree child) {
      if (childs == null) childs = new List<Tree>();
      childs.Add(child);
    }

    /// <summary>
    /// Writes "+type" (and the value for leaves), then the children one level deeper, then "-type"
    /// only for nodes that have children.
    /// </summary>
    public static string toText(Tree tree, int level) {
      StringBuilder sb = new StringBuilder();
      sb.Append(STR.spaces(level));
      sb.Append("+" + tree.type);
      if (tree.value != null) sb.Append("\t = " + tree.value);
      sb.Append("\n");
      if (tree.childs != null) {
        foreach (Tree t in tree.childs) {
          sb.Append(toText(t, level + 1));
        }
        sb.Append(STR.spaces(level) + "-" + tree.type + "\n");
      }
      return sb.ToString();
    }

    public override string ToString() {
      return toText(this, 0);
    }
  }

  public class STR {
    static string spacesText = "                                                                                                                 ";
    /// <summary>
    /// Substring throws when n is negative or exceeds the length of spacesText.
    /// </summary>
    public static string spaces(int n) { return spacesText.Substring(0, n); }
    /// <summary>
    /// Both sides are wrapped in '|', so "=" is not found inside "==|&lt;=" while "==" is.
    /// </summary>
    public static bool isFoundAt(string pItem, string pItemList) {
      if ((@"|" + pItemList + @"|").IndexOf(@"|" + pItem + @"|") >= 0) return true;
      return false;
    }
  }

  /// <summary>
  /// Each StringBuilder on the stack holds the pending line at one nesting depth, and the stack
  /// size minus one is the indent of the next line written.
  /// </summary>
  public class Coder {
    public Tree tree;
    public StringBuilder toCodeText = new StringBuilder();
    public Stack<StringBuilder> stack = new Stack<StringBuilder>();

    /// <summary>
    /// The final pop drops any text not closed by ';', '{' or '}'.
    /// </summary>
    public Coder(Tree pTree) {
      tree = pTree;
      push();
      toCode(tree);
      pop();
    }

    public void output(string str) {
      toCodeText.Append(str);
    }

    public void push() { stack.Push(new StringBuilder()); }

    public string pop() { return stack.Pop().ToString(); }

    /// <summary>
    /// Each value is followed by one space, so "x=1;" comes out as "x = 1 ;".
    /// </summary>
    public void append(string s) { stack.Peek().Append(s + " "); }


    public void toCode(Tree tree) {
      if (tree.value != null) {
        // Writes the pending header at the outer depth and the brace on its own line, then pushes
        // twice. From depth 1: pop leaves 0, both lines get no indent, and the body starts at 2,
        // one level deeper.
        if (tree.value.Equals("{")) {
          output(STR.spaces(stack.Count - 1) + pop() + "\n");
          push();
          output(STR.spaces(stack.Count - 1) + "{\n");
          push();
        }
        else if (tree.value.Equals("}")) {
          // Drops the body's pending text and writes the brace at the depth of the builder pushed
          // for '{'.
          pop();
          output(STR.spaces(stack.Count - 1) + "}\n");
        }
        else if (tree.value.Equals(";")) {
          // Writes the pending text as one line and starts an empty builder at the same depth.
          string value = pop();
          push();
          output(STR.spaces(stack.Count - 1) + value + ";\n");
        }
        else append(tree.value);
      }
      // Only leaves have values, so text comes out in source order.
      if (tree.childs != null) {
        foreach (Tree t in tree.childs) {
          toCode(t);
        }
      }
    }

    public override string ToString() {
      return toCodeText.ToString();
    }
  }
}
