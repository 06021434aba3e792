using System;
using System.IO;
using System.Text;

/// <summary>
/// Sends what the race code writes to the console (Console.WriteLine) to the game's log, each
/// line marked with a prefix.
/// </summary>
public static class UnitySystemConsoleRedirector
{
    private class LogWriter : TextWriter
    {
        private readonly string m_prefix;
        private readonly StringBuilder m_line = new StringBuilder();

        public LogWriter(string prefix)
        {
            m_prefix = prefix;
        }

        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }

        public override void Write(char value)
        {
            if (value == '\n')
            {
                UnityEngine.Debug.Log(m_prefix + m_line.ToString().TrimEnd('\r'));
                m_line.Clear();
            }
            else
            {
                m_line.Append(value);
            }
        }
    }

    public static void Redirect(string prefix)
    {
        if (!(Console.Out is LogWriter))
        {
            Console.SetOut(new LogWriter(prefix));
        }
    }
}
