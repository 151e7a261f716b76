class Point is Shape {
  int add(a, b) { return a + b; }
  Form f { title = "main"; }
}
x, y = 1, 2;
a.b(1, "s");
if (x <= 10) y = 1;
else if (x == 2) { y = 2; }
else y = 3;
while (x < 3) { x = x + 1; }
for (i = 0; i < 10; i++) { a.b(i); }
try { a = 1; } catch (e) { b = 2; }
foreach (x in list) { print(x); }
throw e;
c = 'a';
l = [1, 2, 3];
foreach (i in 1..10) print(i);
x = -a + (b + c) * d;
print("hello world");
int n = 5;
for (int j = 0; j < n; j++) { n--; }
