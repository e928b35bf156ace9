/*
 * Parses JSON text into a tree of JSonItem nodes. A tokenizer cuts the text into single delimiter
 * characters and the text between them, and ReadItem consumes those tokens recursively. Objects
 * become Hash items and arrays become Array items, both holding their children in Items. Every
 * scalar, numbers and literals included, becomes a String item holding its raw text with escapes
 * left undecoded. Get walks the tree by dotted paths.
 */
using System;
using System.Collections.Generic;

public class JSonItem {
    /// <summary>
    /// Each dot-separated segment is a key in Items: a member name for objects, or a position such
    /// as "0" for arrays. Example: for {"a":{"b":[1,2]}}, Get("a.b.1") returns the item valued "2".
    /// The result is null as soon as a segment is missing, and the last segment is looked up only
    /// in Hash or Array items.
    /// </summary>
    public JSonItem Get(string path) {
        JSonItem retVal = null;
        int pos = path.IndexOf('.');
        if (pos < 0) {
            if (type_ == Types.Hash || type_ == Types.Array) {
                return Items.ContainsKey(path) ? Items[path] : null;
            } else
                return null;
        } else {
            string name = path.Substring(0, pos);
            JSonItem item = Items.ContainsKey(name) ? Items[name] : null;
            retVal = item == null ? null : item.Get(path.Substring(pos + 1));

            return retVal;
        }
    }
    /// <summary>
    /// Splits the text into delimiter and text tokens, then builds the tree. Split walks the text
    /// once, token by token.
    /// </summary>
    public static JSonItem Parse(string txt) {
        List<string> data = new List<string>();
        bool quote = false;
        Split(txt, 0, data, ref quote);

        int pos = 0;
        return ReadItem(data, ref pos);
    }

    /// <summary>
    /// Produces the same tokens as Parse, with a loop of its own.
    /// </summary>
    public static JSonItem Parse1(string txt) {
        List<string> data = new List<string>();
        bool quote = false;
        int pos = 0;
        int start = 0;
        txt = txt.Trim();
        while (pos < txt.Length) {
            int n = txt.IndexOfAny(Chars, pos);
            if (n >= pos) {
                if ((n > pos && txt[n - 1] == '\\') ||
                      (txt[n] != '"' && quote))
                    pos = n + 1;
                else {
                    // White space after each delimiter is skipped, so leading spaces inside a
                    // quoted string are lost.
                    if (n > start)
                        data.Add(txt.Substring(start, n - start));
                    data.Add(txt.Substring(n, 1));
                    if (txt[n] == '"')
                        quote = !quote;
                    for (start = n + 1; start < txt.Length && char.IsWhiteSpace(txt[start]); ++start) ;
                    pos = start;
                }
            } else {
                data.Add(txt.Substring(start));
                pos = txt.Length;
            }
        }

        int pos1 = 0;
        return ReadItem(data, ref pos1);
    }

    /// <summary>
    /// index is where the next delimiter search starts and must not come before the current token
    /// start; Parse passes 0.
    /// </summary>
    public static void Split(string txt, int index, List<string> res, ref bool quote) {
        txt = txt.Trim();
        // The text still to split begins at start, so the rest is never copied.
        int start = 0;
        while (start < txt.Length) {
            int n = txt.IndexOfAny(Chars, index);
            if (n >= index) {
                // A delimiter is kept as text when a backslash precedes it after the search start,
                // or when it is anything but a quote inside a string. Example: {"a": 1} gives the
                // tokens {, ", a, ", :, 1 and }.
                if ((n > index && txt[n - 1] == '\\') ||
                      (txt[n] != '"' && quote))
                    index = n + 1;
                else {
                    // Text tokens keep any trailing white space, such as "1 " before a comma, and
                    // ReadItem trims it.
                    if (n > start)
                        res.Add(txt.Substring(start, n - start));
                    res.Add(txt.Substring(n, 1));
                    if (txt[n] == '"')
                        quote = !quote;
                    for (start = n + 1; start < txt.Length && char.IsWhiteSpace(txt[start]); ++start) ;
                    index = start;
                }
            } else {
                // When no delimiter is left, the remaining text becomes one final token.
                res.Add(txt.Substring(start));
                start = txt.Length;
            }
        }
    }

    /// <summary>
    /// Reads one value starting at data[pos], with an optional member name before it, and leaves
    /// pos just past that value. It returns null when no tokens remain.
    /// </summary>
    public static JSonItem ReadItem(List<string> data, ref int pos) {
        JSonItem it = null;
        string name = null;

        // A token followed by ":" is the member name, bare (a:) or quoted ("a":).
        if (data.Count > pos + 1 && data[pos + 1] == ":") {
            name = data[pos];
            pos += 2;
        } else if (data.Count > pos + 3 && data[pos] == "\"" && data[pos + 2] == "\"" && data[pos + 3] == ":") {
            name = data[pos + 1];
            pos += 4;
        }

        if (data.Count > pos) {
            if (data[pos] == "{") {
                it = new JSonItem(Types.Hash);
                ++pos;
                // Members are read until the closing brace, skipping commas, and the ++pos after
                // the loop steps over the brace.
                while (pos < data.Count && data[pos] != "}") {
                    it.Add(ReadItem(data, ref pos));
                    if (pos < data.Count && data[pos] == ",")
                        ++pos;
                }
                ++pos;
            } else if (data[pos] == "[") {
                it = new JSonItem(Types.Array);
                ++pos;
                while (pos < data.Count && data[pos] != "]") {
                    it.Add(ReadItem(data, ref pos));
                    if (pos < data.Count && data[pos] == ",")
                        ++pos;
                }
                ++pos;
            } else if (data[pos] == "\"") {
                it = new JSonItem(Types.String);
                ++pos;
                // A quote right after the opening quote is the empty string "", since no text
                // token lies between them. Otherwise the value token is taken and pos skips both
                // it and the closing quote.
                if (pos >= data.Count || data[pos] == "\"") {
                    it.Value = "";
                    ++pos;
                } else {
                    it.Value = data[pos];
                    pos += 2;
                }
            } else {
                // Numbers, true, false and null are kept as String items holding the raw token,
                // without the white space before the next delimiter.
                it = new JSonItem(Types.String);
                it.Value = data[pos].TrimEnd();
                ++pos;
            }
        }

        if (it != null && name != null) {
            it.Name = name;
        }

        return it;
    }

    public void Add(JSonItem it) {
        if (it != null) {
            // A name that is already present is ignored, so the first of any duplicate members is
            // kept.
            if (it.Name.Length > 0) {
                if (!Items.ContainsKey(it.Name)) {
                    Items.Add(it.Name, it);
                }
            } else {
                // Unnamed children, such as array elements, are keyed by their position as "0",
                // "1" and so on. A named member whose name equals this count makes Dictionary.Add
                // throw.
                Items.Add(Items.Count.ToString(), it);
            }
        }
    }

    public Types Type {
        get { return type_; }
    }

    public static char[] Chars = new char[] { '{', '}', ':', '"', ',', '[', ']' };
    public string Value = "";
    public string Name = "";
    public Dictionary<string, JSonItem> Items = new Dictionary<string, JSonItem>();

    /// <summary>
    /// ReadItem creates only Array, Hash and String items.
    /// </summary>
    public enum Types { None, Array, Hash, String, Number, Value };
    Types type_ = Types.None;
    public JSonItem(Types t) {
        type_ = t;
    }
}
