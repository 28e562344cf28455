using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

public static class CSVHelper
{
    /// <summary>
    /// 读取 CSV 文件
    /// </summary>
    /// <param name="filePath">文件路径</param>
    /// <param name="hasHeader">是否跳过第一行表头</param>
    /// <returns>每行为一个字符串列表，每个元素是单元格内容</returns>
    public static List<List<string>> Read(string filePath, bool hasHeader = true)
    {
        var rows = new List<List<string>>();
        // A missing file throws instead of returning an empty list as ReadFromText does.
        if (!File.Exists(filePath))
            throw new FileNotFoundException(filePath);

        using (var reader = new StreamReader(filePath, Encoding.UTF8))
        {
            bool first = hasHeader;
            while (!reader.EndOfStream)
            {
                string line = JoinQuotedLines(reader, reader.ReadLine());
                // Blank lines are skipped before the header check, so the header is the first
                // non-blank line.
                if (string.IsNullOrEmpty(line)) continue;
                if (first) { first = false; continue; }
                rows.Add(ParseLine(line));
            }
        }
        return rows;
    }

    /// <summary>
    /// 读取 CSV 字符串
    /// </summary>
    /// <param name="csvText">csv字符串</param>
    /// <param name="hasHeader">是否跳过第一行表头</param>
    /// <returns>每行为一个字符串列表，每个元素是单元格内容</returns>
    public static List<List<string>> ReadFromText(string csvText, bool hasHeader = true)
    {
        var rows = new List<List<string>>();
        if (string.IsNullOrEmpty(csvText))
            return rows;

        using (var reader = new StringReader(csvText))
        {
            bool first = hasHeader;
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = JoinQuotedLines(reader, line);
                if (string.IsNullOrEmpty(line)) continue;
                if (first) { first = false; continue; }
                rows.Add(ParseLine(line));
            }
        }
        return rows;
    }

    /// <summary>
    /// 写入 CSV 文件
    /// </summary>
    /// <param name="filePath">输出路径</param>
    /// <param name="rows">二维列表数据</param>
    /// <param name="header">可选表头行</param>
    public static void Write(string filePath, List<List<string>> rows, List<string> header = null)
    {
        using (var writer = new StreamWriter(filePath, false, Encoding.UTF8))
        {
            // The header is written only when given. Read with its default hasHeader set to true
            // would otherwise drop the first data row.
            if (header != null)
                writer.WriteLine(BuildLine(header));
            foreach (var row in rows)
                writer.WriteLine(BuildLine(row));
        }
    }

    #region 内部工具

    /// <summary>
    /// A quoted field containing a newline, as Escape can write, goes on to the next physical line.
    /// </summary>
    private static string JoinQuotedLines(TextReader reader, string line)
    {
        while (line.Count(c => c == '\"') % 2 == 1 && reader.Peek() >= 0)
            line += "\n" + reader.ReadLine();
        return line;
    }

    /// <summary>解析一行 CSV 文本，支持引号包裹和内嵌逗号</summary>
    private static List<string> ParseLine(string line)
    {
        var fields = new List<string>();
        var sb = new StringBuilder();
        bool inQuotes = false;
        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            if (c == '\"')
            {
                // Two quotes inside a quoted field give one literal quote. Example: "a""b" parses
                // as a"b.
                if (inQuotes && i + 1 < line.Length && line[i + 1] == '\"')
                {
                    // 转义的双引号
                    sb.Append('\"');
                    i++;
                }
                else
                {
                    // Any other quote toggles quoting and is not kept, so a"b unquoted becomes ab.
                    inQuotes = !inQuotes;
                }
            }
            else if (c == ',' && !inQuotes)
            {
                fields.Add(sb.ToString());
                sb.Clear();
            }
            else
            {
                sb.Append(c);
            }
        }
        // The last field is always added, so an empty line would give one empty field and "a,"
        // gives two fields.
        fields.Add(sb.ToString());
        return fields;
    }

    /// <summary>构造一行 CSV，自动处理包裹和转义</summary>
    private static string BuildLine(List<string> fields)
    {
        // A lone empty field is quoted, so the row is not a blank line, which reading skips.
        if (fields.Count == 1 && string.IsNullOrEmpty(fields[0])) return "\"\"";
        var sb = new StringBuilder();
        for (int i = 0; i < fields.Count; i++)
        {
            if (i > 0) sb.Append(",");
            sb.Append(Escape(fields[i]));
        }
        return sb.ToString();
    }

    /// <summary>对字段进行转义，必要时用引号包裹</summary>
    private static string Escape(string field)
    {
        // Null is written as an empty field and reads back as "", not null.
        if (field == null) return "";
        // A field is quoted only if it contains a comma, a quote, a newline or a carriage return.
        // Leading spaces are written unquoted.
        if (field.Contains(",") || field.Contains("\"") || field.Contains("\n") || field.Contains("\r"))
        {
            // 先将双引号替换成双双引号
            string escaped = field.Replace("\"", "\"\"");
            return $"\"{escaped}\"";
        }
        return field;
    }

    #endregion
}
