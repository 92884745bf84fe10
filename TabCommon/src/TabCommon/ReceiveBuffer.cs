/*
 * Buffers incoming text and extracts at most one frame per call, marked by "<?" and "?>" with a
 * body of the form count[content]; success requires count to equal the content length.
 */
using System;
using System.Text.RegularExpressions;

namespace TabCommon;

public class ReceiveBuffer
{
    /// <summary>
    /// Holds unconsumed text, which grows until a complete frame arrives.
    /// </summary>
    protected string m_buffer;
    protected const string START = "<?";
    protected const string END = "?>";

    public ReceiveBuffer()
    {
        m_buffer = "";
    }

    public bool Receive(string events, out string data)
    {
        string inner = "";
        bool rc = false;

        m_buffer += events;

        int start = m_buffer.IndexOf(ReceiveBuffer.START);
        if (start > -1)
        {

            // Searching from start means any earlier "?>" is ignored.
            int end = m_buffer.IndexOf(ReceiveBuffer.END, start);
            if (end > -1)
            {

                inner = m_buffer.Substring(start + ReceiveBuffer.START.Length, end - start - ReceiveBuffer.START.Length);

                const string expression = @"^(?<count>[\d]+)\[(?<content>[a-zA-Z0-9=\/+]+)\]";
                const RegexOptions options = RegexOptions.Multiline;

                if (Regex.Match(inner, expression, options).Success)
                {
                    Match match = Regex.Match(inner, expression);
                    string count = match.Groups["count"].Value;
                    // This compares strings, so "3[abc]" matches but "03[abc]" does not.
                    if (match.Groups["content"].Length.ToString() != count)
                    {
                        inner = "";
                    }
                    else
                    {
                        inner = match.Groups["content"].Value;
                        rc = true;
                    }
                }

                // The frame is dropped together with its end marker.
                m_buffer = m_buffer.Remove(0, end + ReceiveBuffer.END.Length);
            }
        }

        // If the body misses the pattern, data holds the raw text between the markers, yet false
        // is returned.
        data = inner;
        return rc;
    }
}
