/*
 * Checks both JSON parsers against the same inputs. Each input is read back through dotted paths,
 * where a number indexes into an array and a missing path returns null. A long flat array is also
 * parsed on a thread with a 1 MB stack.
 */
using System;
using System.Threading;
using Xunit;

public class JSonTests
{
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void OrdinaryJsonIsReadByPath(bool loop)
    {
        // Parse1 and Parse must give the same results for every input here.
        Func<string, JSonItem> parse = loop ? (Func<string, JSonItem>)JSonItem.Parse1 : JSonItem.Parse;
        JSonItem root = parse("{\"list\": [{\"name\": \"x\"}, {\"name\": \"a, b\", \"n\": 5}], \"empty\": \"\", \"inner\": {\"ok\": true}}");
        Assert.Equal(JSonItem.Types.Hash, root.Type);
        Assert.Equal(JSonItem.Types.Array, root.Get("list").Type);
        Assert.Equal("x", root.Get("list.0.name").Value);
        Assert.Equal("a, b", root.Get("list.1.name").Value);
        Assert.Equal("5", root.Get("list.1.n").Value);
        Assert.Equal("", root.Get("empty").Value);
        Assert.Equal("true", root.Get("inner.ok").Value);
        Assert.Null(root.Get("list.2.name"));
        // Keys without quotes are accepted.
        Assert.Equal("b", parse("{a:\"b\"}").Get("a").Value);
        JSonItem indented = parse("{\n  \"s\": \"x \",\n  \"ok\": true\n}");
        Assert.Equal("true", indented.Get("ok").Value);
        Assert.Equal("x ", indented.Get("s").Value);
        Assert.Equal("2", parse("[ 1, 2 ]").Get("1").Value);
        // Many values on a thread with the 1 MB stack of a Windows main thread.
        string many = "[" + string.Join(", ", new int[20000]) + "]";
        JSonItem big = null;
        // 1 << 20 is 1,048,576 bytes of stack, and the input holds 20000 zeros.
        Thread thread = new Thread(() => big = parse(many), 1 << 20);
        thread.Start();
        thread.Join();
        Assert.Equal(20000, big.Items.Count);
    }
}
