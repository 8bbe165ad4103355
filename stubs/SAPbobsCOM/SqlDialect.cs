// Stand-in for the ERP's data API (Interop.SAPbobsCOM.dll): turns the T-SQL forms that SQLite lacks into SQLite's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SAPbobsCOM
{
    /// <summary>
    /// Rewrites TOP n, dbo., N'..', isnull, len, getdate(), nvarchar(max), CONVERT(type, x[, style]),
    /// CAST(x AS datetime), information_schema.tables, WITH (NOLOCK), + next to a string literal and
    /// LIKE with a [..] class (as GLOB); other string literals are never changed.
    /// </summary>
    internal static class SqlDialect
    {
        private enum Kind { Word, Literal, Ident, Space, Symbol }

        private class Token
        {
            public Kind Kind;
            public string Text;
            public Token(Kind k, string t) { Kind = k; Text = t; }
            public bool Is(string s) { return (Kind == Kind.Word || Kind == Kind.Symbol) && string.Equals(Text, s, StringComparison.OrdinalIgnoreCase); }
        }

        public static string ToSqlite(string sql)
        {
            var t = Tokenize(sql);
            for (int i = 0; i < t.Count; i++)
            {
                var tok = t[i];
                if (tok.Kind == Kind.Word || tok.Kind == Kind.Ident)
                {
                    // dbo.X, [dbo].X, "dbo".X
                    string bare = tok.Kind == Kind.Ident ? tok.Text.Substring(1, tok.Text.Length - 2) : tok.Text;
                    if (string.Equals(bare, "dbo", StringComparison.OrdinalIgnoreCase) && Next(t, i) is int d && t[d].Is("."))
                    {
                        t.RemoveRange(i, d - i + 1);
                        i--;
                        continue;
                    }
                }
                if (tok.Kind != Kind.Word) continue;
                int n = Next(t, i) ?? -1;
                string w = tok.Text.ToLowerInvariant();
                if (w == "isnull" && n >= 0 && t[n].Is("(")) tok.Text = "ifnull";
                else if (w == "len" && n >= 0 && t[n].Is("(")) tok.Text = "length";
                else if (w == "getdate" && n >= 0 && t[n].Is("(") && Next(t, n) is int c && t[c].Is(")"))
                {
                    t.RemoveRange(i + 1, c - i);
                    // T-SQL's GETDATE() returns the current date and time as a datetime, but here
                    // it becomes only the local date as a yyyymmdd string, so the time of day is
                    // lost.
                    tok.Text = "strftime('%Y%m%d','now','localtime')";
                }
                else if ((w == "nvarchar" || w == "varchar") && n >= 0 && t[n].Is("(") && Next(t, n) is int m && t[m].Is("max") && Next(t, m) is int e && t[e].Is(")"))
                {
                    t.RemoveRange(i + 1, e - i);
                    tok.Text = "TEXT";
                }
                else if (w == "as" && n >= 0 && (t[n].Is("datetime") || t[n].Is("date") || t[n].Is("smalldatetime")) && InsideCall(t, i, "cast"))
                    t[n].Text = "TEXT";
                else if (w == "information_schema" && n >= 0 && t[n].Is(".") && Next(t, n) is int tb && t[tb].Is("tables"))
                {
                    t.RemoveRange(i + 1, tb - i);
                    // SQL Server's INFORMATION_SCHEMA.TABLES also has catalog and schema columns
                    // and lists views with the type VIEW, while this replacement has only
                    // table_name and table_type and lists only tables.
                    tok.Text = "(SELECT name AS table_name, 'BASE TABLE' AS table_type FROM sqlite_master WHERE type = 'table')";
                }
                else if (w == "with" && n >= 0 && t[n].Is("(") && Next(t, n) is int nl && t[nl].Is("nolock") && Next(t, nl) is int nc && t[nc].Is(")"))
                {
                    t.RemoveRange(i, nc - i + 1);
                    i--;
                }
                else if (w == "convert" && n >= 0 && t[n].Is("("))
                    RewriteConvert(t, i, n);
                else if (w == "top" && Prev(t, i) is int p && (t[p].Is("select") || t[p].Is("distinct")))
                    RewriteTop(t, i);
                else if (w == "like" && n >= 0 && t[n].Kind == Kind.Literal && t[n].Text.Contains("["))
                {
                    // SQLite's GLOB always matches case-sensitively, while T-SQL's LIKE follows
                    // the collation, so this pattern can miss rows that the server would match
                    // under a case-insensitive collation.
                    tok.Text = "GLOB";
                    t[n].Text = LikeToGlob(t[n].Text);
                }
            }
            // a T-SQL batch runs statements one after another without a separator: ") INSERT ..."
            for (int i = 0, depth = 0; i < t.Count; i++)
                if (t[i].Is("(")) depth++;
                else if (t[i].Is(")")) depth--;
                else if (depth == 0 && (t[i].Is("insert") || t[i].Is("update") || t[i].Is("delete")) && Prev(t, i) is int q && t[q].Is(")"))
                    t[i].Text = ";" + t[i].Text;

            // '+' beside a string literal is a concatenation
            for (int i = 0; i < t.Count; i++)
                if (t[i].Is("+") && ((Prev(t, i) is int a && t[a].Kind == Kind.Literal) || (Next(t, i) is int b && t[b].Kind == Kind.Literal)))
                    t[i].Text = "||";
            var sb = new StringBuilder();
            foreach (var tok in t) sb.Append(tok.Text);
            return sb.ToString();
        }

        /// <summary>A LIKE pattern with a [..] class as a GLOB pattern: % → *, _ → ?, a literal * or ? in brackets, the class kept.</summary>
        private static string LikeToGlob(string literal)
        {
            var sb = new StringBuilder();
            bool bClass = false;
            foreach (char c in literal)
            {
                if (bClass) { sb.Append(c); bClass = c != ']'; }
                else if (c == '[') { sb.Append(c); bClass = true; }
                else if (c == '%') sb.Append('*');
                else if (c == '_') sb.Append('?');
                else if (c == '*' || c == '?') sb.Append('[').Append(c).Append(']');
                else sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>CONVERT(type, expr[, style]) → CAST(expr AS type).</summary>
        private static void RewriteConvert(List<Token> t, int i, int open)
        {
            int close = Matching(t, open);
            if (close < 0) return;
            var args = new List<List<Token>> { new List<Token>() };
            int depth = 0;
            for (int k = open + 1; k < close; k++)
            {
                if (t[k].Is("(")) depth++;
                if (t[k].Is(")")) depth--;
                if (depth == 0 && t[k].Is(",")) { args.Add(new List<Token>()); continue; }
                args[args.Count - 1].Add(t[k]);
            }
            if (args.Count < 2) return;
            // In T-SQL's CONVERT the third, style argument picks the output format of a date or
            // number, but here it is dropped. A type whose name starts with date, or
            // smalldatetime, becomes TEXT, so a converted date comes out as SQLite stores it
            // rather than in the style's format.
            string type = string.Concat(args[0].Select(x => x.Text)).Trim();
            if (type.StartsWith("date", StringComparison.OrdinalIgnoreCase) || type.StartsWith("smalldatetime", StringComparison.OrdinalIgnoreCase)) type = "TEXT";
            var repl = new List<Token> { new Token(Kind.Symbol, "(") };
            repl.AddRange(args[1]);
            repl.Add(new Token(Kind.Space, " "));
            repl.Add(new Token(Kind.Word, "AS"));
            repl.Add(new Token(Kind.Space, " "));
            repl.Add(new Token(Kind.Word, type));
            repl.Add(new Token(Kind.Symbol, ")"));
            t.RemoveRange(open, close - open + 1);
            t.InsertRange(open, repl);
            t[i].Text = "CAST";
        }

        /// <summary>SELECT TOP n / TOP (n) ... → SELECT ... LIMIT n, at the end of that select.</summary>
        private static void RewriteTop(List<Token> t, int i)
        {
            int n = Next(t, i) ?? -1;
            if (n < 0) return;
            int last = n;
            string count;
            if (t[n].Is("("))
            {
                last = Matching(t, n);
                if (last < 0) return;
                count = string.Concat(t.Skip(n).Take(last - n + 1).Select(x => x.Text));
            }
            else count = t[n].Text;
            t.RemoveRange(i, last - i + 1);
            // find the end of this select: the ')' closing its level, a ';' or the end
            int depth = 0, k = i;
            for (; k < t.Count; k++)
            {
                if (t[k].Is("(")) depth++;
                else if (t[k].Is(")")) { if (depth == 0) break; depth--; }
                else if (depth == 0 && t[k].Is(";")) break;
            }
            int at = k;
            while (at > i && t[at - 1].Kind == Kind.Space) at--;
            t.Insert(at, new Token(Kind.Word, " LIMIT " + count));
        }

        private static bool InsideCall(List<Token> t, int i, string name)
        {
            int depth = 0;
            for (int k = i - 1; k >= 0; k--)
            {
                if (t[k].Is(")")) depth++;
                else if (t[k].Is("("))
                {
                    if (depth == 0) return Prev(t, k) is int p && t[p].Is(name);
                    depth--;
                }
            }
            return false;
        }

        private static int Matching(List<Token> t, int open)
        {
            int depth = 0;
            for (int k = open; k < t.Count; k++)
            {
                if (t[k].Is("(")) depth++;
                else if (t[k].Is(")") && --depth == 0) return k;
            }
            return -1;
        }

        private static int? Next(List<Token> t, int i)
        {
            for (int k = i + 1; k < t.Count; k++) if (t[k].Kind != Kind.Space) return k;
            return null;
        }

        private static int? Prev(List<Token> t, int i)
        {
            for (int k = i - 1; k >= 0; k--) if (t[k].Kind != Kind.Space) return k;
            return null;
        }

        private static List<Token> Tokenize(string s)
        {
            var list = new List<Token>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                int start = i;
                if ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\'' && (i == 0 || !IsWordChar(s[i - 1])))
                {
                    i = EndOfQuoted(s, i + 1, '\'');
                    list.Add(new Token(Kind.Literal, s.Substring(start + 1, i - start - 1)));
                }
                else if (c == '\'')
                {
                    i = EndOfQuoted(s, i, '\'');
                    list.Add(new Token(Kind.Literal, s.Substring(start, i - start)));
                }
                else if (c == '"' || c == '[')
                {
                    i = EndOfQuoted(s, i, c == '[' ? ']' : '"');
                    list.Add(new Token(Kind.Ident, s.Substring(start, i - start)));
                }
                else if (c == '-' && i + 1 < s.Length && s[i + 1] == '-')
                {
                    while (i < s.Length && s[i] != '\n') i++;
                    list.Add(new Token(Kind.Space, s.Substring(start, i - start)));
                }
                else if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
                {
                    int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = e < 0 ? s.Length : e + 2;
                    list.Add(new Token(Kind.Space, s.Substring(start, i - start)));
                }
                else if (char.IsWhiteSpace(c))
                {
                    while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                    list.Add(new Token(Kind.Space, s.Substring(start, i - start)));
                }
                else if (IsWordChar(c))
                {
                    while (i < s.Length && IsWordChar(s[i])) i++;
                    list.Add(new Token(Kind.Word, s.Substring(start, i - start)));
                }
                else
                {
                    i++;
                    list.Add(new Token(Kind.Symbol, c.ToString()));
                }
            }
            return list;
        }

        private static bool IsWordChar(char c) { return char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$'; }

        /// <summary>Index after the closing quote; a doubled quote stays inside.</summary>
        private static int EndOfQuoted(string s, int open, char close)
        {
            int i = open + 1;
            while (i < s.Length)
            {
                if (s[i] == close)
                {
                    if (i + 1 < s.Length && s[i + 1] == close && close != ']') { i += 2; continue; }
                    if (close == ']' && i + 1 < s.Length && s[i + 1] == ']') { i += 2; continue; }
                    return i + 1;
                }
                i++;
            }
            return s.Length;
        }
    }
}
