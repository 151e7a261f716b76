using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Compiler.Tests {

  // Every test here writes to the console through IO.debug, and some capture it, so they share one
  // collection and do not run in parallel.
  [Collection("Console")]
  public class CompilerTests {

    static string capture(Action action) {
      TextWriter old = Console.Out;
      StringWriter sw = new StringWriter();
      Console.SetOut(sw);
      try { action(); }
      finally { Console.SetOut(old); }
      return sw.ToString();
    }

    [Fact]
    public void mainPrintsTreeAndCodeOfSample() {
      string path = Path.Combine(AppContext.BaseDirectory, "sample.c3");
      string text = capture(() => typeof(C3Parser).Assembly.EntryPoint.Invoke(null, new object[] { new string[] { path } }));
      Assert.Contains("================= Parse Tree ===============", text);
      Assert.Contains("+PROG\n", text);
      Assert.Contains("-PROG\n", text);
      Assert.Contains("class Point is Shape \n{\n int add ( a , b ) \n {\n  return a + b ;\n }\n", text);
    }

    [Fact]
    public void scannerAndTokenToTypeSplitTokens() {
      string source = "if (x <= 10) s = \"a b\";";
      C3Parser parser = new C3Parser(source);
      var tokens = RegexScanner.scan(source);
      Assert.Equal(new[] { "if", "(", "x", "<=", "10", ")", "s", "=", "\"a b\"", ";" }, tokens);
      Assert.Equal(new[] { "if", "(", "id", "<=", "number", ")", "id", "=", "string", ";" }, tokens.Select(parser.tokenToType));
    }

    [Fact]
    public void syntaxErrorNamesTokenAndWantedType() {
      Exception e = Assert.Throws<Exception>(() => new C3Parser("a = 1 b = 2;").parse());
      Assert.Equal("next token b is not in type:;", e.Message);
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
      Assert.Equal("=============grep(" + path + ",(\\w) = (\\d+),2)=============\n1\n22\n", text);
    }
  }
}
