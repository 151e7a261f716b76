/*
 * Exercises the C3 parser, regex scanner, code printer and grep helper on small inputs, checking
 * token lists, parse tree shapes and printed text. The helpers redirect Console.Out so printed
 * output can be asserted on. They also search a parse tree depth first and join a node's child
 * types into one string, which lets each test compare tree shapes as plain text. Trees are read
 * only through their type and childs fields and through the ToString forms of Tree and Coder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Compiler.Tests {

  // Every test here writes to the console through IO.debug, and some capture it, so they share one
  // collection and do not run in parallel.
  [Collection("Console")]
  public class CompilerTests {

    /// <summary>
    /// Swaps Console.Out for a StringWriter while the action runs and restores the old writer in
    /// finally, so a throwing action still leaves the console as it was; the text is returned only
    /// when the action completes.
    /// </summary>
    static string capture(Action action) {
      TextWriter old = Console.Out;
      StringWriter sw = new StringWriter();
      Console.SetOut(sw);
      try { action(); }
      finally { Console.SetOut(old); }
      return sw.ToString();
    }

    // The first node of the given type, depth first.
    static Tree find(Tree tree, string type) {
      if (tree.type == type) return tree;
      // A null childs ends the search at that node; children are tried in order, and because
      // Select is lazy, FirstOrDefault stops at the first non-null hit.
      return tree.childs == null ? null : tree.childs.Select(t => find(t, type)).FirstOrDefault(t => t != null);
    }

    static string childTypes(Tree tree) {
      // Needs a non-null childs; for example, a node whose children have types "(", "EXP" and ")"
      // gives "( EXP )".
      return string.Join(" ", tree.childs.Select(t => t.type));
    }

    [Fact]
    public void mainPrintsTreeAndCodeOfSample() {
      string path = Path.Combine(AppContext.BaseDirectory, "sample.c3");
      // Calls the entry point of the assembly holding C3Parser with the sample path as its only
      // argument, and captures everything it prints.
      string text = capture(() => typeof(C3Parser).Assembly.EntryPoint.Invoke(null, new object[] { new string[] { path } }));
      Assert.Contains("================= Parse Tree ===============", text);
      Assert.Contains("+PROG\n", text);
      Assert.Contains("-PROG\n", text);
      // Coder puts one space between tokens, puts each brace on its own line, and indents each
      // nested level by one more space.
      Assert.Contains("class Point is Shape \n{\n int add ( a , b ) \n {\n  return a + b ;\n }\n", text);
    }

    [Fact]
    public void scannerAndTokenToTypeSplitTokens() {
      string source = "if (x <= 10) s = \"a b\";";
      C3Parser parser = new C3Parser(source);
      List<string> tokens = RegexScanner.scan(source);
      Assert.Equal(new[] { "if", "(", "x", "<=", "10", ")", "s", "=", "\"a b\"", ";" }, tokens);
      // tokenToType turns identifiers into "id", digits into "number" and quoted text into
      // "string", and keeps keywords and operators as they are.
      Assert.Equal(new[] { "if", "(", "id", "<=", "number", ")", "id", "=", "string", ";" }, tokens.Select(parser.tokenToType));
    }

    [Fact]
    public void syntaxErrorNamesTokenAndWantedType() {
      Exception e = Assert.Throws<Exception>(() => new C3Parser("a = 1 b = 2;").parse());
      // The message names the token found, "b", and the type that was wanted, ";".
      Assert.Equal("next token b is not in type:;", e.Message);
      // A stray '}' must not end the parse early and drop what follows it.
      Assert.Throws<Exception>(() => new C3Parser("a = 1; } b = 2;").parse());
    }

    [Fact]
    public void coderIndentsBodyOneStepDeeper() {
      Tree tree = new C3Parser("if (x) { y = 1; }").parse();
      Assert.Equal("if ( x ) \n{\n y = 1 ;\n}\n", new Coder(tree).ToString());
    }

    [Fact]
    public void grepPrintsHeaderAndGroupOfEachHit() {
      string path = Path.GetTempFileName();
      File.WriteAllText(path, "a = 1;\nb = 22;\n");
      string text = capture(() => Regexp.grep(path, @"(\w) = (\d+)", 2));
      File.Delete(path);
      // grep prints a header echoing its arguments, then group 2 of each match on its own line:
      // "1" from the first line and "22" from the second.
      Assert.Equal("=============grep(" + path + ",(\\w) = (\\d+),2)=============\n1\n22\n", text);
    }

    [Fact]
    public void tryForeachAndThrowParse() {
      string text = new C3Parser("try { a = 1; } catch (e) { b = 2; } foreach (x in list) { print(x); } throw e;").parse().ToString();
      Assert.Contains("+TRY\n", text);
      Assert.Contains("+catch\t = catch", text);
      Assert.Contains("+FOR_EACH\n", text);
      Assert.Contains("+in\t = in", text);
      Assert.Contains("+THROW\n", text);
    }

    [Fact]
    public void charListAndRangeParse() {
      Tree tree = new C3Parser("c = 'a'; l = [1, 2, 3]; e = []; foreach (i in 1..10) print(i);").parse();
      Assert.Contains("+char\t = 'a'", tree.ToString());
      Assert.Equal("[ ITEM , ITEM , ITEM ]", childTypes(find(tree, "LIST")));
      // tree.childs[0].childs[2] is the third statement, "e = [];", so its LIST holds only the two
      // brackets.
      Assert.Equal("[ ]", childTypes(find(tree.childs[0].childs[2], "LIST")));
      Assert.Equal("ITEM .. ITEM", childTypes(find(tree, "RANGE")));
    }

    [Fact]
    public void groupAndUnarySignStandWhereAnItemStands() {
      Tree group = find(new C3Parser("x = (a + b) * c;").parse(), "MEXP");
      Assert.Equal("ITEM * ITEM", childTypes(group));
      Assert.Equal("( EXP )", childTypes(group.childs[0]));
      group = find(new C3Parser("x = a * (b + c);").parse(), "MEXP");
      Assert.Equal("( EXP )", childTypes(group.childs[2]));
      Tree sign = find(new C3Parser("x = -a + b;").parse(), "EXP");
      Assert.Equal("MEXP + MEXP", childTypes(sign));
      // The sign belongs to the first MEXP, whose first child is an ITEM made of "-" and ITEM.
      Assert.Equal("- ITEM", childTypes(sign.childs[0].childs[0]));
    }

    [Fact]
    public void typedDeclarationParsesAlsoInForHeader() {
      Tree tree = new C3Parser("int x = 1; for (int i = 0; i < x; i++) y = i;").parse();
      Assert.Equal("MEMBER id", childTypes(find(tree, "MEMBER_LIST")));
      Assert.Equal("MEMBER id", childTypes(find(find(tree, "FOR"), "MEMBER_LIST")));
    }

    [Fact]
    public void incrementStatementParses() {
      Tree tree = new C3Parser("while (x < 3) { x++; }").parse();
      Assert.Equal("MEMBER ++", childTypes(find(tree, "INC")));
    }

    [Fact]
    public void literalTextDoesNotSteerStatementRule() {
      Tree tree = new C3Parser("print(\"hello world\"); print(\"a=b\");").parse();
      Assert.Equal("EXP ;", childTypes(tree.childs[0].childs[0]));
      Assert.Equal("EXP ;", childTypes(tree.childs[0].childs[1]));
    }

    [Fact]
    public void syntaxErrorAtEndOfInputIsReported() {
      Exception e = null;
      // The throw assertion runs inside capture so the error report printed before the exception
      // is collected; e is set from inside the lambda.
      string text = capture(() => e = Assert.Throws<Exception>(() => new C3Parser("x = 1").parse()));
      Assert.Equal("next token <end of input> is not in type:;", e.Message);
      // The input yields three tokens, "x", "=" and "1", so token[3] is the position just past the
      // last one.
      Assert.Contains("Error : token[3]=<end of input>\n   next token <end of input> is not in type:;\n", text);
    }
  }
}
