/*
 * Collects generated script text in a text writer while tracking the length of the current line,
 * and, when AutoValuesNewLine is on, wraps lists of values so a line stays near
 * MaxValuesLineLength characters. Callers bracket a value list with BeginFormatValues and
 * EndFormatValues, and each value with BeginFormatValue and EndFormatValue. Between the latter
 * pair, writes go to a private buffer instead of the main writer. On EndFormatValue the buffered
 * text is measured against the room left; a line break is written first if it would not fit, and
 * then the text is written out. An Initialize overload must run before any writing, because the
 * parameterless constructor leaves no writer.
 */
using System.Globalization;
using System.Text;
using System.IO;

namespace Devart.DbForge.DbObjectControllers
{
	public class OutputProvider
	{
		private static int MaxValuesLineLength = 4096;

    private static int DefStringBuilderCapacity = 2048;

		private TextWriter firstWriter;

    private int formatValueCounter;

    private StringBuilder processValueStringBuilder;

		private TextWriter processValueTextWriter;

		private bool autoValuesNewLine;

		private bool writerIsInitialized;

		/// <summary>
		/// Characters written since the last WriteLine; BeginFormatValues uses it to work out how
		/// much room is left on the current line.
		/// </summary>
		private long length;

		/// <summary>
		/// Serves only as a marker: zero or more means value wrapping is active and -1 means it is
		/// not, while the room itself is kept in remainValuesCount.
		/// </summary>
		private long remainValuesLength = -1L;

    private int remainValuesCount = -1;

		public OutputProvider()
		{
		}

		public OutputProvider(StringBuilder stringBuilder)
		{
			Initialize(stringBuilder);
		}

    public TextWriter TextWriter
		{
			get
			{
				if (formatValueCounter > 0)
				{
					return processValueTextWriter;
				}
				return firstWriter;
			}
		}

		public long RemainValuesLength
		{
			get
			{
				if (remainValuesLength >= 0L)
				{
          return remainValuesCount;
				}
				return -1L;
			}
		}

		public bool AutoValuesNewLine
		{
			get
			{
				return autoValuesNewLine;
			}
			set
			{
				autoValuesNewLine = value;
			}
		}

		public long Length
		{
			get
			{
				return length;
			}
			private set
			{
				length = value;
			}
		}

		public void Write(char c)
		{
			Write(c.ToString());
		}

		public void Write(string format, object arg0)
		{
			string text = string.Format(CultureInfo.InvariantCulture, format, arg0);
			Write(text);
		}

		public void Write(string format, params object[] args)
		{
			string text = string.Format(CultureInfo.InvariantCulture, format, args);
			Write(text);
		}

		public void Write(string str)
		{
			Write(str, 0);
		}

		public void Write(string str, int startPosition)
		{
			if (formatValueCounter > 0)
			{
				processValueStringBuilder.Append(str, startPosition, str.Length - startPosition);
				return;
			}
			// Only the characters from startPosition onward are counted toward the line length.
			Length += str.Length - startPosition;
			if (startPosition == 0)
			{
				firstWriter.Write(str);
				return;
			}
			int i = startPosition;
			while (i < str.Length)
			{
				firstWriter.Write(str[i]);
				i++;
			}
		}

		public void WriteLine()
		{
			Length = 0L;
			firstWriter.WriteLine();
		}

		public void Initialize()
		{
			firstWriter = new StringWriter(new StringBuilder(DefStringBuilderCapacity));
		}

		public void Initialize(StringBuilder builder)
		{
			if (builder != null)
			{
				// A null builder leaves the current writer unchanged.
				firstWriter = new StringWriter(builder);
			}
		}

		public void Initialize(TextWriter writer)
		{
			firstWriter = writer;
			writerIsInitialized = true;
		}

		public void BeginFormatValues()
		{
			if (!AutoValuesNewLine)
			{
				return;
			}
			remainValuesLength = 0L;
      // Example: with 100 characters already on the line, 3996 remain for values.
      remainValuesCount = MaxValuesLineLength - (int)Length;
      if (remainValuesCount < 0)
			{
        remainValuesCount = 0;
			}
		}

		public void EndFormatValues()
		{
			if (AutoValuesNewLine)
			{
				remainValuesLength = -1L;
        remainValuesCount = -1;
			}
		}

		public void BeginFormatValue()
		{
			if (!AutoValuesNewLine)
			{
				return;
			}
			formatValueCounter++;
			if (processValueStringBuilder == null)
			{
				processValueStringBuilder = new StringBuilder(MaxValuesLineLength);
				processValueTextWriter = new StringWriter(processValueStringBuilder);
			}
			processValueStringBuilder.Length = 0;
		}

		public void EndFormatValue()
		{
			if (!AutoValuesNewLine)
			{
				return;
			}
			formatValueCounter--;
			string text = processValueStringBuilder.ToString();
			if (autoValuesNewLine && remainValuesLength >= 0L)
			{
				EnsureValuesLength(text);
			}
			Write(text);
			processValueStringBuilder.Length = 0;
		}

		public void DeInitialize()
		{
			// A writer passed in through Initialize(TextWriter) is not flushed here. In every case
			// the provider drops its writer, so ToString then returns an empty string.
			if (!writerIsInitialized)
			{
				firstWriter.Flush();
			}
			firstWriter = null;
		}

		public override string ToString()
		{
			StringWriter stringWriter = firstWriter as StringWriter;
			if (stringWriter != null)
			{
				return stringWriter.GetStringBuilder().ToString();
			}
			return string.Empty;
		}

    private void EnsureValuesLength(string valueString)
		{
			// Example: with 3984 left and a 5000-character value, a line break is written and the
			// room resets to 4096 before the value's length and two more characters are
			// subtracted.
			if (RemainValuesLength < valueString.Length)
			{
				WriteLine();
				remainValuesLength = 0L;
        remainValuesCount = MaxValuesLineLength;
			}
      remainValuesCount -= valueString.Length;
      remainValuesCount -= 2;
      if (remainValuesCount < 0)
			{
        remainValuesCount = 0;
			}
		}
	}
}
