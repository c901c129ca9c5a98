/*
 * Builds a shop product from raw fields. It turns the HTML description into TextMeshPro rich text
 * and then reads settings out of that text. The constructor runs ConvertDescription before
 * ParseDescription, because the setting lines can only be found once block tags have become line
 * breaks. ParseDescription fills the names, product id, shadow flag and sort order from key lines,
 * and takes everything after the first "///" as the shown description.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

[Serializable]
public class VXRLShopifyProduct{
    public string ID;
    public string VariantID;
    public string Title;

    public string ShortName;
    public string LongName;
    public string ProductId;
    public string Description;

    public List<string> ImageURLs;
    public double Price;
    public string CurrencyCode;

    public bool ShowShadow = false;
    /// <summary>
    /// Stays 0 when no sort-order line appears, and becomes 100 when one appears but is not an
    /// integer.
    /// </summary>
    public int SortOrder = 0;

    public VXRLShopifyProduct(string id, string varID, string title, string descriptionHtml, List<string> imageUrls, string price, string currencyCode){
        ID = id;
        VariantID = varID;
        Title = title;
        ImageURLs = imageUrls;
        // Uses the invariant culture so "12.50" reads as 12.5 on any device locale; a malformed
        // string throws.
        Price = double.Parse(price, CultureInfo.InvariantCulture);
        CurrencyCode = currencyCode;
        ParseDescription(ConvertDescription(descriptionHtml));
    }

    public string ConvertDescription(string descriptionHtml)
    {
        //Then one paragraph
        descriptionHtml = descriptionHtml.Replace("\n", "");
        
        //make any table columns go in %
        MatchCollection matches1 = Regex.Matches(descriptionHtml, @"<td\b[^>]*>.*?<\/td>");
        // Captures the numeric size in group 1, its unit in group 3 and the inner text in group 4.
        // Both match sets are taken before any rewriting starts.
        MatchCollection matches2 = Regex.Matches(descriptionHtml, @"<strong\b[^>]*style=""[^""]*font-size:\s*(\d+(\.\d+)?)(px|pt|em|%)[^""]*""[^>]*>(.*?)<\/strong>");

        for (int i = 0; i < matches1.Count; i++)
        {
            string tdContent = matches1[i].Value;
            // Cell 0 goes to 0%, cell 1 to 52% and cell 2 back to 0%, counting across the whole
            // description rather than per row.
            string percentageTag = (i % 2 == 0) ? "<pos=0%>" : "<pos=52%>";
            descriptionHtml = descriptionHtml.Replace(tdContent, percentageTag + tdContent + "</pos>");
        }
        foreach (Match match in matches2.Cast<Match>())
        {
            string originalTag = match.Value;
            string fontSize = match.Groups[1].Value;
            string unit = match.Groups[3].Value;
            string innerContent = match.Groups[4].Value;

            // Determine the size tag based on the unit
            string sizeTag = DetermineSizeTag(fontSize, unit);

            // Replace the <strong> tag directly in html
            descriptionHtml = descriptionHtml.Replace(originalTag, "<b>" + sizeTag + innerContent + "</size></b>");
        }

        // properly enter and out the list items and uls
        descriptionHtml = ProcessNestedListItems(descriptionHtml);

        // Other simple conversions
        descriptionHtml = Regex.Replace(descriptionHtml, @"<h2\b[^>]*>(.*?)</h2>", "<size=40>$1</size>");
        descriptionHtml = Regex.Replace(descriptionHtml, @"<a\b[^>]*>(.*?)</a>", "<color=#1172BA>$1</color>"); // Links -> colored text
        descriptionHtml = Regex.Replace(descriptionHtml, @"<strong\b[^>]*>(.*?)</strong>", "<b>$1</b>"); // Strong -> bold tags no styling
        descriptionHtml = Regex.Replace(descriptionHtml, @"<h4\b[^>]*>(.*?)</h4>", "\n<b><u>$1</b></u>"); // h4 -> bold underlined line
        // Remove new lines and close out the paragraphs left behind

        // Special case for non-closing <wbr> tags
        descriptionHtml = Regex.Replace(descriptionHtml, @"<(h5|div|br|p|tr)\b[^>]*>", "\n");
        // Drops closing block tags and span, wbr, ul, table and tbody tags, plus the td tags now
        // wrapped in position tags; opening p, div, br, tr and h5 have already become line breaks.
        descriptionHtml = Regex.Replace(descriptionHtml, @"<(/h5|/div|/p|/tr|/?ul|/?wbr|/?span|/?table|/?tbody|/?td)\b[^>]*>", "");
        // Special case replacement for "&lt;" and "&gt;"
        descriptionHtml = descriptionHtml.Replace("&lt;", "<");
        // Entities are decoded after every tag pattern has run, so the decoded brackets are never
        // rewritten by those patterns.
        descriptionHtml = descriptionHtml.Replace("&gt;", ">");
        // &amp; is decoded last, so "&amp;lt;" ends up as the text "&lt;" and is not turned into
        // "<".
        descriptionHtml = descriptionHtml.Replace("&amp;", "&");

        // bullet item logic
        descriptionHtml = Regex.Replace(descriptionHtml, @"(?<!\n)•", "\n•");
        descriptionHtml = descriptionHtml.Replace("\n \n", "\n");
        // Collapses runs of two or more breaks into one. A break, a lone tag and a break, such as
        // "\n</indent>\n", lose the leading break and become "</indent>\n", so closing tags leave
        // no blank line.
        descriptionHtml = Regex.Replace(descriptionHtml, @"(?:\n{2,}|\n(<[^>]*>\n))", m => m.Groups[1].Success ? m.Groups[1].Value : "\n");

        string DetermineSizeTag(string fontSize, string unit)
        {
            switch (unit)
            {
                case "px":
                    // Treats 16px as 100%, so a 24px font gives 24 / 16 * 100 = 150 and the tag
                    // <size=150%>.
                    return $"<size={float.Parse(fontSize, CultureInfo.InvariantCulture) / 16f * 100f}%>";
                case "pt":
                    // Treats 12pt as 100%, so 18pt gives <size=150%>.
                    return $"<size={float.Parse(fontSize, CultureInfo.InvariantCulture) / 12f * 100f}%>";
                case "em":
                    // 1.5em gives <size=150%>; a percent value is passed through unchanged.
                    return $"<size={float.Parse(fontSize, CultureInfo.InvariantCulture) * 100f}%>";
                case "%":
                    return $"<size={float.Parse(fontSize, CultureInfo.InvariantCulture)}%>";
                default:
                    return "";
            }
        }

        // Removes the single break left behind when the description opens with a block tag.
        if (descriptionHtml.StartsWith("\n"))
        {
            descriptionHtml = descriptionHtml.Remove(0, 1);
        }
        return descriptionHtml;
    }

    /// <summary>
    /// Rewrites each &lt;li&gt; into a bullet plus an indent tag that widens with depth, and each
    /// &lt;/li&gt; into &lt;/indent&gt;. Depth is the stack size, so a top-level item gives
    /// "•&lt;indent=8%&gt;" and an item opened inside it gives "•&lt;indent=16%&gt;". A closing tag
    /// on an empty stack still emits &lt;/indent&gt;. Matching ignores case.
    /// </summary>
    private string ProcessNestedListItems(string html)
    {
        var indentStack = new Stack<int>();
        string result = html;
        int offset = 0; // Tracks the offset caused by replacements

        // Regular expression to match <li> opening and closing tags
        var matches = Regex.Matches(html, @"</?li\b[^>]*>", RegexOptions.IgnoreCase);

        foreach (Match match in matches.Cast<Match>())
        {
            bool isOpening = !(match.Value.StartsWith("</"));
            int currentIndentLevel = indentStack.Count;
            string replacement = "";

            if (isOpening)
            {
                // Increment indent level and push to stack
                indentStack.Push(currentIndentLevel + 1);

                // Calculate the indentation space
                int spacesCount = 8 * (currentIndentLevel+1);

                // Construct the replacement tag with indentation
                replacement = $"•<indent={spacesCount}%>";
            }
            else
            {
                // Decrement indent level and pop from stack
                if (indentStack.Count > 0)
                {
                    indentStack.Pop();
                    currentIndentLevel = indentStack.Count;
                }

                // Construct the closing </indent> tag
                replacement = "</indent>";
            }

            // Calculate the adjusted position considering previous replacements
            string before = result.Substring(0, match.Index + offset);
            // Match positions come from the unmodified input, so each one is shifted by the length
            // change of all earlier replacements. For example, replacing "<li>" (4 chars) with
            // "•<indent=8%>" (12 chars) adds 8.
            string after = result.Substring(match.Index + match.Length + offset);
            result = before + replacement + after;

            // Update the offset for the next replacement
            offset += replacement.Length - match.Length;
        }
        return result;
    }

    /// <summary>
    /// Reads settings line by line, splitting on \n and \r and skipping empty lines. A key:"value"
    /// line goes to AssignField. When its closing quote is missing, the following lines are
    /// appended with no separator until one ends in a quote. Unquoted "key: value" lines set fields
    /// directly.
    /// </summary>
    private void ParseDescription(string descriptionHtml)
    {
        string[] lines = descriptionHtml.Split(new[] { "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
        bool inMultilineString = false;
        string currentField = null;
        string currentValue = "";

        foreach (var line in lines)
        {
            string trimmedLine = line.Trim();
            if (inMultilineString)
            {
                currentValue += trimmedLine;
                if (trimmedLine.EndsWith("\""))
                {
                    inMultilineString = false;
                    AssignField(currentField, currentValue.Trim('"'));
                }
            }
            else if (trimmedLine.Contains(":\""))
            {
                // Splits only at the first :", so the value itself may contain that pair.
                var parts = trimmedLine.Split(new[] { ":\"" }, 2, StringSplitOptions.None);
                currentField = parts[0].Trim();
                currentValue = parts[1];
                if (currentValue.EndsWith("\""))
                {
                    currentValue = currentValue.Trim('"');
                    AssignField(currentField, currentValue);
                    currentField = null;
                    currentValue = "";
                }
                else
                {
                    inMultilineString = true;
                }
            }
            else if (trimmedLine.StartsWith("short-name:"))
            {
                ShortName = trimmedLine.Substring("short-name:".Length).Trim();
            }
            else if (trimmedLine.StartsWith("long-name:"))
            {
                LongName = trimmedLine.Substring("long-name:".Length).Trim();
            }
            else if (trimmedLine.StartsWith("product-id:"))
            {
                ProductId = trimmedLine.Substring("product-id:".Length).Trim();
            }
            else if (trimmedLine.StartsWith("show-shadow:"))
            {
                var showShadowValue = trimmedLine.Substring("show-shadow:".Length).Trim();
                ShowShadow = showShadowValue.ToLower() == "true";
            }
            else if (trimmedLine.StartsWith("sort-order:"))
            {
                var sortByValue = trimmedLine.Substring("sort-order:".Length).Trim();
                if (!int.TryParse(sortByValue, out SortOrder))
                {
                    SortOrder = 100;
                }
            }
            else if (trimmedLine.StartsWith("///"))
            {
                // Cuts the description from the whole text at the first "///", not from this line,
                // so line breaks after the marker are kept; the loop stops here.
                Description = descriptionHtml.Substring(descriptionHtml.IndexOf("///") + 3).Trim();
                break; // Exit the loop as we have found the description
            }
        }
    }

    private void AssignField(string field, string value)
    {
        // Unknown keys, including sort-order, are ignored, so a quoted sort-order leaves SortOrder
        // unchanged.
        switch (field)
        {
            case "short-name":
                ShortName = value;
                break;
            case "long-name":
                LongName = value;
                break;
            case "product-id":
                ProductId = value;
                break;
            case "show-shadow":
                ShowShadow = value.ToLower() == "true";
                break;
        }
    }
}
