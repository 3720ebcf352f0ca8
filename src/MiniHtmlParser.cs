using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Parses the rich label's markup: tags with key=value attributes around text, for example
/// &lt;t color=ff0000 size=20 event=1&gt;red&lt;/t&gt;, and image tags, for example
/// &lt;img atlas=common sprite=a,b width=20/&gt;. A text run takes the attributes of every tag open
/// around it, the innermost winning. An image tag gives a Data with empty data.
/// </summary>
public class MiniHtmlParser
{
    public class Data
    {
        public string data = string.Empty;
        public Dictionary<string, string> atom_list = new Dictionary<string, string>();
    }

    static Regex sAtom = new Regex(@"(\w+)\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s""'/]+))");

    public BetterList<Data> Parse(string text)
    {
        BetterList<Data> result = new BetterList<Data>();
        List<Dictionary<string, string>> openTags = new List<Dictionary<string, string>>();
        StringBuilder run = new StringBuilder();
        int i = 0;
        while (i < text.Length)
        {
            // A '<' with no '>' after it is plain text.
            int end = text[i] == '<' ? text.IndexOf('>', i) : -1;
            if (end < 0)
            {
                run.Append(text[i++]);
                continue;
            }
            AddRun(result, run, openTags);
            string tag = text.Substring(i + 1, end - i - 1).Trim();
            i = end + 1;
            if (tag.StartsWith("/"))
            {
                if (openTags.Count > 0) openTags.RemoveAt(openTags.Count - 1);
                continue;
            }
            Dictionary<string, string> atoms = new Dictionary<string, string>();
            foreach (Match m in sAtom.Matches(tag))
            {
                atoms[m.Groups[1].Value.ToLower()] = m.Groups[2].Value + m.Groups[3].Value + m.Groups[4].Value;
            }
            if (tag.Split(' ', '/')[0].ToLower() == "img")
            {
                Data img = new Data();
                img.atom_list = atoms;
                result.Add(img);
            }
            else if (!tag.EndsWith("/"))
            {
                openTags.Add(atoms);
            }
        }
        AddRun(result, run, openTags);
        return result;
    }

    static void AddRun(BetterList<Data> result, StringBuilder run, List<Dictionary<string, string>> openTags)
    {
        if (run.Length == 0) return;
        Data d = new Data();
        d.data = run.ToString();
        foreach (Dictionary<string, string> atoms in openTags)
        {
            foreach (KeyValuePair<string, string> it in atoms) d.atom_list[it.Key] = it.Value;
        }
        result.Add(d);
        run.Length = 0;
    }
}
